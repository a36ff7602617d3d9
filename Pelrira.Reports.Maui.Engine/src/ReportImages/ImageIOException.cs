/*
 * A sealed IOException for images that adds nothing beyond a constructor taking a message.
 */
using System.IO;

namespace ReportImages;

internal sealed class ImageIOException : IOException
{
    public ImageIOException(string message) : base(message) { }
}
