/*
 * Turns an XmlException into an InvalidDataException whose message begins with the caller's
 * context label and keeps the original exception as its inner exception.
 */
using System.Xml;

namespace Buffers;

/// <summary>Creates stable, user-facing errors from malformed REPORTS XML.</summary>
internal static class XmlErrorMapper
{
    public static InvalidDataException Translate(string context, XmlException exception)
    {
        string location = exception.LineNumber <= 0 ? string.Empty : $" at line {exception.LineNumber}";
        string message = exception.Message.IndexOf("DTD", StringComparison.OrdinalIgnoreCase) >= 0
                    ? context + " must not contain a DTD."
                    : context + " is malformed REPORTS XML" + location + ".";
        return new InvalidDataException(message, exception);
    }
}
