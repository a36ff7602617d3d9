namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>
/// Default values of text objects. The alignment values are the member names of PmAlignType and
/// PmVAlignType, which the compatibility wrappers parse.
/// </summary>
public static class ReportTextDefaults
{
    public const string Black = "Black";
    public const string FontFamily = "Microsoft JhengHei";
    public const string FontUnitName = "Point";
    public const string HorizontalAlignment = ReportHorizontalAlignment.Left;
    public const string VerticalAlignment = "Top";
    public const string FillStyle = ReportFillStyle.Opaque;
}

/// <summary>Stroke style and line type values shared by lines and shapes.</summary>
public static class ReportLineTypes
{
    public const string Solid = "Solid";
    public const string NoLine = "NoLine";
    public const string NoColor = "Transparent";
}

/// <summary>The double stroke of a line or shape.</summary>
public static class ReportLineType
{
    public const string Double = "Double";
}

public static class ReportHorizontalAlignment
{
    public const string Left = "Left";
    public const string Center = "Center";
    public const string Right = "Right";
}

public static class ReportFillStyle
{
    public const string Opaque = "Opaque";
}

/// <summary>Image sizing, placement and mirroring values.</summary>
public static class ReportImageLayout
{
    public const string FrameFit = "FrameFit";
    public const string Center = "Center";
    public const string None = "None";
}

public static class ReportCodeSets
{
    public const string CodeC = "CodeC";
}

public static class ReportCodeSizeKinds
{
    public const string Dot = "Dot";
}

public static class ReportErrorLevels
{
    public const string M = "M";
}

public static class ReportWriteModes
{
    public const string Normal = "Normal";
}

public static class ReportStringEncodings
{
    public const string Utf8 = "UTF8";
}

public static class ReportRepeatColors
{
    public const string Black = "Black";
}
