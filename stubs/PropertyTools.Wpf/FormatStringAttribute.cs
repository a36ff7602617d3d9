// Stand-in for PropertyTools.DataAnnotations.FormatStringAttribute (PropertyTools is not served here):
// the format string 007 attaches to numeric properties.
namespace PropertyTools.DataAnnotations;

[AttributeUsage(AttributeTargets.Property)]
public sealed class FormatStringAttribute : Attribute
{
    public FormatStringAttribute(string formatString)
    {
    }
}
