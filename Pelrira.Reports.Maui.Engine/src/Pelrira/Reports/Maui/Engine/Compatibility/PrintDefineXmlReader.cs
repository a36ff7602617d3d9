/*
 * Converts a print-definition XML document into a ReportDocument. Read checks the root element,
 * points the thread-static notices list at the new report's LoadDiagnostics, and hands off to
 * ReadCore. ReadCore first collects the named font, line-style and hatch definitions into
 * dictionaries, then applies page, paper and designer settings. It then walks the object
 * container, turning each known element into a ReportObject through ReadObject, ReadBaseObject or
 * ReadLine. Objects refer to those definitions by key, so the definitions must be read before any
 * object, and rejected values, old barcode names and unknown elements are reported through Note.
 */
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// PrintDefine.xml（印刷定義帳票のXML形式）を<see cref="ReportDocument"/>へ読み込むリーダ。
/// </summary>
public static class PrintDefineXmlReader
{
    // スレッドごとに蓄積先を持つため、並行するXML読み込みが互いの警告に紛れ込まない。
    [ThreadStatic]
    private static List<string>? notices;

    /// <summary>
    /// Local names of the object elements that ReadCore converts; any other element is kept as an
    /// unknown element. Each name here needs a matching branch in ReadObject. Otherwise the element
    /// passes this filter, ReadObject returns null, and the element is dropped with neither a copy
    /// nor a note.
    /// </summary>
    private static readonly HashSet<string> KnownObjectElements = new(StringComparer.Ordinal)
    {
        StringTable.Text1138(),
        StringTable.Text1144(),
        StringTable.Text1145(),
        StringTable.Text6(),
        StringTable.Text260(),
        StringTable.Text1148(),
        StringTable.Text1143()
    };

    /// <summary>
    /// Accepted horizontal alignments for text objects; EnumAttr notes any other value and replaces
    /// it. ApplyCommonDefaults validates alignment only for text; other kinds take the raw
    /// attribute.
    /// </summary>
    private static readonly string[] TextAlignments =
    [
        StringTable.Text72(), StringTable.Text64(), StringTable.Text73()
    ];

    /// <summary>
    /// Accepted vertical alignments for text objects, used the same way as TextAlignments.
    /// </summary>
    private static readonly string[] TextVerticalAlignments =
    [
        StringTable.Text75(), StringTable.Text65(), StringTable.Text76()
    ];

    /// <summary>
    /// Accepted position values for image objects. The background image goes through
    /// PositionTypeFrom instead, which folds several aliases into a smaller set.
    /// </summary>
    private static readonly string[] ImagePositions =
    [
        StringTable.Text86(), StringTable.Text87(), StringTable.Text64(), StringTable.Text89(),
        StringTable.Text90(),
        StringTable.Text82(), StringTable.Text83(), StringTable.Text84(), StringTable.Text85()
    ];

    /// <summary>
    /// Accepted image size modes; an image without the attribute gets StringTable.Text80().
    /// </summary>
    private static readonly string[] ImageSizeTypes =
    [
        StringTable.Text78(), StringTable.Text79(), StringTable.Text80()
    ];

    /// <summary>
    /// Accepted image reverse values; an invalid value keeps whatever ImageReverse the new object
    /// already held.
    /// </summary>
    private static readonly string[] ImageReverses =
    [
        StringTable.Text93(), StringTable.Text97(), StringTable.Text98(),
        StringTable.Text99(), StringTable.Text100(), StringTable.Text101(),
        StringTable.Text102()
    ];

    /// <summary>
    /// Accepted line styles inside a line-style definition; a rejected value falls back to
    /// StringTable.Text108().
    /// </summary>
    private static readonly string[] LineStyles =
    [
        StringTable.Text108(), StringTable.Text110(), StringTable.Text109(),
        StringTable.Text111(), StringTable.Text112(), StringTable.Text113()
    ];

    /// <summary>
    /// Accepted line types inside a line-style definition; a rejected value falls back to
    /// StringTable.Text116().
    /// </summary>
    private static readonly string[] LineTypes = [StringTable.Text116(), StringTable.Text114()];

    /// <summary>
    /// The two accepted corner values. ReadBaseObject treats a corner as rounded unless its value
    /// equals StringTable.Text1559(), so a missing or rejected value gives a rounded corner.
    /// </summary>
    private static readonly string[] CornerTypes = [StringTable.Text1559(), StringTable.Text1820()];

    /// <summary>
    /// Accepted QR error levels; a rejected value falls back to StringTable.Text119().
    /// </summary>
    private static readonly string[] QrErrorLevels =
    [
        StringTable.Text118(), StringTable.Text119(), StringTable.Text120(), StringTable.Text121()
    ];

    /// <summary>
    /// Barcode type names, looked up first with exact ordinal matching; a hit here is taken without
    /// any note.
    /// </summary>
    private static readonly Dictionary<string, BarcodeKind> OriginalBarcodeKinds =
        new(StringComparer.Ordinal)
        {
            [StringTable.Text1942()] = BarcodeKind.JAN13,
            [StringTable.Text1943()] = BarcodeKind.JAN8,
            [StringTable.Text1944()] = BarcodeKind.UPC_A,
            [StringTable.Text1945()] = BarcodeKind.UPC_E,
            [StringTable.Text1946()] = BarcodeKind.NW7,
            [StringTable.Text1947()] = BarcodeKind.Code39,
            [StringTable.Text1948()] = BarcodeKind.Code93,
            [StringTable.Text1949()] = BarcodeKind.Code128,
            [StringTable.Text1950()] = BarcodeKind.UCCEAN128,
            [StringTable.Text1951()] = BarcodeKind.GS1_128,
            [StringTable.Text1952()] = BarcodeKind.Convenience,
            [StringTable.Text1953()] = BarcodeKind.ITF,
            [StringTable.Text1954()] = BarcodeKind.Matrix2of5,
            [StringTable.Text1955()] = BarcodeKind.NEC2of5,
            [StringTable.Text1956()] = BarcodeKind.PostalCustomer,
            [StringTable.Text1957()] = BarcodeKind.QRCode,
            [StringTable.Text1958()] = BarcodeKind.DataMatrix,
            [StringTable.Text1959()] = BarcodeKind.Pdf417,
            [StringTable.Text1960()] = BarcodeKind.DataBarOmnidirectional,
            [StringTable.Text1961()] = BarcodeKind.DataBarStacked,
            [StringTable.Text1962()] = BarcodeKind.DataBarStackedOmnidirectional,
            [StringTable.Text1963()] = BarcodeKind.DataBarLimited,
            [StringTable.Text1964()] = BarcodeKind.DataBarExpanded,
            [StringTable.Text1965()] = BarcodeKind.DataBarExpandedStacked
        };

    /// <summary>
    /// Second lookup for barcode names, used only when OriginalBarcodeKinds misses. A hit still
    /// succeeds, but NormalizeBarcodeKind records a note naming the mapped kind. Several keys map
    /// to the same kind, so the kind alone doesn't tell which name the file used.
    /// </summary>
    private static readonly Dictionary<string, BarcodeKind> OldEditionBarcodeKinds =
        new(StringComparer.Ordinal)
        {
            [StringTable.Text1966()] = BarcodeKind.Matrix2of5,
            [StringTable.Text1967()] = BarcodeKind.NEC2of5,
            [StringTable.Text1968()] = BarcodeKind.Code39,
            [StringTable.Text1969()] = BarcodeKind.Code93,
            [StringTable.Text1970()] = BarcodeKind.Code128,
            [StringTable.Text1971()] = BarcodeKind.UCCEAN128,
            [StringTable.Text1972()] = BarcodeKind.DataMatrix,
            [StringTable.Text1973()] = BarcodeKind.DataMatrix,
            [StringTable.Text1974()] = BarcodeKind.Pdf417,
            [StringTable.Text1975()] = BarcodeKind.QRCode,
            [StringTable.Text1976()] = BarcodeKind.PostalCustomer,
            [StringTable.Text1977()] = BarcodeKind.Convenience,
            [StringTable.Text1978()] = BarcodeKind.DataBarOmnidirectional,
            [StringTable.Text1979()] = BarcodeKind.DataBarStacked,
            [StringTable.Text1980()] = BarcodeKind.DataBarStackedOmnidirectional,
            [StringTable.Text1981()] = BarcodeKind.DataBarLimited,
            [StringTable.Text1982()] = BarcodeKind.DataBarExpanded,
            [StringTable.Text1983()] = BarcodeKind.DataBarExpandedStacked,
            [StringTable.Text1984()] = BarcodeKind.DataBarOmnidirectional,
            [StringTable.Text1985()] = BarcodeKind.DataBarStacked,
            [StringTable.Text1986()] = BarcodeKind.DataBarStackedOmnidirectional,
            [StringTable.Text1987()] = BarcodeKind.DataBarLimited,
            [StringTable.Text1988()] = BarcodeKind.DataBarExpanded,
            [StringTable.Text1989()] = BarcodeKind.DataBarExpandedStacked
        };

    /// <summary>印刷定義XMLファイルを帳票定義へ変換して返す。</summary>
    /// <exception cref="InvalidOperationException">印刷定義XMLではない場合。</exception>
    public static ReportDocument Read(string path) => Read(path, preserveArtText: false);

    /// <summary>印刷定義XMLドキュメントを帳票定義へ変換して返す。</summary>
    /// <exception cref="InvalidOperationException">印刷定義XMLではない場合。</exception>
    public static ReportDocument Read(XDocument xml) => Read(xml, preserveArtText: false);

    /// <param name="path">印刷定義XMLファイルのパス。</param>
    /// <param name="preserveArtText">
    /// アートテキスト要素を読み込む場合は <see langword="true"/>。<see langword="false"/> の場合は警告を出して読み飛ばす。
    /// </param>
    /// <exception cref="InvalidOperationException">印刷定義XMLではない場合。</exception>
    public static ReportDocument Read(string path, bool preserveArtText)
    {
        // The XDocument overload does the conversion and a first image check without a file path.
        // Only afterwards are document paths handled against the file, and ImageValidator then
        // runs a second time, now given the path.
        var document = Read(ReportsXmlDocument.Load(path).Document, preserveArtText);
        PathRewriter.ResolveDocumentPathsFromFile(document, path);
        ImageValidator.ThrowForInvalidImages(document, path, false);
        return document;
    }

    /// <param name="xml">印刷定義XMLドキュメント。</param>
    /// <param name="preserveArtText">
    /// アートテキスト要素を読み込む場合は <see langword="true"/>。<see langword="false"/> の場合は警告を出して読み飛ばす。
    /// </param>
    /// <exception cref="InvalidOperationException">印刷定義XMLではない場合。</exception>
    public static ReportDocument Read(XDocument xml, bool preserveArtText)
    {
        // Only the local name is compared, so a namespace on the root is ignored. A document
        // without a root also fails here, throwing InvalidOperationException before any state is
        // touched.
        if (xml.Root?.Name.LocalName != StringTable.Text1527())
        {
            throw new InvalidOperationException(StringTable.Text1796());
        }

        var report = new ReportDocument();
        // Saves the outer list and routes notes to this report's LoadDiagnostics. The finally
        // block restores the saved list, so a Read nested inside another Read on the same thread,
        // or a Read that throws, leaves the outer reader's target in place.
        var previousNotices = notices;
        notices = report.LoadDiagnostics;
        try
        {
            var result = ReadCore(xml, report, preserveArtText);
            // Validation happens inside the try, so if it throws, the finally block still restores
            // the previous notices list.
            ImageValidator.ThrowForInvalidImages(result, null, true);
            return result;
        }
        finally
        {
            notices = previousNotices;
        }
    }

    /// <summary>
    /// 警告を読み込み中の蓄積先（<see cref="ReportDocument.LoadDiagnostics"/>）へ追加し、トレースにも出力する。
    /// </summary>
    private static void Note(string message)
    {
        // Outside Read the list is null, so the message goes only to the trace output.
        notices?.Add(message);
        Trace.TraceWarning(message);
    }

    private static ReportDocument ReadCore(XDocument xml, ReportDocument report, bool preserveArtText)
    {
        // Root is non-null here because Read checked its name first. A missing print element
        // leaves Title, Version and every setting below at the ReportDocument defaults, since each
        // branch is skipped.
        var print = xml.Root!.Element(StringTable.Text1528());
        if (print is not null)
        {
            report.Title = Attr(print, StringTable.Text61(), report.Title);
            report.Version = Attr(print, StringTable.Text1797(), report.Version);
        }

        // The three definition tables are built before anything uses them, because the designer
        // defaults below and every object look up fonts, line styles and hatches by key. With no
        // definitions element they are empty and every lookup misses.
        var printAttrs = print?.Element(StringTable.Text1459());
        var fonts = ReadPrintFonts(printAttrs);
        var lineStyles = ReadPrintLineStyles(printAttrs);
        var hatches = ReadPrintHatches(printAttrs);

        var stuff = print?.Element(StringTable.Text206());
        if (stuff is not null)
        {
            // Orientation defaults to false, and the paper attribute defaults to
            // StringTable.Text1800(), which PaperKindFrom maps to A4. For example, a paper element
            // whose only attribute is the landscape flag set to true gives A4Landscape.
            var landscape = Attr(stuff, StringTable.Text1798(), false);
            report.Paper = PaperKindFrom(Attr(stuff, StringTable.Text1799(), StringTable.Text1800()), landscape);
            report.CustomWidthMm = Attr(stuff, StringTable.Text21(), report.CustomWidthMm);
            report.CustomHeightMm = Attr(stuff, StringTable.Text22(), report.CustomHeightMm);
            report.IsInch = Attr(stuff, StringTable.Text1162(), report.IsInch);
        }

        var user = print?.Element(StringTable.Text1801());
        if (user is not null)
        {
            report.GridMm = Attr(user, StringTable.Text1802(), report.GridMm);
            report.SnapToGrid = Attr(user, StringTable.Text1803(), report.SnapToGrid);
            report.ObjectsLocked = Attr(user, StringTable.Text1804(), report.ObjectsLocked);
            report.DesignScalePercent = Attr(user, StringTable.Text1805(), report.DesignScalePercent);
            report.DesignColor = Attr(user, StringTable.Text1156(), report.DesignColor);
            report.BackgroundX = Attr(user, StringTable.Text19(), report.BackgroundX);
            report.BackgroundY = Attr(user, StringTable.Text20(), report.BackgroundY);
            report.BackgroundWidth = Attr(user, StringTable.Text21(), report.BackgroundWidth);
            report.BackgroundHeight = Attr(user, StringTable.Text22(), report.BackgroundHeight);
            report.DisplayRepeatObjects = Attr(user, StringTable.Text1806(), report.DisplayRepeatObjects);
            report.RepeatObjectColor = Attr(user, StringTable.Text1227(), report.RepeatObjectColor);
            report.BackgroundImageSizeMode = Attr(user, StringTable.Text1807(), report.BackgroundImageSizeMode);
            // The background position is normalised through PositionTypeFrom rather than validated
            // with EnumAttr, so an unknown value silently becomes StringTable.Text82() without a
            // note.
            report.BackgroundImagePosition =
                PositionTypeFrom(Attr(user, StringTable.Text1560(), StringTable.Text86()));
            // The element's own text holds the background image and is classified in order. Text
            // that decodes to image-like bytes becomes base64 with whitespace removed. Failing
            // that, a rooted path or a name with a listed extension becomes a path. Any other
            // non-blank text is still stored as base64, and blank text sets neither field.
            var backgroundImage = user.Value.Trim();
            if (IsImageData(backgroundImage))
            {
                report.BackgroundImageDataBase64 =
                    new string([.. backgroundImage.Where(character => !char.IsWhiteSpace(character))]);
            }
            else if (LooksLikeImagePath(backgroundImage))
            {
                report.BackgroundImagePath = backgroundImage;
            }
            else if (!string.IsNullOrWhiteSpace(backgroundImage))
            {
                report.BackgroundImageDataBase64 =
                    new string([.. backgroundImage.Where(character => !char.IsWhiteSpace(character))]);
            }

            // The default font and line style are looked up by the keys on the user element; a
            // missing or unknown key leaves the report's own defaults.
            if (fonts.TryGetValue(Attr(user, StringTable.Text198(), StringTable.Text62()), out var defFont))
            {
                report.DefaultFontFamily = defFont.Name;
                report.DefaultFontSizePt = defFont.Size;
            }

            if (lineStyles.TryGetValue(Attr(user, StringTable.Text199(), StringTable.Text62()), out var defLine))
            {
                report.DefaultStrokeWidth = defLine.Width;
                report.DefaultStrokeStyle = defLine.Style;
                report.DefaultDashPattern = defLine.Pattern;
            }
        }

        // Without the object container, the report is returned with its settings only and an empty
        // object list.
        var stuffRoot = xml.Root.Element(StringTable.Text1468());
        if (stuffRoot is null)
        {
            return report;
        }

        foreach (var node in stuffRoot.Elements())
        {
            // Unknown elements are deep-copied and paired with the number of objects converted
            // before them, which keeps the element's position relative to those objects. A note
            // referring to the element is recorded as well.
            if (!KnownObjectElements.Contains(node.Name.LocalName))
            {
                report.LegacyUnknownElements.Add((report.Objects.Count, new XElement(node)));
                Note(XmlElementDescriptions.FormatElementReference(node));
                continue;
            }

            // ReadObject returns null for art text when preserveArtText is false. Such elements
            // are neither added nor counted, so later unknown elements record indexes that skip
            // them.
            var item = ReadObject(node, fonts, lineStyles, hatches, preserveArtText);
            if (item is not null)
            {
                report.Objects.Add(item);
            }
        }

        return report;
    }

    private static bool LooksLikeImagePath(string? value)
    {
        // Blank input is never treated as a path.
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Any rooted path counts, whatever its extension; Path.IsPathRooted follows the rules of
        // the platform the code runs on.
        if (Path.IsPathRooted(value))
        {
            return true;
        }

        // A relative value counts only when it ends with one of the listed extensions, compared
        // case-insensitively.
        return new[]
            {
                StringTable.Text1808(), StringTable.Text1809(), StringTable.Text1810(), StringTable.Text1811(),
                StringTable.Text1812(), StringTable.Text1813(), StringTable.Text1814(), StringTable.Text1815(),
                StringTable.Text1816()
            }
            .Any(extension => value.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsImageData(string value)
    {
        try
        {
            // Whitespace is removed first so that wrapped base64 still decodes. The result is true
            // only when at least four bytes decode and they start with one of the fixed leading
            // byte patterns below, so shorter data is rejected even for patterns that check fewer
            // bytes.
            var bytes =
                Convert.FromBase64String(new string([.. value.Where(character => !char.IsWhiteSpace(character))]));
            return bytes.Length >= 4 &&
                   ((bytes[0] == 0xFF && bytes[1] == 0xD8) ||
                    (bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4E && bytes[3] == 0x47) ||
                    (bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46) ||
                    (bytes[0] == 0x42 && bytes[1] == 0x4D) ||
                    (bytes[0] == 0x49 && bytes[1] == 0x49) ||
                    (bytes[0] == 0x4D && bytes[1] == 0x4D));
        }
        catch (FormatException)
        {
            // Text that is not valid base64 is reported as not image data instead of throwing.
            return false;
        }
    }

    private static ReportObject? ReadObject(XElement node, IReadOnlyDictionary<string, FontSpec> fonts,
        IReadOnlyDictionary<string, LineSpec> lineStyles, IReadOnlyDictionary<string, int> hatches,
        bool preserveArtText)
    {
        // Each known element name selects one object kind. The element name also becomes the
        // object's name when the node has no name attribute.
        var name = node.Name.LocalName;
        if (name == StringTable.Text1138())
        {
            return ReadBaseObject(node, ReportObjectKind.Text, StringTable.Text1138(), fonts, lineStyles, hatches);
        }

        if (name == StringTable.Text1144())
        {
            return ReadBaseObject(node, ReportObjectKind.Rectangle, StringTable.Text1144(), fonts, lineStyles, hatches);
        }

        if (name == StringTable.Text1145())
        {
            return ReadBaseObject(node, ReportObjectKind.Ellipse, StringTable.Text1145(), fonts, lineStyles, hatches);
        }

        if (name == StringTable.Text6())
        {
            return ReadBaseObject(node, ReportObjectKind.Image, StringTable.Text6(), fonts, lineStyles, hatches);
        }

        if (name == StringTable.Text260())
        {
            return ReadBaseObject(node, ReportObjectKind.Barcode, StringTable.Text260(), fonts, lineStyles, hatches);
        }

        if (name == StringTable.Text1148())
        {
            // Art text is converted only when the caller asked for it; otherwise SkipArtText
            // returns null and nothing is added.
            return preserveArtText
                ? ReadBaseObject(node, ReportObjectKind.ArtText, StringTable.Text1148(), fonts, lineStyles, hatches)
                : SkipArtText(node);
        }

        if (name == StringTable.Text1143())
        {
            // Lines use their own reader because they are stored as two end points rather than as
            // a box.
            return ReadLine(node, lineStyles);
        }

        // Not reached from ReadCore, which filters names through KnownObjectElements, a set
        // holding the same seven names.
        return null;
    }

    private static ReportObject? SkipArtText(XElement node)
    {
        // The warning goes to trace output only. It doesn't pass through Note, so the skipped
        // element leaves no entry in LoadDiagnostics.
        Trace.TraceWarning(StringTable.Text1817() + Attr(node, StringTable.Text61(), StringTable.Text1148()) +
                           StringTable.Text1818());
        return null;
    }

    private static ReportObject ReadBaseObject(XElement node, ReportObjectKind kind,
        string shapeTypeDefault, IReadOnlyDictionary<string, FontSpec> fonts,
        IReadOnlyDictionary<string, LineSpec> lineStyles, IReadOnlyDictionary<string, int> hatches)
    {
        // Barcode nodes are replaced by a copy that carries the prefixed forced attributes, so
        // every attribute read below for a barcode sees them.
        if (kind == ReportObjectKind.Barcode)
        {
            node = ApplyForcedAttributes(node);
        }

        // Geometry defaults to zero when an attribute is absent or unparsable. Rectangles and
        // ellipses start with a 0.3 stroke width and other kinds with 0; inline attributes or a
        // referenced line style can replace either value.
        var item = new ReportObject
        {
            Name = Attr(node, StringTable.Text61(), shapeTypeDefault),
            Kind = kind,
            X = Attr(node, StringTable.Text19(), 0d),
            Y = Attr(node, StringTable.Text20(), 0d),
            Width = Attr(node, StringTable.Text21(), 0d),
            Height = Attr(node, StringTable.Text22(), 0d),
            Rotation = Attr(node, StringTable.Text1559(), 0d),
            Text = Attr(node, StringTable.Text1138(), StringTable.Text62()),
            StrokeWidth = kind is ReportObjectKind.Rectangle or ReportObjectKind.Ellipse ? 0.3 : 0
        };

        // Order matters here. Inline attributes are applied first and named definitions second, so
        // a referenced font or line style overrides inline values such as font size or stroke
        // colour.
        ApplyCommonDefaults(node, item);
        ApplyPrintReferences(node, item, fonts, lineStyles, hatches);
        // FillEnabled is rebuilt from attribute presence alone, replacing what
        // ApplyPrintReferences set. Either fill colour attribute or a hatch reference turns it on,
        // even when the hatch key matches no definition.
        item.FillEnabled = node.Attribute(StringTable.Text1546()) != null ||
            node.Attribute(StringTable.Text1554()) != null || node.Attribute(StringTable.Text200()) != null;
        // Fill colour attributes switch the style to StringTable.Text108(), except when the style
        // already equals StringTable.Text44(), as a matched hatch sets it. A hatch reference
        // therefore wins over a solid fill.
        if (item.FillStyle != StringTable.Text44() &&
            (node.Attribute(StringTable.Text1546()) != null || node.Attribute(StringTable.Text1554()) != null))
        {
            item.FillStyle = StringTable.Text108();
        }

        // StringTable.Text1546() takes precedence over StringTable.Text1554(); with neither
        // present, the colour from ApplyCommonDefaults stays.
        item.FillColor = Attr(node, StringTable.Text1546(), Attr(node, StringTable.Text1554(), item.FillColor));
        item.LineThickness = Attr(node, StringTable.Text1561(), item.LineThickness);
        item.CornerRadius = Attr(node, StringTable.Text652(), item.CornerRadius);
        // Each corner is rounded unless its attribute equals StringTable.Text1559(). A missing
        // attribute falls back to StringTable.Text1820() and so gives a rounded corner, and an
        // unlisted value is noted and treated the same way.
        item.RoundTopLeft = EnumAttr(node, StringTable.Text1819(), CornerTypes, StringTable.Text1820(), item.Name) != StringTable.Text1559();
        item.RoundTopRight = EnumAttr(node, StringTable.Text1821(), CornerTypes, StringTable.Text1820(), item.Name) != StringTable.Text1559();
        item.RoundBottomRight = EnumAttr(node, StringTable.Text1822(), CornerTypes, StringTable.Text1820(), item.Name) != StringTable.Text1559();
        item.RoundBottomLeft = EnumAttr(node, StringTable.Text1823(), CornerTypes, StringTable.Text1820(), item.Name) != StringTable.Text1559();

        if (kind == ReportObjectKind.Image)
        {
            // An image can name its source both in an attribute and in its element text. When the
            // attribute is non-blank and equals the trimmed text, it is taken as a path without
            // inspecting the bytes. Otherwise the text is classified like the background image,
            // and the attribute becomes the path only when the text is blank.
            var image = Attr(node, StringTable.Text1138(), StringTable.Text62());
            var imageValue = node.Value.Trim();
            if (!string.IsNullOrWhiteSpace(image) && imageValue == image.Trim())
            {
                item.ImagePath = image;
            }
            else if (IsImageData(imageValue))
            {
                item.ImageDataBase64 =
                    new string([.. imageValue.Where(character => !char.IsWhiteSpace(character))]);
            }
            else if (LooksLikeImagePath(imageValue))
            {
                item.ImagePath = imageValue;
            }
            else if (!string.IsNullOrWhiteSpace(imageValue))
            {
                item.ImageDataBase64 =
                    new string([.. imageValue.Where(character => !char.IsWhiteSpace(character))]);
            }
            else if (!string.IsNullOrWhiteSpace(image))
            {
                item.ImagePath = image;
            }

            item.ImageSizeMode = EnumAttr(node, StringTable.Text1807(), ImageSizeTypes, StringTable.Text80(), item.Name);
            // A validated position attribute wins; without it, StringTable.Text1824() is read raw
            // and unchecked.
            item.ImagePosition = node.Attribute(StringTable.Text1560()) != null
                ? EnumAttr(node, StringTable.Text1560(), ImagePositions, StringTable.Text82(), item.Name)
                : Attr(node, StringTable.Text1824(), item.ImagePosition);
            // ApplyCommonDefaults copied the position attribute into HorizontalAlignment for
            // non-text kinds, so images reset it to a fixed value here.
            item.HorizontalAlignment = StringTable.Text72();
            item.ImageReverse = EnumAttr(node, StringTable.Text1825(), ImageReverses, item.ImageReverse, item.Name);
        }

        if (kind == ReportObjectKind.Text)
        {
            // Counts such as ElasticOverCharacters are read as doubles and cast, so a fractional
            // value is truncated toward zero; for example, "2.9" gives 2.
            item.Elastic = Attr(node, StringTable.Text1165(), item.Elastic);
            item.FixedFontHeight = Attr(node, StringTable.Text1826(), item.FixedFontHeight);
            item.ElasticOverCharacters = (int)Attr(node, StringTable.Text1827(), (double)item.ElasticOverCharacters);
            item.ElasticOverBytes = (int)Attr(node, StringTable.Text1177(), (double)item.ElasticOverBytes);
            // StringTable.Text1558() takes precedence over StringTable.Text1828() for vertical
            // text.
            item.TextVertical = Attr(node, StringTable.Text1558(),
                Attr(node, StringTable.Text1828(), item.TextVertical));
            item.Justify = Attr(node, StringTable.Text1167(), item.Justify);
            item.JustifyHalfWidth = Attr(node, StringTable.Text1169(), item.JustifyHalfWidth);
            item.JustifyHalfWidthKana = Attr(node, StringTable.Text1171(), item.JustifyHalfWidthKana);
            item.JustifyExcludedCharacters = Attr(node, StringTable.Text1173(), item.JustifyExcludedCharacters);
            item.AutoJustifyEnds = Attr(node, StringTable.Text1175(), item.AutoJustifyEnds);
            item.EndSpaceCount = (int)Attr(node, StringTable.Text1829(), (double)item.EndSpaceCount);
            item.TextOutlineWidth = Attr(node, StringTable.Text1830(), item.TextOutlineWidth);
            item.TextOutlineColor = Attr(node, StringTable.Text1831(), item.TextOutlineColor);
            // Colours may come from inline attributes or a font definition, in several notations.
            // They are all rewritten through NormalizeColor once every attribute has been read.
            item.TextColor = NormalizeColor(item.TextColor);
            item.StrokeColor = NormalizeColor(item.StrokeColor);
            item.FillColor = NormalizeColor(item.FillColor);
            item.TextOutlineColor = NormalizeColor(item.TextOutlineColor);
            item.PdfAutoWrap = Attr(node, StringTable.Text1832(), item.PdfAutoWrap);
            item.PdfClipOverflow = Attr(node, StringTable.Text1833(), item.PdfClipOverflow);
            item.PdfFontFamily = PdfFont(node, item.PdfFontFamily);
        }

        if (kind == ReportObjectKind.ArtText)
        {
            item.ArtTextReverse = Attr(node, StringTable.Text1834(), item.ArtTextReverse);
            item.ArtTextVertical = Attr(node, StringTable.Text1828(), item.ArtTextVertical);
            item.FontFamily = Attr(node, StringTable.Text1763(), item.FontFamily);
            item.ArtTextBold = Attr(node, StringTable.Text1237(), item.ArtTextBold);
            // Art text reads its colour attribute after the font lookup, so this attribute
            // replaces a referenced font's colour.
            item.TextColor = Attr(node, StringTable.Text1156(), item.TextColor);
            item.ArtTextCharacterAngle = (int)Attr(node, StringTable.Text1835(), (double)item.ArtTextCharacterAngle);
            item.PdfFontFamily = PdfFont(node, item.PdfFontFamily);
            item.ArtTextOverlapRate = (int)Attr(node, StringTable.Text1836(), (double)item.ArtTextOverlapRate);
            item.ArtTextOverlapFront = Attr(node, StringTable.Text1837(), item.ArtTextOverlapFront);
            item.ArtTextDigitSeparatorOverlap = Attr(node, StringTable.Text1838(), item.ArtTextDigitSeparatorOverlap);
            // Unlike the neighbouring fields, the separator characters, both shadow colours and
            // the outline colour fall back to fixed table values rather than the object's current
            // value, so a missing attribute resets them.
            item.ArtTextDigitSeparatorCharacters = Attr(node, StringTable.Text1839(), StringTable.Text62());
            item.ArtTextDigitSeparatorBeforeRate = (int)Attr(node, StringTable.Text1840(), (double)item.ArtTextDigitSeparatorBeforeRate);
            item.ArtTextDigitSeparatorAfterRate = (int)Attr(node, StringTable.Text1841(), (double)item.ArtTextDigitSeparatorAfterRate);
            item.ArtTextFlipVertical = Attr(node, StringTable.Text1842(), item.ArtTextFlipVertical);
            item.ArtTextFlipHorizontal = Attr(node, StringTable.Text1843(), item.ArtTextFlipHorizontal);
            item.ArtTextShearX = Attr(node, StringTable.Text1844(), item.ArtTextShearX);
            item.ArtTextShearY = Attr(node, StringTable.Text1845(), item.ArtTextShearY);
            item.ArtTextExpandForShear = Attr(node, StringTable.Text1846(), item.ArtTextExpandForShear);
            item.ArtTextShadowX = Attr(node, StringTable.Text1847(), item.ArtTextShadowX);
            item.ArtTextShadowY = Attr(node, StringTable.Text1848(), item.ArtTextShadowY);
            item.ArtTextShadowTextColor = Attr(node, StringTable.Text1849(), StringTable.Text1656());
            item.ArtTextShadowOutlineColor = Attr(node, StringTable.Text1850(), StringTable.Text1154());
            item.ArtTextShadowOutlineWidth = Attr(node, StringTable.Text1851(), item.ArtTextShadowOutlineWidth);
            item.ArtTextExpandForShadow = Attr(node, StringTable.Text1852(), item.ArtTextExpandForShadow);
            item.TextOutlineWidth = Attr(node, StringTable.Text1830(), item.TextOutlineWidth);
            item.TextOutlineColor = Attr(node, StringTable.Text1831(), StringTable.Text1151());
            item.TextColor = NormalizeColor(item.TextColor);
            item.TextOutlineColor = NormalizeColor(item.TextOutlineColor);
            item.ArtTextShadowTextColor = NormalizeColor(item.ArtTextShadowTextColor);
            item.ArtTextShadowOutlineColor = NormalizeColor(item.ArtTextShadowOutlineColor);
            item.FillColor = NormalizeColor(item.FillColor);
        }

        if (kind == ReportObjectKind.Barcode)
        {
            // The caption font key comes from StringTable.Text198(), or from
            // StringTable.Text1853() when that is absent. Without a matching definition, the
            // caption uses StringTable.Text611() at 10 pt.
            var barcodeFontKey = Attr(node, StringTable.Text198(), Attr(node, StringTable.Text1853(), StringTable.Text62()));
            var hasBarcodeFont = fonts.TryGetValue(barcodeFontKey, out var barcodeFont);
            item.BarcodeTextFontFamily = hasBarcodeFont ? barcodeFont!.Name : StringTable.Text611();
            item.BarcodeTextFontSizePt = hasBarcodeFont ? barcodeFont!.Size : 10d;
            // When the main font key itself matches nothing, for example when only the second key
            // is given, the object font copies the caption font so both agree.
            if (!fonts.ContainsKey(Attr(node, StringTable.Text198(), StringTable.Text62())))
            {
                item.FontFamily = item.BarcodeTextFontFamily;
                item.FontSizePt = item.BarcodeTextFontSizePt;
            }

            // The barcode data attribute replaces the text read earlier from the generic text
            // attribute, but only when present.
            item.Text = Attr(node, StringTable.Text1854(), item.Text);
            item.BarcodeKind = NormalizeBarcodeKind(Attr(node, StringTable.Text59(), StringTable.Text62()), item.Name);
            item.BarcodeTextVisible = Attr(node, StringTable.Text1855(), Attr(node, StringTable.Text1302(), item.BarcodeTextVisible));
            // For the four fixed-digit kinds, justification defaults to false; other kinds keep
            // their current value. An explicit attribute still overrides, and the first name wins
            // over the second.
            var isDigit = item.BarcodeKind is BarcodeKind.JAN13 or BarcodeKind.JAN8 or BarcodeKind.UPC_A or BarcodeKind.UPC_E;
            item.BarcodeTextJustify = Attr(node, StringTable.Text1856(), Attr(node, StringTable.Text40(), !isDigit && item.BarcodeTextJustify));
            item.BarcodeStartStopCode = Attr(node, StringTable.Text1857(), Attr(node, StringTable.Text1858(), item.BarcodeStartStopCode));
            // The stored mode is one of two strings, while the attribute is boolean. The default
            // is whether the current mode already equals StringTable.Text123(); true maps to that
            // value and false to StringTable.Text79().
            item.BarcodeWriteMode = Attr(node, StringTable.Text1859(), item.BarcodeWriteMode == StringTable.Text123())
                ? StringTable.Text123()
                : StringTable.Text79();
            item.BarcodeBlackBarAdjustment = (int)Attr(node, StringTable.Text1860(), (double)item.BarcodeBlackBarAdjustment);
            item.BarcodeWhiteBarAdjustment = (int)Attr(node, StringTable.Text1861(), (double)item.BarcodeWhiteBarAdjustment);
            item.BarcodeStringEncoding = Attr(node, StringTable.Text1862(), item.BarcodeStringEncoding);
            item.BarcodeCodeSet = NormalizeBarcodeCodeSet(Attr(node, StringTable.Text1863(), item.BarcodeCodeSet));
            item.QrVersion = (int)Attr(node, StringTable.Text1320(), (double)item.QrVersion);
            item.PostalCustomerPoint = Attr(node, StringTable.Text1575(), item.PostalCustomerPoint);
            // A validated error level attribute wins; otherwise StringTable.Text1865() is read
            // raw.
            item.QrErrorLevel = node.Attribute(StringTable.Text1864()) != null
                ? EnumAttr(node, StringTable.Text1864(), QrErrorLevels, StringTable.Text119(), item.Name)
                : Attr(node, StringTable.Text1865(), item.QrErrorLevel);
            item.DataMatrixCodeSize = NormalizeDataMatrixCodeSize(
                Attr(node, StringTable.Text1866(), Attr(node, StringTable.Text1323(), item.DataMatrixCodeSize)));
            item.Pdf417SizeKind = NormalizePdf417SizeKind(Attr(node, StringTable.Text1867(), item.Pdf417SizeKind));
            // For a PDF417 barcode, rows, columns, error level and aspect ratio default to 0, and
            // automatic error level defaults to false, instead of the object's current values.
            // Each can still be set by either of two attribute names, the first taking precedence.
            // Other kinds keep their current values as defaults.
            var pdf417Automatic = item.BarcodeKind == BarcodeKind.Pdf417;
            item.Pdf417Rows = (int)Attr(node, StringTable.Text1868(), Attr(node, StringTable.Text1869(), (double)(pdf417Automatic ? 0 : item.Pdf417Rows)));
            item.Pdf417Columns = (int)Attr(node, StringTable.Text1870(), Attr(node, StringTable.Text1871(), (double)(pdf417Automatic ? 0 : item.Pdf417Columns)));
            item.Pdf417ErrorLevel = (int)Attr(node, StringTable.Text1872(), Attr(node, StringTable.Text1873(), (double)(pdf417Automatic ? 0 : item.Pdf417ErrorLevel)));
            item.Pdf417AutoErrorLevel = Attr(node, StringTable.Text1874(), Attr(node, StringTable.Text1875(), !pdf417Automatic && item.Pdf417AutoErrorLevel));
            item.Pdf417AspectRatio = Attr(node, StringTable.Text1876(), Attr(node, StringTable.Text1877(), pdf417Automatic ? 0d : item.Pdf417AspectRatio));
        }

        return item;
    }

    private static XElement ApplyForcedAttributes(XElement node)
    {
        // Attributes whose local name starts with the prefix, by ordinal comparison, are collected
        // first. When there are none, the original node is returned and no copy is made.
        var prefix = StringTable.Text1878();
        var forced = node.Attributes()
            .Where(attribute => attribute.Name.LocalName.StartsWith(prefix, StringComparison.Ordinal)).ToList();
        if (forced.Count == 0)
        {
            return node;
        }

        // Working on a copy leaves the caller's XDocument unchanged. For each forced attribute the
        // prefix is cut off and the value is written under the remaining name, but only when that
        // name is non-empty and not already present, so a plain attribute of the same name keeps
        // its value. The prefixed attributes also stay on the copy.
        var adjusted = new XElement(node);
        foreach (var attribute in forced)
        {
            var name = attribute.Name.LocalName[prefix.Length..];
            if (name.Length > 0 && adjusted.Attribute(name) is null)
            {
                adjusted.SetAttributeValue(name, attribute.Value);
            }
        }

        return adjusted;
    }

    private static string NormalizePdf417SizeKind(string value)
    {
        // The input is trimmed and upper-cased with invariant rules before comparison, so " 2 "
        // matches code 2. A value that matches no case is returned exactly as given, untrimmed.
        var normalized = value.Trim().ToUpperInvariant();
        if (normalized == "0" || normalized == StringTable.Text125())
        {
            return StringTable.Text129();
        }

        if (normalized == "1" || normalized == StringTable.Text1880())
        {
            return StringTable.Text131();
        }

        if (normalized == "2" || normalized == StringTable.Text1879())
        {
            return StringTable.Text130();
        }

        if (normalized == "3" || normalized == StringTable.Text1881() || normalized == StringTable.Text1882())
        {
            return StringTable.Text132();
        }

        return value;
    }

    private static string NormalizeDataMatrixCodeSize(string value)
    {
        // Non-integer input is returned unchanged.
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
        {
            return value;
        }

        // Three negative codes select special values, and 0 to 29 index the thirty-entry table
        // below; for example, 2 gives its third entry, StringTable.Text1887(). Any other number is
        // returned unchanged.
        if (index == -3)
        {
            return StringTable.Text1883();
        }

        if (index == -2)
        {
            return StringTable.Text129();
        }

        if (index == -1)
        {
            return StringTable.Text1884();
        }

        string[] sizes =
        [
            StringTable.Text1885(), StringTable.Text1886(), StringTable.Text1887(), StringTable.Text1888(),
            StringTable.Text1889(), StringTable.Text1890(), StringTable.Text1891(), StringTable.Text1892(),
            StringTable.Text1893(), StringTable.Text1894(), StringTable.Text1895(), StringTable.Text1896(),
            StringTable.Text1897(), StringTable.Text1898(), StringTable.Text1899(), StringTable.Text1900(),
            StringTable.Text1901(), StringTable.Text1902(), StringTable.Text1903(), StringTable.Text1904(),
            StringTable.Text1905(), StringTable.Text1906(), StringTable.Text1907(), StringTable.Text1908(),
            StringTable.Text1909(), StringTable.Text1910(), StringTable.Text1911(), StringTable.Text1912(),
            StringTable.Text1913(), StringTable.Text1914()
        ];
        if (index < 0 || index >= sizes.Length)
        {
            return value;
        }

        return sizes[index];
    }

    private static string NormalizeBarcodeCodeSet(string value)
    {
        // Accepts a digit, a single letter or a table name, compared after trimming and invariant
        // upper-casing, so " b " selects StringTable.Text127(). Unknown values come back as given.
        var normalized = value.Trim().ToUpperInvariant();
        if (normalized == "0" || normalized == StringTable.Text125())
        {
            return StringTable.Text125();
        }

        if (normalized == "1" || normalized == "A" || normalized == StringTable.Text1915())
        {
            return StringTable.Text126();
        }

        if (normalized == "2" || normalized == "B" || normalized == StringTable.Text1916())
        {
            return StringTable.Text127();
        }

        if (normalized == "3" || normalized == "C" || normalized == StringTable.Text1917())
        {
            return StringTable.Text88();
        }

        return value;
    }

    private static ReportObject ReadLine(XElement node, IReadOnlyDictionary<string, LineSpec> lineStyles)
    {
        // The end point defaults to the start point, so a line missing both end attributes has
        // zero width and height. Width and height are signed differences and can be negative; for
        // example, start (10, 20) and end (5, 20) give Width -5 and Height 0.
        var startX = Attr(node, StringTable.Text1918(), 0d);
        var startY = Attr(node, StringTable.Text1919(), 0d);
        var endX = Attr(node, StringTable.Text1920(), startX);
        var endY = Attr(node, StringTable.Text1921(), startY);
        var item = new ReportObject
        {
            Name = Attr(node, StringTable.Text61(), StringTable.Text1143()),
            Kind = ReportObjectKind.Line,
            X = startX,
            Y = startY,
            Width = endX - startX,
            Height = endY - startY
        };
        ApplyCommonDefaults(node, item);
        // Lines pass empty font and hatch tables, so only a line-style reference applies. Being
        // neither text nor art text, lines also skip the 10 pt default.
        ApplyPrintReferences(node, item, new Dictionary<string, FontSpec>(), lineStyles, new Dictionary<string, int>());
        item.LineThickness = Attr(node, StringTable.Text1561(), item.LineThickness);
        return item;
    }

    private static Dictionary<string, FontSpec> ReadPrintFonts(XElement? printAttrs)
    {
        // Only font elements that carry the key attribute are kept, keyed by that attribute. A
        // repeated key makes ToDictionary throw ArgumentException, so the whole read fails.
        // Missing fields default to StringTable.Text600(), 9 pt, colour StringTable.Text1651() and
        // false flags, and only integer colours are rewritten.
        return printAttrs?.Elements(StringTable.Text198())
                   .Where(element => element.Attribute(StringTable.Text1467()) != null)
                   .ToDictionary(
                       element => Attr(element, StringTable.Text1467(), StringTable.Text62()),
                       element => new FontSpec(
                           Attr(element, StringTable.Text61(), StringTable.Text600()),
                           Attr(element, StringTable.Text1799(), 9d),
                           NormalizeIntegerColor(Attr(element, StringTable.Text1156(), StringTable.Text1651())),
                           Attr(element, StringTable.Text1996(), false),
                           Attr(element, StringTable.Text1997(), false),
                           Attr(element, StringTable.Text1998(), false),
                           Attr(element, StringTable.Text1999(), false),
                           Attr(element, StringTable.Text2000(), StringTable.Text1575()),
                           Attr(element, StringTable.Text1926(), StringTable.Text62())))
               ?? new Dictionary<string, FontSpec>();
    }

    private static Dictionary<string, LineSpec> ReadPrintLineStyles(XElement? printAttrs)
    {
        // Line styles follow the same keying and duplicate rule as fonts, and width defaults to
        // 0.3. Style and type are checked against LineStyles and LineTypes; no object name is
        // passed, so a rejected value's note names the element and its key. The dash pattern
        // prefers StringTable.Text1160() over StringTable.Text2002().
        return printAttrs?.Elements(StringTable.Text199())
                   .Where(element => element.Attribute(StringTable.Text1467()) != null)
                   .ToDictionary(
                       element => Attr(element, StringTable.Text1467(), StringTable.Text62()),
                       element => new LineSpec(
                           NormalizeIntegerColor(Attr(element, StringTable.Text1156(), StringTable.Text1651())),
                           Attr(element, StringTable.Text21(), 0.3),
                           EnumAttr(element, StringTable.Text2001(), LineStyles, StringTable.Text108(), null),
                           Attr(element, StringTable.Text1160(), Attr(element, StringTable.Text2002(), StringTable.Text62())),
                           EnumAttr(element, StringTable.Text196(), LineTypes, StringTable.Text116(), null)))
               ?? new Dictionary<string, LineSpec>();
    }

    private static Dictionary<string, int> ReadPrintHatches(XElement? printAttrs)
    {
        // Hatches map each key to a density that is read as a double, truncated, and defaults to
        // 0; duplicate keys throw as with fonts.
        return printAttrs?.Elements(StringTable.Text200())
                   .Where(element => element.Attribute(StringTable.Text1467()) != null)
                   .ToDictionary(
                       element => Attr(element, StringTable.Text1467(), StringTable.Text62()),
                       element => (int)Attr(element, StringTable.Text2199(), 0d))
               ?? new Dictionary<string, int>();
    }

    private static string EnumAttr(XElement node, string name, string[] allowed, string fallback, string? objectName)
    {
        // An absent attribute returns the fallback silently; only a present value outside the
        // allowed list produces a note.
        var value = (string?)node.Attribute(name);
        if (value is null)
        {
            return fallback;
        }

        // Array.IndexOf matches exactly and case-sensitively.
        if (Array.IndexOf(allowed, value) >= 0)
        {
            return value;
        }

        // The note locates the problem by object name when one is given, otherwise by element name
        // and key attribute. It reports the attribute name, the rejected value and the fallback
        // used.
        var location = objectName is null
            ? node.Name.LocalName + StringTable.Text1082() +
              Attr(node, StringTable.Text1467(), StringTable.Text62()) + StringTable.Text155()
            : StringTable.Text66() + objectName + StringTable.Text155();
        Note($"{StringTable.Text1922()}{location}{StringTable.Text1923()}{name}{StringTable.Text68()}{value}" +
             $"{StringTable.Text69()}{fallback}{StringTable.Text70()}");
        return fallback;
    }

    private static void ApplyPrintReferences(XElement node, ReportObject item, IReadOnlyDictionary<string, FontSpec> fonts,
        IReadOnlyDictionary<string, LineSpec> lines, IReadOnlyDictionary<string, int> hatches)
    {
        // Text and art text without an inline size attribute start at 10 pt; a matched font below
        // still replaces that size.
        if ((item.Kind == ReportObjectKind.Text || item.Kind == ReportObjectKind.ArtText) &&
            node.Attribute(StringTable.Text1563()) == null)
        {
            item.FontSizePt = 10;
        }

        // Each reference is looked up by key. An absent attribute looks up StringTable.Text62(),
        // and an unknown key changes nothing. A matched font replaces all font fields together,
        // including colour and PDF font.
        if (fonts.TryGetValue(Attr(node, StringTable.Text198(), StringTable.Text62()), out var font))
        {
            item.FontFamily = font.Name;
            item.FontSizePt = font.Size;
            item.TextColor = font.Color;
            item.FontItalic = font.Italic;
            item.FontBold = font.Bold;
            item.FontUnderline = font.Underline;
            item.FontStrikeout = font.Strikeout;
            item.FontUnit = font.Unit;
            item.PdfFontFamily = font.PdfFontName;
        }

        if (lines.TryGetValue(Attr(node, StringTable.Text199(), StringTable.Text62()), out var line))
        {
            item.StrokeColor = line.Color;
            item.StrokeWidth = line.Width;
            item.StrokeStyle = line.Style;
            item.StrokeDashPattern = line.Pattern;
            item.LineType = line.Type;
        }

        // A matched hatch turns fill on with style StringTable.Text44(). ReadBaseObject later
        // recomputes FillEnabled but keeps this style over a solid fill.
        if (hatches.TryGetValue(Attr(node, StringTable.Text200(), StringTable.Text62()), out var hatch))
        {
            item.FillEnabled = true;
            item.FillStyle = StringTable.Text44();
            item.HatchDensity = hatch;
        }
    }

    private static void ApplyCommonDefaults(XElement node, ReportObject item)
    {
        // Inline attributes override the object's values one by one; an unparsable number keeps
        // the current value.
        item.FontFamily = Attr(node, StringTable.Text1763(), item.FontFamily);
        item.FontSizePt = Attr(node, StringTable.Text1563(), item.FontSizePt);
        item.TextColor = Attr(node, StringTable.Text1547(), item.TextColor);
        item.StrokeColor = Attr(node, StringTable.Text1548(), item.StrokeColor);
        item.StrokeWidth = Attr(node, StringTable.Text1549(), item.StrokeWidth);
        item.FillColor = Attr(node, StringTable.Text1129(), item.FillColor);
        // Only text objects validate alignment against the fixed lists; other kinds copy the raw
        // attributes.
        if (item.Kind == ReportObjectKind.Text)
        {
            item.HorizontalAlignment = EnumAttr(node, StringTable.Text1560(), TextAlignments, StringTable.Text72(), item.Name);
            item.VerticalAlignment = EnumAttr(node, StringTable.Text1460(), TextVerticalAlignments, StringTable.Text75(), item.Name);
        }
        else
        {
            item.HorizontalAlignment = Attr(node, StringTable.Text1560(), item.HorizontalAlignment);
            item.VerticalAlignment = Attr(node, StringTable.Text1460(), item.VerticalAlignment);
        }

        item.RepeatIntervalX = Attr(node, StringTable.Text1550(), item.RepeatIntervalX);
        item.RepeatIntervalY = Attr(node, StringTable.Text1551(), item.RepeatIntervalY);
        item.RepeatBothDirections = Attr(node, StringTable.Text1567(), item.RepeatBothDirections);
        // Repeat counts are read as doubles and truncated to int.
        item.RepeatCount = (int)Attr(node, StringTable.Text1562(), (double)item.RepeatCount);
        item.RepeatCountX = (int)Attr(node, StringTable.Text1566(), (double)item.RepeatCountX);
        // An object is visible only if the visibility attribute, defaulting to the current value,
        // is true and StringTable.Text1924() is not true. For example, setting both attributes to
        // true hides the object.
        item.Visible = Attr(node, StringTable.Text1136(), item.Visible) &&
            !Attr(node, StringTable.Text1924(), false);
    }

    private static string NormalizeIntegerColor(string value)
    {
        // Only strings that parse as an integer are normalised; comma-separated or hexadecimal
        // values pass through as written.
        if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
        {
            return value;
        }

        return NormalizeColor(value);
    }

    private static string NormalizeColor(string value)
    {
        uint argb;
        // A decimal integer is reinterpreted as unsigned, so -16777216 becomes 0xFF000000. Three
        // comma-separated bytes, parsed with current-culture rules, get alpha 0xFF; for example,
        // "255,0,0" gives 0xFFFF0000. Otherwise exactly eight hex digits are read, and other
        // lengths or unparsable text return unchanged. Decimal parsing comes first, so an
        // eight-character string of decimal digits is read as a decimal number.
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var signed))
        {
            argb = (uint)signed;
        }
        else
        {
            var parts = value.Split(',');
            if (parts.Length == 3 && byte.TryParse(parts[0], out var red) && byte.TryParse(parts[1], out var green) &&
                byte.TryParse(parts[2], out var blue))
            {
                argb = 0xFF000000u | (uint)red << 16 | (uint)green << 8 | blue;
            }
            else if (value.Length != 8 ||
                     !uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                return value;
            }
        }

        // A colour that isn't fully opaque is written with all four bytes, using format
        // StringTable.Text380(). For example, 16711680 is 0x00FF0000 with alpha 0, so it takes
        // this four-byte form.
        if (argb >> 24 != 0xFFu)
        {
            return StringTable.Text379() + argb.ToString(StringTable.Text380(), CultureInfo.InvariantCulture);
        }

        // An opaque colour drops the alpha byte and writes only the low 24 bits; for example,
        // "255,0,0" writes 0xFF0000 with StringTable.Text1925().
        return StringTable.Text379() + (argb & 0xFFFFFFu).ToString(StringTable.Text1925(), CultureInfo.InvariantCulture);
    }

    private static string PdfFont(XElement node, string fallback)
    {
        // An absent or empty attribute keeps the fallback.
        var value = (string?)node.Attribute(StringTable.Text1926());
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    private static string Attr(XElement node, string name, string fallback)
    {
        // A present attribute is returned even when empty; only a missing one uses the fallback.
        return (string?)node.Attribute(name) ?? fallback;
    }

    private static double Attr(XElement node, string name, double fallback)
    {
        var raw = (string?)node.Attribute(name);
        // Invariant rules are tried first, then the current culture. For example, "1,5" fails the
        // invariant parse, because NumberStyles.Float doesn't allow thousands separators. The
        // current culture then reads it as 1.5 where comma is the decimal separator, or as 15
        // where comma separates thousands. A missing attribute fails both parses and returns the
        // fallback.
        return double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ||
               double.TryParse(raw, out value)
            ? value
            : fallback;
    }

    private static bool Attr(XElement node, string name, bool fallback)
    {
        // bool.TryParse accepts only true or false, ignoring case; anything else, such as 1, keeps
        // the fallback.
        return bool.TryParse((string?)node.Attribute(name), out var value) ? value : fallback;
    }

    private static PaperKind PaperKindFrom(string value, bool landscape)
    {
        // Each alias pair maps to one size. Orientation applies to every named size, while the
        // custom kinds ignore it, and unrecognised names give A4Portrait whatever the orientation.
        if (value == StringTable.Text1927() || value == StringTable.Text1928())
        {
            return landscape ? PaperKind.LetterLandscape : PaperKind.LetterPortrait;
        }

        if (value == StringTable.Text1930())
        {
            return landscape ? PaperKind.A5Landscape : PaperKind.A5Portrait;
        }

        if (value == StringTable.Text1931())
        {
            return landscape ? PaperKind.B5Landscape : PaperKind.B5Portrait;
        }

        if (value == StringTable.Text1800())
        {
            return landscape ? PaperKind.A4Landscape : PaperKind.A4Portrait;
        }

        if (value == StringTable.Text1932())
        {
            return landscape ? PaperKind.B4Landscape : PaperKind.B4Portrait;
        }

        if (value == StringTable.Text1933())
        {
            return landscape ? PaperKind.A3Landscape : PaperKind.A3Portrait;
        }

        if (value == StringTable.Text1929() || value == StringTable.Text1934())
        {
            return PaperKind.Custom;
        }

        return PaperKind.A4Portrait;
    }

    private static BarcodeKind NormalizeBarcodeKind(string? value, string objectName)
    {
        // A missing or empty type becomes Code128 without a note; an unknown name also becomes
        // Code128, but is noted.
        if (string.IsNullOrEmpty(value))
        {
            return BarcodeKind.Code128;
        }

        if (OriginalBarcodeKinds.TryGetValue(value, out var kind))
        {
            return kind;
        }

        if (OldEditionBarcodeKinds.TryGetValue(value, out kind))
        {
            Note($"{StringTable.Text1935()}{objectName}{StringTable.Text1936()}{value}{StringTable.Text1937()}" +
                 $"{kind}{StringTable.Text1938()}");
            return kind;
        }

        Note($"{StringTable.Text1935()}{objectName}{StringTable.Text1936()}{value}{StringTable.Text1939()}");
        return BarcodeKind.Code128;
    }

    private static string PositionTypeFrom(string value)
    {
        // Several aliases fold into one canonical value each, and anything unmatched gives
        // StringTable.Text82().
        if (value == StringTable.Text82() || value == StringTable.Text86())
        {
            return StringTable.Text82();
        }

        if (value == StringTable.Text83() || value == StringTable.Text87())
        {
            return StringTable.Text83();
        }

        if (value == StringTable.Text84() || value == StringTable.Text89() || value == StringTable.Text1940())
        {
            return StringTable.Text84();
        }

        if (value == StringTable.Text85() || value == StringTable.Text90() || value == StringTable.Text1941())
        {
            return StringTable.Text85();
        }

        if (value == StringTable.Text64())
        {
            return StringTable.Text64();
        }

        return StringTable.Text82();
    }

    /// <summary>
    /// A resolved font definition, shared by key among the designer default, text objects and
    /// barcode captions.
    /// </summary>
    private sealed record FontSpec(string Name, double Size, string Color, bool Italic, bool Bold,
        bool Underline, bool Strikeout, string Unit, string PdfFontName);

    /// <summary>
    /// A resolved line-style definition; its Color was normalised only if it was written as an
    /// integer.
    /// </summary>
    private sealed record LineSpec(string Color, double Width, string Style, string Pattern, string Type);
}
