/*
 * Immutable record pairing bold and italic flags with two family names.
 */
namespace ReportImages
{
    internal sealed record FontDescriptor(bool Bold, bool Italic, string RequestedFamily, string KnownEnglish);
}
