/*
 * Holds the string names used to read and write report definition and data XML, together with two
 * small kind enumerations. Every value is a compile-time constant, so each assembly that uses one
 * gets the string copied in when it is built, and a change here reaches that assembly only after
 * it is rebuilt. Most values come from nameof, which yields the constant's own identifier. Names
 * that contain underscores or a different letter case are written as literals. Several constants
 * share one string, so the same text can serve as an element name, an attribute name and an alias.
 */
namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Unknown is the first member and therefore the zero value, which default(ReportFileKind) and
/// fields that are never set yield.
/// </summary>
public enum ReportFileKind
{
    Unknown,
    PrintDefineXml,
    PrintDataXml,
    PrintDataJson
}

/// <summary>
/// As with ReportFileKind, Unknown is the zero value; only the two root document kinds are
/// distinguished here.
/// </summary>
public enum ReportsXmlKind
{
    Unknown,
    PrintDefine,
    PrintData
}

/// <summary>
/// Stable XML names used by PrintDefine.xml and PrintData.xml.
/// These names are part of the persisted contract and must not be changed for
/// convenience, localization, or UI styling.
/// </summary>
public static class ReportsXmlNames
{
    /// <summary>
    /// XML names are case sensitive, so a root element matches only if its name is exactly this
    /// string; Document below repeats the PrintDefine value.
    /// </summary>
    public const string PrintDefine = "PrintDefine";
    public const string PrintData = "PrintData";
    /// <summary>
    /// Other names of the same elements: the document element of a definition, the three shared
    /// setting tables that objects refer to by name, and the attribute that names a table entry.
    /// </summary>
    public const string Document = PrintDefine;
    /// <summary>
    /// These aliases resolve to constants declared further down, which C# allows for constants in
    /// any order: TableStyle is "FontAttr", Table is "LineAttr", TableColumn is "HatchAttr" and
    /// TableName is "AttrName". Because the values coincide, a switch over names cannot list an
    /// alias and its target as separate cases, since the compiler rejects the duplicate label.
    /// </summary>
    public const string TableStyle = FontAttr;
    public const string Table = LineAttr;
    public const string TableColumn = HatchAttr;
    public const string TableName = AttrName;
    /// <summary>
    /// nameof returns the identifier itself, so renaming any constant written this way changes the
    /// persisted name as well; a rename has to replace nameof with the old string as a literal.
    /// </summary>
    public const string PrintSetting = nameof(PrintSetting);
    public const string PrintAttrs = nameof(PrintAttrs);
    public const string Paper = nameof(Paper);
    public const string Design = nameof(Design);
    public const string PrintObjects = nameof(PrintObjects);
    public const string DynamicAttrs = nameof(DynamicAttrs);
    public const string Page = nameof(Page);
    public const string Value = nameof(Value);

    /// <summary>
    /// Square and Circle differ from the Rectangle and Ellipse members of ReportObjectKind, so for
    /// those two kinds the enum member's name is not the element name.
    /// </summary>
    public const string Text = nameof(Text);
    public const string Line = nameof(Line);
    public const string Square = nameof(Square);
    public const string Circle = nameof(Circle);
    public const string Image = nameof(Image);
    public const string Barcode = nameof(Barcode);
    public const string ArtText = nameof(ArtText);
    /// <summary>
    /// These three hold the same strings as FontAttr, LineAttr and HatchAttr further down; the
    /// Element suffix exists only in the C# identifier, and the XML text is identical.
    /// </summary>
    public const string FontAttrElement = nameof(FontAttr);
    public const string LineAttrElement = nameof(LineAttr);
    public const string HatchAttrElement = nameof(HatchAttr);

    public const string Name = nameof(Name);
    public const string Ver = nameof(Ver);
    public const string Size = nameof(Size);
    public const string Direction = nameof(Direction);
    public const string IsInch = nameof(IsInch);

    public const string X = nameof(X);
    public const string Y = nameof(Y);
    public const string Width = nameof(Width);
    public const string Height = nameof(Height);
    public const string StartX = nameof(StartX);
    public const string StartY = nameof(StartY);
    public const string EndX = nameof(EndX);
    public const string EndY = nameof(EndY);
    public const string Angle = nameof(Angle);
    /// <summary>
    /// TextValue is "Text", the same string as the Text element name, so only the place where it is
    /// looked up decides whether it denotes an element or an attribute.
    /// </summary>
    public const string TextValue = nameof(Text);
    public const string Code = nameof(Code);
    public const string Kind = nameof(Kind);
    public const string Index = nameof(Index);
    public const string Type = nameof(Type);
    public const string Drawing = nameof(Drawing);
    public const string GridWidth = nameof(GridWidth);
    public const string GridFit = nameof(GridFit);
    public const string DesignScale = nameof(DesignScale);
    public const string ObjLock = nameof(ObjLock);
    public const string DisplayRepeatObject = nameof(DisplayRepeatObject);
    public const string RepeatObjectColor = nameof(RepeatObjectColor);

    public const string AttrName = nameof(AttrName);
    public const string FontAttr = nameof(FontAttr);
    public const string LineAttr = nameof(LineAttr);
    public const string HatchAttr = nameof(HatchAttr);
    public const string Color = nameof(Color);
    public const string Style = nameof(Style);
    public const string Pattern = nameof(Pattern);
    public const string DashPitch = nameof(DashPitch);
    public const string Italic = nameof(Italic);
    public const string Bold = nameof(Bold);
    public const string Underline = nameof(Underline);
    public const string Strikeout = nameof(Strikeout);
    public const string Unit = nameof(Unit);
    public const string Density = nameof(Density);
    public const string BackColor = nameof(BackColor);
    public const string PaintColor = nameof(PaintColor);
    public const string Thick = nameof(Thick);
    public const string R = nameof(R);
    public const string TL = nameof(TL);
    public const string TR = nameof(TR);
    public const string BR = nameof(BR);
    public const string BL = nameof(BL);
    public const string Elastic = nameof(Elastic);
    public const string FixingFontHeight = nameof(FixingFontHeight);
    public const string StretchingExceedsSpecifiedNumber = nameof(StretchingExceedsSpecifiedNumber);
    public const string StretchingExceedsSpecifiedBytes = nameof(StretchingExceedsSpecifiedBytes);
    public const string IsVertical = nameof(IsVertical);
    public const string IsKintou = nameof(IsKintou);
    /// <summary>
    /// These are literals because the stored names contain underscores that the C# identifiers
    /// omit; nameof(IsKintouHankaku) would yield "IsKintouHankaku" and no longer match.
    /// </summary>
    public const string IsKintouHankaku = "IsKintou_Hankaku";
    public const string IsKintouHankakuKana = "IsKintou_Hankaku_Kana";
    public const string CharOutOfKintou = "Char_OutOfKintou";
    public const string IsKintouFrontBack = nameof(IsKintouFrontBack);
    public const string NumOfSpaceFrontBack = nameof(NumOfSpaceFrontBack);
    public const string OutLineWidth = nameof(OutLineWidth);
    public const string OutLineColor = nameof(OutLineColor);
    public const string PdfAutoCrInsertText = nameof(PdfAutoCrInsertText);
    public const string PdfCutTextByHeight = nameof(PdfCutTextByHeight);
    public const string PdfFontName = nameof(PdfFontName);
    public const string ImageSizeType = nameof(ImageSizeType);
    public const string Pos = nameof(Pos);
    public const string Reverse = nameof(Reverse);
    public const string RevText = nameof(RevText);
    public const string WriteVertically = nameof(WriteVertically);
    public const string FontBold = nameof(FontBold);
    public const string CharAngle = nameof(CharAngle);
    public const string PileRate = nameof(PileRate);
    public const string PileOrderLeftFront = nameof(PileOrderLeftFront);
    public const string DelimiterProcess = nameof(DelimiterProcess);
    public const string DelimiterString = nameof(DelimiterString);
    public const string DelimiterPileRatef = nameof(DelimiterPileRatef);
    public const string DelimiterPileRater = nameof(DelimiterPileRater);
    public const string ProjectionX = nameof(ProjectionX);
    public const string ProjectionY = nameof(ProjectionY);
    public const string ShearX = nameof(ShearX);
    public const string ShearY = nameof(ShearY);
    public const string ShearStretch = nameof(ShearStretch);
    public const string ShadowX = nameof(ShadowX);
    public const string ShadowY = nameof(ShadowY);
    public const string ShadowColor = nameof(ShadowColor);
    public const string ShadowLineColor = nameof(ShadowLineColor);
    public const string ShadowLineWidth = nameof(ShadowLineWidth);
    public const string ShadowStretch = nameof(ShadowStretch);
    public const string FontName = nameof(FontName);
    public const string FontSize = nameof(FontSize);
    public const string FontColor = nameof(FontColor);
    public const string LineColor = nameof(LineColor);
    public const string LineWidth = nameof(LineWidth);
    public const string FillColor = nameof(FillColor);
    public const string Align = nameof(Align);
    public const string VAlign = nameof(VAlign);
    public const string IntervalX = nameof(IntervalX);
    public const string IntervalY = nameof(IntervalY);
    public const string Repeat = nameof(Repeat);
    public const string RepeatX = nameof(RepeatX);
    public const string Visible = nameof(Visible);
    public const string Invisible = nameof(Invisible);
    public const string RepeatXYBoth = nameof(RepeatXYBoth);
    public const string BarcodeTextVisible = nameof(BarcodeTextVisible);
    public const string BarcodeTextFontFamily = nameof(BarcodeTextFontFamily);
    public const string BarcodeTextFontSize = nameof(BarcodeTextFontSize);
    public const string BarcodeTextJustify = nameof(BarcodeTextJustify);
    public const string BarcodeStartStop = nameof(BarcodeStartStop);
    public const string BarcodeWriteMode = nameof(BarcodeWriteMode);
    public const string KuroBarChousei = nameof(KuroBarChousei);
    public const string ShiroBarChousei = nameof(ShiroBarChousei);
    public const string StringEncoding = nameof(StringEncoding);
    public const string CodeSetABC = nameof(CodeSetABC);
    /// <summary>
    /// QrVersion and QrErrLevel sit beside QrErrCorrect further down; the strings differ, so an
    /// attribute stored under one is not matched by a lookup of another.
    /// </summary>
    public const string QrVersion = nameof(QrVersion);
    public const string QrErrLevel = nameof(QrErrLevel);
    public const string DataMatrixCodeSize = nameof(DataMatrixCodeSize);
    /// <summary>
    /// The stored name starts with an upper-case PDF417 and an underscore, which nameof on the
    /// Pdf417 identifier cannot produce, hence the literal.
    /// </summary>
    public const string Pdf417SizeKind = "PDF417_SizeKind";
    /// <summary>
    /// These five unprefixed names and the PDF417_ ones below are distinct strings: "CodeRows" does
    /// not equal "PDF417_CodeRows", so each spelling is matched separately.
    /// </summary>
    public const string CodeRows = nameof(CodeRows);
    public const string CodeColumns = nameof(CodeColumns);
    public const string ErrorLevel = nameof(ErrorLevel);
    public const string UseAutoErrorLevel = nameof(UseAutoErrorLevel);
    public const string AspectRatio = nameof(AspectRatio);
    /// <summary>
    /// Soeji, Kintou, StartStop and WriteDirect are separate strings from IsKintou,
    /// BarcodeStartStop and BarcodeWriteMode above; none of them is an alias of another.
    /// </summary>
    public const string Soeji = nameof(Soeji);
    public const string Kintou = nameof(Kintou);
    public const string StartStop = nameof(StartStop);
    public const string WriteDirect = nameof(WriteDirect);
    public const string Point = nameof(Point);
    public const string QrErrCorrect = nameof(QrErrCorrect);
    /// <summary>
    /// These take the same literal form as Pdf417SizeKind, with an upper-case prefix and underscore
    /// that nameof cannot generate.
    /// </summary>
    public const string Pdf417CodeRows = "PDF417_CodeRows";
    public const string Pdf417CodeColumns = "PDF417_CodeColumns";
    public const string Pdf417ErrorLevel = "PDF417_ErrorLevel";
    public const string Pdf417UseAutoErrorLevel = "PDF417_UseAutoErrorLevel";
    public const string Pdf417AspectRatio = "PDF417_AspectRatio";
}
