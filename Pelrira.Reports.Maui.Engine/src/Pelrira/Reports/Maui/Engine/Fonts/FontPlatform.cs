/*
 * Names the operating-system families for fonts, plus an Unknown member.
 */
namespace Pelrira.Reports.Maui.Engine.Fonts;

public enum FontPlatform
{
    Windows,
    Android,
    Apple,
    Linux,
    Unknown
}
