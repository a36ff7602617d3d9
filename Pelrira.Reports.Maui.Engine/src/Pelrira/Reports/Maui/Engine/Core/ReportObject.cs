/*
 * Describes one placed report element through one flat set of properties covering geometry, text,
 * lines, fill, images, barcodes, repetition and styled text, so most properties matter only for
 * some kinds. Contains hit-tests a point: lines go through line geometry, and everything else uses
 * an inclusive bounding box. TryGetArc turns a line with a nonzero LineThickness into a circular
 * arc through both endpoints. Clone returns a copy with its own extension dictionary and source
 * shape, and can optionally make a duplicate with a new id, a name suffix and an offset.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Core;

public sealed class ReportObject
{
    /// <summary>
    /// Each new object gets a fresh GUID in hyphenated D format; Clone keeps it unless asked for a
    /// new identity.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("D");
    public ReportObjectKind Kind { get; set; }
    public string Name { get; set; } = "オブジェクト";
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; } = 30;
    public double Height { get; set; } = 12;
    public double Rotation { get; set; }
    public bool Visible { get; set; } = true;
    public bool Locked { get; set; }

    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Source and resolved image paths are not serialized; of the image fields, only ImagePath and
    /// ImageDataBase64 are written to JSON.
    /// </summary>
    [JsonIgnore]
    internal string SourceImagePath { get; set; }
    [JsonIgnore]
    internal string ResolvedImagePath { get; set; }
    public string ImagePath { get; set; } = string.Empty;
    public string ImageDataBase64 { get; set; } = string.Empty;

    public string FontFamily { get; set; } = ReportTextDefaults.FontFamily;
    public double FontSizePt { get; set; } = 9;
    public string FontUnit { get; set; } = ReportTextDefaults.FontUnitName;
    public bool FontBold { get; set; }
    public bool FontItalic { get; set; }
    public bool FontUnderline { get; set; }
    public bool FontStrikeout { get; set; }
    public string StrokeColor { get; set; } = ReportTextDefaults.Black;
    public string FillColor { get; set; } = ReportLineTypes.NoColor;
    public double StrokeWidth { get; set; } = 0.3;
    public string StrokeStyle { get; set; } = ReportLineTypes.Solid;
    public string StrokeDashPattern { get; set; } = string.Empty;
    [JsonIgnore]
    internal JsonObjectShape? SourceShape { get; set; }
    public string TextColor { get; set; } = ReportTextDefaults.Black;

    private string lineType = ReportLineTypes.Solid;
    public string LineType
    {
        get => lineType;
        // Only Solid and NoLine are accepted; any other value throws InvalidDataException and
        // keeps the previous value, so loaders must map line types before assigning.
        set => lineType = value is ReportLineTypes.Solid or ReportLineTypes.NoLine
            ? value
            : throw new InvalidDataException($"未対応のAthena罫線種類番号です: {value}");
    }
    /// <summary>
    /// For a Line, a nonzero value bends it into an arc: TryGetArc shifts the chord midpoint
    /// sideways by this amount, and the sign picks the sweep direction.
    /// </summary>
    public double LineThickness { get; set; }
    public string HorizontalAlignment { get; set; } = ReportTextDefaults.HorizontalAlignment;
    public string VerticalAlignment { get; set; } = ReportTextDefaults.VerticalAlignment;
    public bool TextVertical { get; set; }
    public bool FillEnabled { get; set; }
    public int HatchDensity { get; set; }
    public string FillStyle { get; set; } = ReportTextDefaults.FillStyle;
    public bool Elastic { get; set; }
    public bool FixedFontHeight { get; set; }
    public int ElasticOverCharacters { get; set; }
    public int ElasticOverBytes { get; set; }
    public double TextOutlineWidth { get; set; }
    public string TextOutlineColor { get; set; } = ReportTextDefaults.Black;
    public bool Justify { get; set; }
    public bool JustifyHalfWidth { get; set; }
    public bool JustifyHalfWidthKana { get; set; }
    public bool AutoJustifyEnds { get; set; }
    public int EndSpaceCount { get; set; }
    public string JustifyExcludedCharacters { get; set; } = string.Empty;
    public string PdfFontFamily { get; set; } = string.Empty;
    public bool PdfAutoWrap { get; set; }
    public bool PdfClipOverflow { get; set; }
    public double CornerRadius { get; set; }
    public bool RoundTopLeft { get; set; } = true;
    public bool RoundTopRight { get; set; } = true;
    public bool RoundBottomRight { get; set; } = true;
    public bool RoundBottomLeft { get; set; } = true;

    public string ImageSizeMode { get; set; } = ReportImageLayout.FrameFit;
    public string ImagePosition { get; set; } = ReportImageLayout.Center;
    public string ImageReverse { get; set; } = ReportImageLayout.None;

    public BarcodeKind BarcodeKind { get; set; } = BarcodeKind.Code128;
    public bool BarcodeTextVisible { get; set; } = true;
    public string BarcodeTextFontFamily { get; set; } = ReportTextDefaults.FontFamily;
    public double BarcodeTextFontSizePt { get; set; } = 9;
    public bool BarcodeTextJustify { get; set; } = true;
    public string BarcodeWriteMode { get; set; } = ReportWriteModes.Normal;
    public string BarcodeStringEncoding { get; set; } = ReportStringEncodings.Utf8;
    public string BarcodeCodeSet { get; set; } = ReportCodeSets.CodeC;
    public double PostalCustomerPoint { get; set; } = 8.5;
    public int QrVersion { get; set; } = 10;
    public string QrErrorLevel { get; set; } = ReportErrorLevels.M;
    public string DataMatrixCodeSize { get; set; } = ReportCodeSizeKinds.Dot;
    public string Pdf417SizeKind { get; set; } = ReportCodeSizeKinds.Dot;
    public int Pdf417Rows { get; set; } = 5;
    public int Pdf417Columns { get; set; } = 5;
    public int Pdf417ErrorLevel { get; set; } = 2;
    public bool Pdf417AutoErrorLevel { get; set; } = true;
    public double Pdf417AspectRatio { get; set; } = 0.5;

    /// <summary>
    /// Read by ReportRepeatLayout. RepeatCount is the row count, with values below 1 counting as 1.
    /// RepeatCountX is the column count and applies only when RepeatBothDirections is set. Without
    /// that flag, each row steps by both intervals, giving a diagonal run.
    /// </summary>
    public int RepeatCount { get; set; }
    public int RepeatCountX { get; set; }
    public double RepeatIntervalX { get; set; }
    public double RepeatIntervalY { get; set; }
    public bool RepeatBothDirections { get; set; }

    public bool BarcodeStartStopCode { get; set; }
    public int BarcodeBlackBarAdjustment { get; set; }
    public int BarcodeWhiteBarAdjustment { get; set; }

    public string ArtTextDigitSeparatorCharacters { get; set; } = ",";
    public bool ArtTextReverse { get; set; }
    public bool ArtTextVertical { get; set; }
    public bool ArtTextBold { get; set; }
    public string ArtTextShadowTextColor { get; set; } = "Silver";
    public string ArtTextShadowOutlineColor { get; set; } = "Black";
    public int ArtTextCharacterAngle { get; set; }
    public int ArtTextOverlapRate { get; set; }
    public bool ArtTextOverlapFront { get; set; }
    public bool ArtTextDigitSeparatorOverlap { get; set; }
    public int ArtTextDigitSeparatorBeforeRate { get; set; }
    public int ArtTextDigitSeparatorAfterRate { get; set; }
    public bool ArtTextFlipVertical { get; set; }
    public bool ArtTextFlipHorizontal { get; set; }
    public double ArtTextShearX { get; set; }
    public double ArtTextShearY { get; set; }
    public bool ArtTextExpandForShear { get; set; }
    public double ArtTextShadowX { get; set; }
    public double ArtTextShadowY { get; set; }
    public double ArtTextShadowOutlineWidth { get; set; }
    public bool ArtTextExpandForShadow { get; set; }

    /// <summary>
    /// Written under its own name only when non-null; Clone gives the copy a new ordinal-keyed
    /// dictionary.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, JsonElement>? ExtensionData { get; set; }

    /// <summary>
    /// Width and Height may be negative, so the box is normalized first; e.g. X=10 with Width=-4
    /// gives left 6 and right 10. Points on the edges count as inside.
    /// </summary>
    public bool Contains(double x, double y)
    {
        if (Kind is ReportObjectKind.Line)
        {
            // Lines are delegated to LineGeometry with a tolerance of 2.0 and never reach the box
            // test below.
            return LineGeometry.Contains(this, x, y, 2.0);
        }
        var left = Math.Min(X, X + Width);
        var right = Math.Max(X, X + Width);
        var top = Math.Min(Y, Y + Height);
        var bottom = Math.Max(Y, Y + Height);
        return x >= left && x <= right && y >= top && y <= bottom;
    }

    /// <summary>
    /// Treats the line as a three-point arc: the two endpoints plus a point pushed perpendicular
    /// from the chord midpoint by LineThickness. It then solves for the circle through all three.
    /// Angles are in degrees from the center. Example: (0,0)-(10,0) with thickness 5 gives middle
    /// point (5,-5), center (5,0), radius 5, start 180 and sweep 180.
    /// </summary>
    public bool TryGetArc(out double centerX, out double centerY, out double radius,
        out double startAngle, out double sweepAngle)
    {
        // Outputs are zeroed so the early false returns leave them at 0; a false result from the
        // final radius check still carries the computed values.
        centerX = centerY = radius = startAngle = sweepAngle = 0;
        if (Kind != ReportObjectKind.Line || Math.Abs(LineThickness) < 0.000001) return false;
        var x1 = X;
        var y1 = Y;
        var x2 = X + Width;
        var y2 = Y + Height;
        var angle = Math.Atan2(y2 - y1, x2 - x1);
        // The offset direction (sin angle, -cos angle) is perpendicular to the chord, so the
        // middle point lies off the line by exactly LineThickness.
        var middleX = (x1 + x2) / 2 - LineThickness * Math.Sin(-angle);
        var middleY = (y1 + y2) / 2 - LineThickness * Math.Cos(angle);
        var denominator = 2 * (x1 * (middleY - y2) + middleX * (y2 - y1) + x2 * (y1 - middleY));
        // A near-zero determinant means the three points are collinear, and no circle passes
        // through them.
        if (Math.Abs(denominator) < 0.000001) return false;
        centerX = ((x1 * x1 + y1 * y1) * (middleY - y2) +
            (middleX * middleX + middleY * middleY) * (y2 - y1) + (x2 * x2 + y2 * y2) * (y1 - middleY)) / denominator;
        centerY = ((x1 * x1 + y1 * y1) * (x2 - middleX) + (middleX * middleX + middleY * middleY) * (x1 - x2) +
            (x2 * x2 + y2 * y2) * (middleX - x1)) / denominator;
        radius = Math.Sqrt(Math.Pow(x1 - centerX, 2) + Math.Pow(y1 - centerY, 2));
        startAngle = Math.Atan2(y1 - centerY, x1 - centerX) * 180 / Math.PI;
        var endAngle = Math.Atan2(y2 - centerY, x2 - centerX) * 180 / Math.PI;
        // Adding 360 before the modulo keeps the sweep in [0,360) when the end angle is smaller;
        // e.g. start 180 and end 0 give 180.
        sweepAngle = (endAngle - startAngle + 360) % 360;
        // Negative thickness takes the complementary sweep in the opposite direction; e.g. 90
        // becomes -270, and 180 becomes -180.
        if (LineThickness < 0) sweepAngle = -(360 - sweepAngle);
        // Rejects a zero, NaN or infinite radius.
        return radius > 0 && double.IsFinite(radius);
    }

    private static double DistanceToSegment(double x, double y, double x1, double y1, double x2, double y2)
    {
        var dx = x2 - x1;
        var dy = y2 - y1;
        if (Math.Abs(dx) < double.Epsilon && Math.Abs(dy) < double.Epsilon)
        {
            return Math.Sqrt(Math.Pow(x - x1, 2) + Math.Pow(y - y1, 2));
        }

        var t = ((x - x1) * dx + (y - y1) * dy) / (dx * dx + dy * dy);
        t = Math.Clamp(t, 0, 1);
        var projectedX = x1 + t * dx;
        var projectedY = y1 + t * dy;
        return Math.Sqrt(Math.Pow(x - projectedX, 2) + Math.Pow(y - projectedY, 2));
    }

    /// <summary>
    /// MemberwiseClone copies every field, including the internal image paths and the lineType
    /// backing field, without rerunning the LineType check. Reference members other than
    /// ExtensionData and SourceShape are shared, and for strings that has no effect because strings
    /// are immutable.
    /// </summary>
    public ReportObject Clone(bool newIdentity = false)
    {
        var clone = (ReportObject)MemberwiseClone();
        clone.ExtensionData = ExtensionData is null
            ? null
            : new(ExtensionData, StringComparer.Ordinal);
        clone.SourceShape = SourceShape?.Clone();
        // A duplicate gets a new id, the name with a suffix, and a shift of 5 on both axes so it
        // does not sit exactly over the source.
        if (newIdentity)
        {
            clone.Id = Guid.NewGuid().ToString("D");
            clone.Name = Name + " の複製";
            clone.X = X + 5;
            clone.Y = Y + 5;
        }
        return clone;
    }
}
