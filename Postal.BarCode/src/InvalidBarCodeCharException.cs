using System;

namespace Postal.BarCode
{
/// <summary>
/// Raised when the code holds a character the postal customer barcode cannot encode; carries that
/// character.
/// </summary>
public class InvalidBarCodeCharException : Exception
{
    public InvalidBarCodeCharException(string invalidChar)
        : base("Invalid barcode character: " + invalidChar)
    {
    }
}
}
