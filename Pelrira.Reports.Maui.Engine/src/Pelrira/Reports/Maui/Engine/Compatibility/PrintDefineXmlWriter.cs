/*
 * Turns a ReportDocument into an XML layout document and saves it to a file. Write validates the
 * design, gets a copy with relative paths from PathRewriter, builds the XDocument with ToXml, and
 * writes a header line followed by the XML. ToXml makes sure coordinates are in millimetres, then
 * gives each object numbered font, line and hatch resource names. It uses those names twice: once
 * to emit resource elements under the defaults element, and once to reference them from each
 * object's element. Both passes must therefore share one names list and matching conditions.
 * Object elements are built per kind. Helper converters normalize colours, angles, numbers and
 * enumeration names into the format's text forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Services;
using ReportImages;
using System.Xml.Linq;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

public static class PrintDefineXmlWriter
{
    internal const string OriginalDataMatrixCodeSize = "DataMatrix_CodeSize";
    internal const string InactiveBarcodePrefix = "Inactive_";

    /// <summary>
    /// Validation runs before any conversion, so a design that fails throws before the file is
    /// written. XDocument.ToString leaves out the XDeclaration built in ToXml. The text before the
    /// root element is therefore only the string-table header line and a newline, and
    /// SaveOptions.DisableFormatting keeps the XML free of added indentation.
    /// </summary>
    public static void Write(ReportDocument document, string path)
    {
        Helpers.ThrowIfNull(document, null);
        ValidateDesign(document);
        XDocument xml = ToXml(PathRewriter.CloneWithRelativePaths(document, path));
        FileWriter.WriteAllText(path, StringTable.Text1990() + Environment.NewLine + xml.ToString(SaveOptions.DisableFormatting));
    }

    /// <summary>
    /// Shape keys are collected into separate error and warning lists. Any error throws the
    /// exception built from the whole error list, so warnings are only reported for designs that
    /// have no errors.
    /// </summary>
    internal static void ValidateDesign(ReportDocument document)
    {
        List<string> validationErrors = new();
        List<string> warnings = new();
        JsonDesignStore.CollectShapeKeys(document, StringTable.Text164(), validationErrors, warnings);
        if (validationErrors.Count > 0) throw JsonObjectShape.CreateInvalidDataException(StringTable.Text482(), StringTable.Text1094(), StringTable.Text41(), validationErrors);
        JsonObjectShape.WarnUnmatched(StringTable.Text482(), StringTable.Text1094(), warnings);
    }

    public static XDocument ToXml(ReportDocument document)
    {
        Helpers.ThrowIfNull(document, null);
        // The unit check is case-insensitive. A document in any other unit is cloned and the clone
        // is converted, so the conversion is not applied to the instance the caller passed in.
        if (!document.CoordinateUnit.Equals(StringTable.Text57(), StringComparison.OrdinalIgnoreCase))
        {
            document = document.Clone();
            JsonDesignStore.ConvertToMillimetres(document);
        }
        // Names are generated for every object, even one that gets no resource, so the numbers
        // follow the object's position in the list. Font and line suffixes start at 2 and hatch
        // suffixes at 1. For example, the third object (index 2) gets font and line suffix 4 and
        // hatch suffix 3. The same tuple list feeds both the resources and the object elements
        // below.
        var names = document.Objects.Select((o, index) => (Object: o, FontName: StringTable.Text1764() + (index + 2), LineName: StringTable.Text1143() + (index + 2), HatchName: StringTable.Text44() + (index + 1))).ToList();
        // The document-level font and line are emitted first, under the same two names that the ui
        // element's attributes reference. They are followed by each object's resources in object
        // order.
        XElement defaults = new XElement(StringTable.Text1459(),
            FontElement(StringTable.Text1991(), document.DefaultFontFamily, document.DefaultFontSizePt, document.DesignColor, false, false, false, false, StringTable.Text1575()),
            LineElement(StringTable.Text1992(), document.DesignColor, document.DefaultStrokeWidth, document.DefaultStrokeStyle, document.DefaultDashPattern, StringTable.Text116()),
            names.SelectMany(n => BuildObjectResources(n.Object, n.FontName, n.LineName, n.HatchName)));
        // SnapToGrid is written through bool.ToString, which gives "True" or "False". The other
        // bool values here are passed to XAttribute directly, which writes them in the lowercase
        // XML form.
        XElement ui = new XElement(StringTable.Text1801(),
            new XAttribute(StringTable.Text198(), StringTable.Text1991()),
            new XAttribute(StringTable.Text199(), StringTable.Text1992()),
            new XAttribute(StringTable.Text1156(), document.DesignColor),
            new XAttribute(StringTable.Text1802(), FormatDouble(document.GridMm)),
            new XAttribute(StringTable.Text1803(), document.SnapToGrid.ToString()),
            new XAttribute(StringTable.Text1804(), document.ObjectsLocked),
            new XAttribute(StringTable.Text1805(), FormatDouble(document.DesignScalePercent)),
            new XAttribute(StringTable.Text19(), FormatDouble(document.BackgroundX)),
            new XAttribute(StringTable.Text20(), FormatDouble(document.BackgroundY)),
            new XAttribute(StringTable.Text21(), FormatDouble(document.BackgroundWidth)),
            new XAttribute(StringTable.Text22(), FormatDouble(document.BackgroundHeight)),
            new XAttribute(StringTable.Text1806(), document.DisplayRepeatObjects),
            new XAttribute(StringTable.Text1227(), document.RepeatObjectColor));
        // Size mode and position are only written when they differ from the table values compared
        // here. Embedded base64 image data takes precedence over the path. When neither is set,
        // the ui element has no text content.
        if (document.BackgroundImageSizeMode != StringTable.Text80()) ui.SetAttributeValue(StringTable.Text1807(), NormalizeName(document.BackgroundImageSizeMode, ImageSizeTypes));
        if (document.BackgroundImagePosition != StringTable.Text82()) ui.SetAttributeValue(StringTable.Text1560(), ToPositionValue(document.BackgroundImagePosition));
        if (!string.IsNullOrWhiteSpace(document.BackgroundImageDataBase64)) ui.Value = FormatBase64Wrapped(document.BackgroundImageDataBase64!);
        else if (!string.IsNullOrWhiteSpace(document.BackgroundImagePath)) ui.Value = document.BackgroundImagePath!;
        // Orientation compares WidthMm with HeightMm, and only a strictly wider page picks the
        // first value. For example, 297 by 210 picks Text1994, while 210 by 297 or a square page
        // picks Text1993.
        XElement set = new XElement(StringTable.Text206(),
            new XAttribute(StringTable.Text1799(), FromPrintPaper(document.Paper)),
            new XAttribute(StringTable.Text1798(), document.WidthMm > document.HeightMm ? StringTable.Text1994() : StringTable.Text1993()),
            new XAttribute(StringTable.Text1162(), document.IsInch));
        // Explicit dimensions are added only for custom paper. Named sizes rely on the paper name
        // together with the orientation attribute.
        if (document.Paper == PaperKind.Custom)
        {
            set.SetAttributeValue(StringTable.Text21(), FormatDouble(document.CustomWidthMm));
            set.SetAttributeValue(StringTable.Text22(), FormatDouble(document.CustomHeightMm));
        }
        // The root holds the document element, which carries the title, version, paper settings,
        // resources and ui. Beside it sits the objects element, which lists the object elements
        // with any stored legacy elements put back at their positions.
        return new XDocument(new XDeclaration(StringTable.Text166(), StringTable.Text1474(), null), new XElement(StringTable.Text1527(), new XElement(StringTable.Text1528(), new XAttribute(StringTable.Text61(), document.Title), new XAttribute(StringTable.Text1797(), document.Version), set, defaults, ui), new XElement(StringTable.Text1468(), ApplyLegacyElementOrder(document, names.Select(n => ToXElement(n.Object, n.FontName, n.LineName, n.HatchName)).ToList()))));
    }

    /// <summary>
    /// Stored legacy elements are sorted by their recorded index. Each one is inserted at that
    /// index, floored at 0, plus the number already inserted, and capped at the list length so a
    /// large index appends. For example, with objects [A, B, C] and two entries at index 1, the
    /// first goes to 1 giving [A, X, B, C], and the second goes to 1 + 1 = 2 giving [A, X, Y, B,
    /// C]. The XElement copy constructor makes new elements, so the stored ones are not moved into
    /// this tree. The passed list is changed in place and returned.
    /// </summary>
    private static List<XElement> ApplyLegacyElementOrder(ReportDocument document, List<XElement> objectElements)
    {
        int insertCount = 0;
        foreach (var item in document.LegacyUnknownElements.OrderBy(i => i.Item1))
        {
            objectElements.Insert(Math.Min(Math.Max(0, item.Item1) + insertCount++, objectElements.Count), new XElement(item.Item2));
        }
        return objectElements;
    }

    /// <summary>
    /// Lines get their own geometry and use only the line resource name. Any kind not listed is
    /// written as a text element.
    /// </summary>
    private static XElement ToXElement(ReportObject o, string fontName, string lineName, string hatchName) => o.Kind switch
    {
        ReportObjectKind.Text => EditElement(StringTable.Text1138(), o, fontName, lineName, hatchName),
        ReportObjectKind.Rectangle => EditElement(StringTable.Text1144(), o, fontName, lineName, hatchName),
        ReportObjectKind.Ellipse => EditElement(StringTable.Text1145(), o, fontName, lineName, hatchName),
        ReportObjectKind.Image => EditElement(StringTable.Text6(), o, fontName, lineName, hatchName),
        ReportObjectKind.Barcode => BarcodeElement(o, fontName, lineName, hatchName),
        ReportObjectKind.ArtText => EditElement(StringTable.Text1148(), o, fontName, lineName, hatchName),
        ReportObjectKind.Line => LineElement(o, lineName),
        _ => EditElement(StringTable.Text1138(), o, fontName, lineName, hatchName)
    };

    /// <summary>
    /// Rotation is normalized into the range (-180, 180] before formatting. The main text attribute
    /// carries the image path for images (empty when null) and the object text for other kinds. The
    /// font reference is added only for text and barcodes. The line reference uses the same
    /// condition that BuildObjectResources uses to emit the line resource, so every reference has a
    /// matching definition.
    /// </summary>
    private static XElement EditElement(string name, ReportObject o, string fontName, string lineName, string hatchName)
    {
        var element = new XElement(name, new XAttribute(StringTable.Text61(), o.Name), new XAttribute(StringTable.Text19(), FormatDouble(o.X)), new XAttribute(StringTable.Text20(), FormatDouble(o.Y)), new XAttribute(StringTable.Text21(), FormatDouble(o.Width)), new XAttribute(StringTable.Text22(), FormatDouble(o.Height)), new XAttribute(StringTable.Text1559(), NormalizeAngle(o.Rotation).ToString(StringTable.Text652(), CultureInfo.InvariantCulture)), new XAttribute(StringTable.Text1138(), o.Kind == ReportObjectKind.Image ? o.ImagePath ?? string.Empty : o.Text));
        ApplyCommonEditAttributes(element, o);
        if (o.Kind is ReportObjectKind.Text or ReportObjectKind.Barcode) element.SetAttributeValue(StringTable.Text198(), fontName);
        if (o.StrokeWidth > 0 || o.Kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse or ReportObjectKind.Line) element.SetAttributeValue(StringTable.Text199(), lineName);
        // A hatch fill references the hatch resource, and rectangles and ellipses also get a fill
        // colour when that colour is visible. A plain fill uses a different attribute name for
        // text, image and art text objects than for the other kinds.
        if (o.FillEnabled && o.FillStyle == StringTable.Text44()) { element.SetAttributeValue(StringTable.Text200(), hatchName); if (o.Kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse && IsVisibleColor(o.FillColor)) element.SetAttributeValue(StringTable.Text1554(), ToColorVal(o.FillColor)); }
        else if (o.FillEnabled) element.SetAttributeValue(o.Kind is ReportObjectKind.Text or ReportObjectKind.Image or ReportObjectKind.ArtText ? StringTable.Text1546() : StringTable.Text1554(), ToColorVal(o.FillColor));
        // Embedded image data removes the text attribute (setting an attribute to null removes it)
        // and becomes the element's wrapped content. A path instead stays in the attribute and is
        // also copied into the content.
        if (o.Kind == ReportObjectKind.Image && !string.IsNullOrWhiteSpace(o.ImageDataBase64)) { element.SetAttributeValue(StringTable.Text1138(), null); element.Value = FormatBase64Wrapped(o.ImageDataBase64!); }
        else if (o.Kind == ReportObjectKind.Image && !string.IsNullOrWhiteSpace(o.ImagePath)) element.Value = o.ImagePath!;
        // Kind-specific attributes are applied last because they overwrite some values set above.
        // For example, they replace the raw colours of text and art text objects with converted
        // ones.
        ApplyKindSpecificEditAttributes(element, o);
        return element;
    }

    /// <summary>
    /// Barcodes start from the generic element, so they get the common attributes and the font
    /// reference, and then the barcode settings are added. Each setting passes through SetBarcode,
    /// which writes it under a prefixed name when the given condition is false, so settings for
    /// other symbologies are still kept.
    /// </summary>
    private static XElement BarcodeElement(ReportObject o, string fontName, string lineName, string hatchName)
    {
        XElement element = EditElement(StringTable.Text260(), o, fontName, lineName, hatchName);
        element.SetAttributeValue(StringTable.Text1854(), o.Text);
        element.SetAttributeValue(StringTable.Text59(), ToBarcodeKindName(o.BarcodeKind));
        element.SetAttributeValue(StringTable.Text1304(), o.BarcodeTextFontFamily);
        element.SetAttributeValue(StringTable.Text1995(), FormatDouble(o.BarcodeTextFontSizePt));
        element.SetAttributeValue(StringTable.Text1859(), string.Equals(o.BarcodeWriteMode, StringTable.Text123(), StringComparison.OrdinalIgnoreCase));
        // The flag is false only for Pdf417, QRCode and DataMatrix. For those three, the
        // linear-barcode settings below are written with the prefix.
        bool nonPostal = o.BarcodeKind is not (BarcodeKind.Pdf417 or BarcodeKind.QRCode or BarcodeKind.DataMatrix);
        SetBarcode(StringTable.Text1857(), o.BarcodeStartStopCode, nonPostal, ref element);
        // FromName throws InvalidDataException for a code-set name it does not recognize, and that
        // exception stops the whole ToXml call.
        SetBarcode(StringTable.Text1863(), FromName(o.BarcodeCodeSet, new [] { StringTable.Text125(), StringTable.Text1915(), StringTable.Text1916(), StringTable.Text1917() }), nonPostal, ref element);
        SetBarcode(StringTable.Text1860(), o.BarcodeBlackBarAdjustment, nonPostal, ref element);
        SetBarcode(StringTable.Text1861(), o.BarcodeWhiteBarAdjustment, nonPostal, ref element);
        SetBarcode(StringTable.Text1855(), o.BarcodeTextVisible, nonPostal, ref element);
        // The text justification setting counts as active only when the barcode text is also
        // shown.
        SetBarcode(StringTable.Text1856(), o.BarcodeTextJustify, nonPostal && o.BarcodeTextVisible, ref element);
        SetBarcode(StringTable.Text1575(), FormatDouble(o.PostalCustomerPoint), o.BarcodeKind == BarcodeKind.PostalCustomer, ref element);
        SetBarcode(StringTable.Text1865(), o.BarcodeStringEncoding, o.BarcodeKind is BarcodeKind.QRCode or BarcodeKind.DataMatrix, ref element);
        SetBarcode(StringTable.Text1320(), o.QrVersion, o.BarcodeKind == BarcodeKind.QRCode, ref element);
        SetBarcode(StringTable.Text1864(), o.QrErrorLevel, o.BarcodeKind == BarcodeKind.QRCode, ref element);
        bool pdf = o.BarcodeKind == BarcodeKind.Pdf417;
        SetBarcode(StringTable.Text1867(), FromName(o.Pdf417SizeKind, new [] { StringTable.Text125(), StringTable.Text1880(), StringTable.Text1879(), StringTable.Text1881() }), pdf, ref element);
        SetBarcode(StringTable.Text1868(), o.Pdf417Rows, pdf, ref element);
        SetBarcode(StringTable.Text1870(), o.Pdf417Columns, pdf, ref element);
        SetBarcode(StringTable.Text1872(), o.Pdf417ErrorLevel, pdf, ref element);
        SetBarcode(StringTable.Text1874(), o.Pdf417AutoErrorLevel, pdf, ref element);
        SetBarcode(StringTable.Text1876(), FormatDouble(o.Pdf417AspectRatio), pdf, ref element);
        SetBarcode(StringTable.Text1866(), ParseDataMatrixSize(o.DataMatrixCodeSize), o.BarcodeKind == BarcodeKind.DataMatrix, ref element);
        // When no barcode text is shown, or for the three kinds above, the font reference
        // attribute is removed and its value is kept under another attribute name.
        if (!nonPostal || !o.BarcodeTextVisible)
        {
            XAttribute? original = element.Attribute(StringTable.Text198());
            if (original != null) { original.Remove(); element.SetAttributeValue(StringTable.Text1853(), original.Value); }
        }
        return element;
    }

    /// <summary>
    /// The line runs from (X, Y) to (X + Width, Y + Height), so a negative size reverses it. For
    /// example, X = 10, Y = 20, Width = 30 and Height = -5 give an end point of (40, 15). The line
    /// reference is always set, and the thickness only when it is non-zero.
    /// </summary>
    private static XElement LineElement(ReportObject o, string lineName)
    {
        var element = new XElement(StringTable.Text1143(), new XAttribute(StringTable.Text61(), o.Name), new XAttribute(StringTable.Text1918(), FormatDouble(o.X)), new XAttribute(StringTable.Text1919(), FormatDouble(o.Y)), new XAttribute(StringTable.Text1920(), FormatDouble(o.X + o.Width)), new XAttribute(StringTable.Text1921(), FormatDouble(o.Y + o.Height)));
        ApplyCommonEditAttributes(element, o);
        element.SetAttributeValue(StringTable.Text199(), lineName);
        if (o.LineThickness != 0) element.SetAttributeValue(StringTable.Text1561(), FormatDouble(o.LineThickness));
        return element;
    }

    /// <summary>
    /// Colours are written here exactly as stored. Repeat settings appear only when they are
    /// non-zero or true, and the visibility attribute appears only for hidden objects.
    /// </summary>
    private static void ApplyCommonEditAttributes(XElement element, ReportObject o)
    {
        element.SetAttributeValue(StringTable.Text1763(), o.FontFamily);
        element.SetAttributeValue(StringTable.Text1563(), FormatDouble(o.FontSizePt));
        element.SetAttributeValue(StringTable.Text1547(), o.TextColor);
        element.SetAttributeValue(StringTable.Text1548(), o.StrokeColor);
        element.SetAttributeValue(StringTable.Text1549(), FormatDouble(o.StrokeWidth));
        element.SetAttributeValue(StringTable.Text1129(), o.FillColor);
        element.SetAttributeValue(StringTable.Text1560(), FromJustify(o.HorizontalAlignment));
        element.SetAttributeValue(StringTable.Text1460(), FromVJustify(o.VerticalAlignment));
        if (o.RepeatIntervalX != 0) element.SetAttributeValue(StringTable.Text1550(), FormatDouble(o.RepeatIntervalX));
        if (o.RepeatIntervalY != 0) element.SetAttributeValue(StringTable.Text1551(), FormatDouble(o.RepeatIntervalY));
        if (o.RepeatBothDirections) element.SetAttributeValue(StringTable.Text1567(), o.RepeatBothDirections);
        if (o.RepeatCount != 0) element.SetAttributeValue(StringTable.Text1562(), o.RepeatCount);
        if (o.RepeatCountX != 0) element.SetAttributeValue(StringTable.Text1566(), o.RepeatCountX);
        if (!o.Visible) element.SetAttributeValue(StringTable.Text1136(), StringTable.Text1993());
    }

    /// <summary>
    /// This is a lazy iterator that yields up to three resources. Its conditions mirror those in
    /// EditElement, so each reference written there has an element here. A barcode's font uses its
    /// barcode text family and size. Only a text object's colour is converted before being passed
    /// on.
    /// </summary>
    private static IEnumerable<XElement> BuildObjectResources(ReportObject o, string fontName, string lineName, string hatchName)
    {
        if (o.Kind is ReportObjectKind.Text or ReportObjectKind.Barcode) yield return FontElement(fontName, o.Kind == ReportObjectKind.Barcode ? o.BarcodeTextFontFamily : o.FontFamily, o.Kind == ReportObjectKind.Barcode ? o.BarcodeTextFontSizePt : o.FontSizePt, o.Kind == ReportObjectKind.Text ? ToColorVal(o.TextColor) : o.TextColor, o.FontItalic, o.FontBold, o.FontUnderline, o.FontStrikeout, o.FontUnit);
        if (o.StrokeWidth > 0 || o.Kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse or ReportObjectKind.Line) yield return LineElement(lineName, o.Kind == ReportObjectKind.Text ? ToColorVal(o.StrokeColor) : o.StrokeColor, o.StrokeWidth, o.StrokeStyle, o.StrokeDashPattern, o.LineType);
        if (o.FillEnabled && o.FillStyle == StringTable.Text44()) yield return new XElement(StringTable.Text200(), new XAttribute(StringTable.Text1467(), hatchName), new XAttribute(StringTable.Text2199(), o.HatchDensity));
    }

    /// <summary>
    /// Every attribute is always written. The bool values go through XAttribute, so they appear in
    /// lowercase XML form.
    /// </summary>
    private static XElement FontElement(string name, string family, double size, string color, bool italic, bool bold, bool underline, bool strikeout, string unit) => new XElement(StringTable.Text198(), new XAttribute(StringTable.Text1467(), name), new XAttribute(StringTable.Text61(), family), new XAttribute(StringTable.Text1799(), FormatDouble(size)), new XAttribute(StringTable.Text1156(), ToColorVal(color)), new XAttribute(StringTable.Text1996(), italic), new XAttribute(StringTable.Text1997(), bold), new XAttribute(StringTable.Text1998(), underline), new XAttribute(StringTable.Text1999(), strikeout), new XAttribute(StringTable.Text2000(), unit));
    /// <summary>
    /// The style is rewritten to the spelling in LineStyles when it matches case-insensitively.
    /// When the style matches Text114, the style attribute becomes Text108 and the variant becomes
    /// Text114, whatever variant was passed in. A dash pattern is written only when it is not
    /// blank, and the variant only when it differs from Text116.
    /// </summary>
    private static XElement LineElement(string name, string color, double width, string style, string dash, string variant = "Single")
    {
        XElement element = new XElement(StringTable.Text199(), new XAttribute(StringTable.Text1467(), name), new XAttribute(StringTable.Text1156(), ToColorVal(color)), new XAttribute(StringTable.Text21(), FormatDouble(width)), new XAttribute(StringTable.Text2001(), NormalizeName(style, LineStyles)));
        if (string.Equals(style, StringTable.Text114(), StringComparison.OrdinalIgnoreCase))
        { element.SetAttributeValue(StringTable.Text2001(), StringTable.Text108()); variant = StringTable.Text114(); }
        if (!string.IsNullOrWhiteSpace(dash)) element.SetAttributeValue(StringTable.Text2002(), dash);
        if (variant != StringTable.Text116()) element.SetAttributeValue(StringTable.Text196(), variant);
        return element;
    }

    /// <summary>
    /// Most flags are written only when set or non-zero, which keeps default values out of the
    /// file.
    /// </summary>
    private static void ApplyKindSpecificEditAttributes(XElement element, ReportObject o)
    {
        if (o.Kind == ReportObjectKind.Text)
        {
            if (o.Elastic) element.SetAttributeValue(StringTable.Text1165(), true);
            if (o.FixedFontHeight) element.SetAttributeValue(StringTable.Text1826(), true);
            if (o.ElasticOverCharacters > 0) element.SetAttributeValue(StringTable.Text1827(), o.ElasticOverCharacters);
            if (o.ElasticOverBytes > 0) element.SetAttributeValue(StringTable.Text1177(), o.ElasticOverBytes);
            if (o.TextVertical) element.SetAttributeValue(StringTable.Text1558(), true);
            if (o.Justify) element.SetAttributeValue(StringTable.Text1167(), true);
            if (o.JustifyHalfWidth) element.SetAttributeValue(StringTable.Text1169(), true);
            if (o.JustifyHalfWidthKana) element.SetAttributeValue(StringTable.Text1171(), true);
            if (!string.IsNullOrEmpty(o.JustifyExcludedCharacters)) element.SetAttributeValue(StringTable.Text1173(), o.JustifyExcludedCharacters);
            if (o.AutoJustifyEnds) element.SetAttributeValue(StringTable.Text1175(), true);
            if (o.EndSpaceCount > 0) element.SetAttributeValue(StringTable.Text1829(), o.EndSpaceCount);
            if (o.PdfAutoWrap) element.SetAttributeValue(StringTable.Text1832(), true);
            if (o.PdfClipOverflow) element.SetAttributeValue(StringTable.Text1833(), true);
        }
        if (o.Kind == ReportObjectKind.Rectangle)
        {
            // The corner radius is always written for rectangles. Each corner that is not rounded
            // gets its own attribute set to the same table value.
            element.SetAttributeValue(StringTable.Text652(), FormatDouble(o.CornerRadius));
            if (!o.RoundTopLeft) element.SetAttributeValue(StringTable.Text1819(), StringTable.Text1559());
            if (!o.RoundTopRight) element.SetAttributeValue(StringTable.Text1821(), StringTable.Text1559());
            if (!o.RoundBottomRight) element.SetAttributeValue(StringTable.Text1822(), StringTable.Text1559());
            if (!o.RoundBottomLeft) element.SetAttributeValue(StringTable.Text1823(), StringTable.Text1559());
        }
        if (o.Kind == ReportObjectKind.Image)
        {
            element.SetAttributeValue(StringTable.Text1807(), NormalizeName(o.ImageSizeMode, ImageSizeTypes));
            element.SetAttributeValue(StringTable.Text1560(), o.ImagePosition);
            element.SetAttributeValue(StringTable.Text1825(), BoolText(o.ImageReverse));
        }
        // Art text colours are first written raw and then converted again further down. The shadow
        // colours and outline width are only written when a shadow offset is non-zero.
        if (o.Kind == ReportObjectKind.ArtText)
        {
            if (o.ArtTextReverse) element.SetAttributeValue(StringTable.Text1834(), true);
            if (o.ArtTextVertical) element.SetAttributeValue(StringTable.Text1828(), true);
            element.SetAttributeValue(StringTable.Text1763(), o.FontFamily); if (o.ArtTextBold) element.SetAttributeValue(StringTable.Text1237(), true);
            element.SetAttributeValue(StringTable.Text1156(), o.TextColor);
            if (o.ArtTextCharacterAngle != 0) element.SetAttributeValue(StringTable.Text1835(), o.ArtTextCharacterAngle);
            if (o.ArtTextOverlapRate != 0) element.SetAttributeValue(StringTable.Text1836(), o.ArtTextOverlapRate);
            if (o.ArtTextOverlapFront) element.SetAttributeValue(StringTable.Text1837(), true);
            if (o.ArtTextDigitSeparatorOverlap) element.SetAttributeValue(StringTable.Text1838(), true);
            if (!string.IsNullOrEmpty(o.ArtTextDigitSeparatorCharacters)) element.SetAttributeValue(StringTable.Text1839(), o.ArtTextDigitSeparatorCharacters);
            if (o.ArtTextDigitSeparatorBeforeRate != 0) element.SetAttributeValue(StringTable.Text1840(), o.ArtTextDigitSeparatorBeforeRate);
            if (o.ArtTextDigitSeparatorAfterRate != 0) element.SetAttributeValue(StringTable.Text1841(), o.ArtTextDigitSeparatorAfterRate);
            if (o.ArtTextFlipVertical) element.SetAttributeValue(StringTable.Text1842(), true);
            if (o.ArtTextFlipHorizontal) element.SetAttributeValue(StringTable.Text1843(), true);
            if (o.ArtTextShearX != 0) element.SetAttributeValue(StringTable.Text1844(), FormatDouble(o.ArtTextShearX));
            if (o.ArtTextShearY != 0) element.SetAttributeValue(StringTable.Text1845(), FormatDouble(o.ArtTextShearY));
            if (o.ArtTextExpandForShear) element.SetAttributeValue(StringTable.Text1846(), true);
            if (o.ArtTextShadowX != 0) element.SetAttributeValue(StringTable.Text1847(), FormatDouble(o.ArtTextShadowX));
            if (o.ArtTextShadowY != 0) element.SetAttributeValue(StringTable.Text1848(), FormatDouble(o.ArtTextShadowY));
            if (o.ArtTextShadowX != 0 || o.ArtTextShadowY != 0) { element.SetAttributeValue(StringTable.Text1849(), o.ArtTextShadowTextColor); element.SetAttributeValue(StringTable.Text1850(), o.ArtTextShadowOutlineColor); element.SetAttributeValue(StringTable.Text1851(), FormatDouble(o.ArtTextShadowOutlineWidth)); if (o.ArtTextExpandForShadow) element.SetAttributeValue(StringTable.Text1852(), true); }
        }
        // The outline applies to any kind whose outline width is positive.
        if (o.TextOutlineWidth > 0) { element.SetAttributeValue(StringTable.Text1830(), FormatDouble(o.TextOutlineWidth)); element.SetAttributeValue(StringTable.Text1831(), o.TextOutlineColor); }
        // This overwrites the raw colours from ApplyCommonEditAttributes with converted values.
        // The fill attribute is rewritten only when fill is enabled.
        if (o.Kind == ReportObjectKind.Text) { element.SetAttributeValue(StringTable.Text1547(), ToColorVal(o.TextColor)); element.SetAttributeValue(StringTable.Text1548(), ToColorVal(o.StrokeColor)); element.SetAttributeValue(StringTable.Text1129(), ToColorVal(o.FillColor)); if (o.FillEnabled) element.SetAttributeValue(StringTable.Text1546(), ToColorVal(o.FillColor)); if (o.TextOutlineWidth > 0) element.SetAttributeValue(StringTable.Text1831(), ToColorVal(o.TextOutlineColor)); }
        // The art text outline colour is set on every art text element, even when there is no
        // outline. The fill colour is converted only if EditElement already added that attribute.
        if (o.Kind == ReportObjectKind.ArtText) { element.SetAttributeValue(StringTable.Text1156(), ToColorVal(o.TextColor)); element.SetAttributeValue(StringTable.Text1831(), ToColorVal(o.TextOutlineColor)); element.SetAttributeValue(StringTable.Text1849(), ToColorVal(o.ArtTextShadowTextColor)); element.SetAttributeValue(StringTable.Text1850(), ToColorVal(o.ArtTextShadowOutlineColor)); if (element.Attribute(StringTable.Text1546()) != null) element.SetAttributeValue(StringTable.Text1546(), ToColorVal(o.FillColor)); }
        if (!string.IsNullOrWhiteSpace(o.PdfFontFamily)) element.SetAttributeValue(StringTable.Text1926(), o.PdfFontFamily);
    }


    /// <summary>
    /// Three forms are accepted. For a signed integer, the top byte is the alpha: -16777216
    /// (0xFF000000) is visible, and 16711680 (0x00FF0000) is not. A comma-separated triple of bytes
    /// has no alpha and counts as visible. Any other string goes to ColorParser with transparent as
    /// the fallback argument.
    /// </summary>
    private static bool IsVisibleColor(string color)
    {
        if (int.TryParse(color, NumberStyles.Integer, CultureInfo.InvariantCulture, out int argb)) return argb >>> 24 != 0;
        var rgb = color?.Split(',');
        if (rgb?.Length == 3 && rgb.All(value => byte.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _))) return true;
        return ColorParser.Parse(color, SKColors.Transparent).Alpha > 0;
    }

    /// <summary>
    /// A string that has the table prefix, is 7 or 9 characters long and is hex after its first
    /// character becomes a signed decimal ARGB value. A 7-character value gets full alpha: FF0000
    /// becomes 0xFFFF0000, which is -65536. A 9-character value keeps its alpha: 80FF0000 becomes
    /// -2130771968. Any other string is returned unchanged.
    /// </summary>
    private static string ToColorVal(string color)
    {
        if (color == null) return null!;
        if (color.StartsWith(StringTable.Text379(), StringComparison.Ordinal) && (color.Length == 7 || color.Length == 9) && uint.TryParse(color.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
        {
            if (color.Length == 7) value |= 0xFF000000u;
            return ((int)value).ToString(CultureInfo.InvariantCulture);
        }
        return color;
    }

    /// <summary>
    /// Whitespace is removed and the text is split into 50-character lines. For example, 120
    /// characters give (120 + 49) / 50 = 3 lines of 50, 50 and 20, while an empty input gives an
    /// empty string.
    /// </summary>
    private static string FormatBase64Wrapped(string base64)
    {
        string compact = new(base64.Where(c => !char.IsWhiteSpace(c)).ToArray());
        return string.Join(Environment.NewLine, Enumerable.Range(0, (compact.Length + 49) / 50).Select(i => compact.Substring(i * 50, Math.Min(50, compact.Length - i * 50))));
    }

    /// <summary>
    /// The C# remainder keeps the sign of the dividend, so values are folded into (-180, 180]. For
    /// example, 270 becomes -90, -190 becomes 170, and -540 gives -180, which becomes 180. NaN and
    /// infinities are returned as they are.
    /// </summary>
    internal static double NormalizeAngle(double rotation)
    {
        if (double.IsNaN(rotation) || double.IsInfinity(rotation)) return rotation;
        double normalized = rotation % 360d;
        if (normalized > 180d) return normalized - 360d;
        if (normalized <= -180d) return normalized + 360d;
        return normalized;
    }

    /// <summary>
    /// When the condition is false, the attribute name is prefixed rather than the value being
    /// dropped. A null value makes SetAttributeValue remove the attribute.
    /// </summary>
    private static void SetBarcode(string name, object value, bool nonPostal, ref XElement element) => element.SetAttributeValue(nonPostal ? name : StringTable.Text1878() + name, value);

    /// <summary>
    /// All numbers use the invariant culture, so the decimal separator does not depend on the
    /// machine's locale.
    /// </summary>
    private static string FormatDouble(double value) => value.ToString(StringTable.Text1085(), CultureInfo.InvariantCulture);

    /// <summary>
    /// Portrait and landscape versions share one paper name, because orientation is written
    /// separately. Unlisted sizes get the same string as the A4 sizes.
    /// </summary>
    private static string FromPrintPaper(PaperKind paper) => paper switch { PaperKind.PostcardPortrait or PaperKind.PostcardLandscape => StringTable.Text1927(), PaperKind.A5Portrait or PaperKind.A5Landscape => StringTable.Text1930(), PaperKind.B5Portrait or PaperKind.B5Landscape => StringTable.Text1931(), PaperKind.A4Portrait or PaperKind.A4Landscape => StringTable.Text1800(), PaperKind.B4Portrait or PaperKind.B4Landscape => StringTable.Text1932(), PaperKind.A3Portrait or PaperKind.A3Landscape => StringTable.Text1933(), PaperKind.Custom => StringTable.Text1934(), _ => StringTable.Text1800() };
    /// <summary>
    /// Returns the spelling from the list on a case-insensitive match, and otherwise the input
    /// unchanged.
    /// </summary>
    private static string NormalizeName(string value, string[] names) => Array.Find(names, n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase)) ?? value;
    /// <summary>
    /// These comparisons are exact and case-sensitive. Empty input maps the same way as Text92, and
    /// unmatched values pass through.
    /// </summary>
    private static string BoolText(string value)
    {
        if (value == string.Empty || value == StringTable.Text92()) return StringTable.Text93();
        if (value == StringTable.Text94() || value == StringTable.Text100()) return StringTable.Text97();
        if (value == StringTable.Text95() || value == StringTable.Text101()) return StringTable.Text98();
        if (value == StringTable.Text96() || value == StringTable.Text102()) return StringTable.Text99();
        return value;
    }
    /// <summary>
    /// A horizontal value equal to Text65 is first swapped for Text64. FromVJustify swaps the other
    /// way before normalizing against its own list.
    /// </summary>
    private static string FromJustify(string value) => string.Equals(value, StringTable.Text65(), StringComparison.OrdinalIgnoreCase) ? StringTable.Text64() : NormalizeName(value, new[] { StringTable.Text72(), StringTable.Text64(), StringTable.Text73() });
    private static string FromVJustify(string value) => string.Equals(value, StringTable.Text64(), StringComparison.OrdinalIgnoreCase) ? StringTable.Text65() : NormalizeName(value, new[] { StringTable.Text75(), StringTable.Text65(), StringTable.Text76() });
    /// <summary>
    /// An integer string is returned as given. Otherwise the value is looked up by case-insensitive
    /// index, after a Text132 value is replaced by Text1881. Only a four-name list whose second
    /// entry is Text1915, as used for code sets, prefixes a one-character value with Text2007. For
    /// example, a value matching names[2] returns 2. An unmatched value throws.
    /// </summary>
    private static int FromName(string value, params string[] names) { if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number)) return number; value = value.Equals(StringTable.Text132(), StringComparison.OrdinalIgnoreCase) ? StringTable.Text1881() : value; if (names.Length == 4 && names[1] == StringTable.Text1915() && value.Length == 1) value = StringTable.Text2007() + value; int index = Array.FindIndex(names, n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase)); if (index >= 0) return index; throw new InvalidDataException(StringTable.Text2004() + value + StringTable.Text762()); }
    /// <summary>
    /// An integer string is returned directly. A value starting with the table prefix has four
    /// characters dropped. Three special names map to -2, -3 and -1. Everything else is looked up
    /// among 30 names, giving 0 to 29, and FromName throws if none match.
    /// </summary>
    internal static int ParseDataMatrixSize(string value) { if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int code)) return code; string normalized = value.StartsWith(StringTable.Text2005(), StringComparison.OrdinalIgnoreCase) ? value.Substring(4) : value; if (normalized.Equals(StringTable.Text129(), StringComparison.OrdinalIgnoreCase)) return -2; if (normalized.Equals(StringTable.Text1883(), StringComparison.OrdinalIgnoreCase)) return -3; if (normalized.Equals(StringTable.Text1884(), StringComparison.OrdinalIgnoreCase)) return -1; return FromName(normalized, StringTable.Text1885(), StringTable.Text1886(), StringTable.Text1887(), StringTable.Text1888(), StringTable.Text1889(), StringTable.Text1890(), StringTable.Text1891(), StringTable.Text1892(), StringTable.Text1893(), StringTable.Text1894(), StringTable.Text1895(), StringTable.Text1896(), StringTable.Text1897(), StringTable.Text1898(), StringTable.Text1899(), StringTable.Text1900(), StringTable.Text1901(), StringTable.Text1902(), StringTable.Text1903(), StringTable.Text1904(), StringTable.Text1905(), StringTable.Text1906(), StringTable.Text1907(), StringTable.Text1908(), StringTable.Text1909(), StringTable.Text1910(), StringTable.Text1911(), StringTable.Text1912(), StringTable.Text1913(), StringTable.Text1914()); }
    /// <summary>
    /// Eight kinds use names from the table, and every other kind is written as its enum member
    /// name.
    /// </summary>
    private static string ToBarcodeKindName(BarcodeKind kind) => kind switch { BarcodeKind.PostalCustomer => StringTable.Text1956(), BarcodeKind.Convenience => StringTable.Text1952(), BarcodeKind.DataBarOmnidirectional => StringTable.Text1960(), BarcodeKind.DataBarStacked => StringTable.Text1961(), BarcodeKind.DataBarStackedOmnidirectional => StringTable.Text1962(), BarcodeKind.DataBarLimited => StringTable.Text1963(), BarcodeKind.DataBarExpanded => StringTable.Text1964(), BarcodeKind.DataBarExpandedStacked => StringTable.Text1965(), _ => kind.ToString() };
    /// <summary>
    /// Three values are mapped and Text64 passes through. Anything else, including unrecognized
    /// input, becomes Text86.
    /// </summary>
    private static string ToPositionValue(string value)
    {
        if (value == StringTable.Text83()) return StringTable.Text87();
        if (value == StringTable.Text84()) return StringTable.Text89();
        if (value == StringTable.Text85()) return StringTable.Text90();
        if (value == StringTable.Text64()) return StringTable.Text64();
        return StringTable.Text86();
    }
    /// <summary>
    /// These arrays hold the canonical spellings that NormalizeName returns. Their order does not
    /// matter, since they are only used for lookups.
    /// </summary>
    private static readonly string[] LineStyles = { StringTable.Text108(), StringTable.Text110(), StringTable.Text109(), StringTable.Text111(), StringTable.Text112(), StringTable.Text113() };
    private static readonly string[] ImageSizeTypes = { StringTable.Text78(), StringTable.Text79(), StringTable.Text80() };
}
