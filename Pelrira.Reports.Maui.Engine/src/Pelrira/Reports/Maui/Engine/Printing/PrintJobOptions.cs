/*
 * Print job setting enumerations; for orientation, color and duplex, the first member (Automatic
 * or Default) is the zero value.
 */
namespace Pelrira.Reports.Maui.Engine.Printing;

public enum PrintPlatform
{
    Windows,
    Android,
    IOS,
    MacCatalyst,
    Other
}

public enum PrintOrientation
{
    Automatic,
    Portrait,
    Landscape
}

public enum PrintColorMode
{
    Default,
    Color,
    Grayscale,
    Monochrome
}

public enum PrintDuplexMode
{
    Default,
    OneSided,
    TwoSidedLongEdge,
    TwoSidedShortEdge
}
