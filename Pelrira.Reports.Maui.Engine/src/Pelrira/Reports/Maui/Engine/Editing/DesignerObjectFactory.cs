/*
 * Builds a new report object from a drag on the design surface using the chosen tool. A line keeps
 * the drag's start point and signed extent. Every other shape is normalized so that X and Y mark
 * the top-left corner and the size is non-negative. Each tool sets its own starting values. When a
 * document is passed, Finish then overwrites fonts, colors and stroke settings with the document's
 * defaults for some kinds. IsCreatable lets a caller reject drags too small to keep.
 */
using Pelrira.Reports.Maui.Engine.Application;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerObjectFactory
{
    /// <summary>
    /// nextName receives a kind label and returns the new object's name. It is called once, and
    /// only for a supported tool. When defaults is null, the per-tool values below stand as set.
    /// </summary>
    public static ReportObject CreateFromDrag(DesignerObjectTool tool, double startX, double startY, double endX, double endY, Func<string, string> nextName, ReportDocument? defaults = null)
    {
        ArgumentNullException.ThrowIfNull(nextName);
        // A line dragged from (10,20) to (4,25) keeps X=10 and Y=20 and gets Width=-6 and
        // Height=5, so the drag direction is preserved.
        if (tool == DesignerObjectTool.Line) return Finish(new()
        {
            Name = nextName(ReportStudioTexts.ObjectLine),
            Kind = ReportObjectKind.Line,
            X = startX,
            Y = startY,
            Width = endX - startX,
            Height = endY - startY,
            StrokeWidth = .3
        }, defaults);
        // Other shapes take the top-left of the two corners and absolute sizes. The same drag
        // gives X=4, Y=20, Width=6 and Height=5.
        var x = Math.Min(startX, endX); var y = Math.Min(startY, endY); var width = Math.Abs(endX - startX); var height = Math.Abs(endY - startY);
        // A tool with no arm here, including a value outside the enum, throws
        // ArgumentOutOfRangeException, and nextName is never called for it.
        var object_ = tool switch
        {
            DesignerObjectTool.Text => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectText),
                Kind = ReportObjectKind.Text,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                Text = ReportStudioTexts.NewText,
                FontSizePt = 9,
                StrokeWidth = 0,
                JustifyHalfWidthKana = true
            },
            DesignerObjectTool.Rectangle => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectRectangle),
                Kind = ReportObjectKind.Rectangle,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                StrokeWidth = .3
            },
            DesignerObjectTool.Ellipse => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectEllipse),
                Kind = ReportObjectKind.Ellipse,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                StrokeWidth = .3
            },
            DesignerObjectTool.Image => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectImage),
                Kind = ReportObjectKind.Image,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                StrokeWidth = .3,
                StrokeColor = ReportStudioTexts.InitialColor
            },
            DesignerObjectTool.Barcode => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectBarcode),
                Kind = ReportObjectKind.Barcode,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                Text = ReportStudioTexts.NewBarcode,
                BarcodeKind = BarcodeKind.Code128,
                BarcodeTextVisible = true,
                BarcodeTextJustify = true,
                BarcodeStartStopCode = false,
                PostalCustomerPoint = 8.5,
                BarcodeWriteMode = ReportStudioTexts.NormalBarcodeWriteMode
            },
            DesignerObjectTool.ArtText => new ReportObject
            {
                Name = nextName(ReportStudioTexts.ObjectArtText),
                Kind = ReportObjectKind.ArtText,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                Text = ReportStudioTexts.ArtTextSample,
                FontFamily = ReportStudioTexts.ArtTextFont,
                FontSizePt = 14,
                FontBold = true,
                TextColor = ReportStudioTexts.ArtTextColor,
                StrokeWidth = 0,
                TextOutlineWidth = 1,
                TextOutlineColor = ReportStudioTexts.ArtTextOutline,
                ArtTextBold = true,
                ArtTextShearX = -0.35,
                ArtTextExpandForShear = true,
                ArtTextDigitSeparatorOverlap = true,
                ArtTextDigitSeparatorCharacters = ReportStudioTexts.ArtTextSeparators,
                ArtTextDigitSeparatorAfterRate = 40,
                ArtTextOverlapRate = 40,
                ArtTextShadowX = 5.7,
                ArtTextShadowY = 5.7,
                ArtTextShadowTextColor = ReportStudioTexts.ArtTextShadow,
                ArtTextShadowOutlineColor = ReportStudioTexts.ArtTextShadowOutline,
                ArtTextShadowOutlineWidth = 1
            },
            _ => throw new ArgumentOutOfRangeException(nameof(tool), tool, null)
        };
        return Finish(object_, defaults);
    }

    /// <summary>
    /// Overwrites per-tool values with the document's, so for a Text object the FontSizePt of 9 set
    /// above is replaced by the document default. Image and ArtText objects pass through unchanged.
    /// The object is modified in place and the same instance is returned.
    /// </summary>
    private static ReportObject Finish(ReportObject value, ReportDocument? defaults)
    {
        if (defaults is null) return value;
        if (value.Kind == ReportObjectKind.Text)
        {
            value.FontFamily = defaults.DefaultFontFamily;
            value.FontSizePt = defaults.DefaultFontSizePt;
            // The text color comes from the document's DesignColor, the same value used below for
            // shape strokes.
            value.TextColor = defaults.DesignColor;
        }
        // Line, Rectangle and Ellipse take the document's stroke color, width, style and dash
        // pattern, replacing the .3 width set per tool.
        if (value.Kind is ReportObjectKind.Line or ReportObjectKind.Rectangle or ReportObjectKind.Ellipse)
        {
            value.StrokeColor = defaults.DesignColor;
            value.StrokeWidth = defaults.DefaultStrokeWidth;
            value.StrokeStyle = defaults.DefaultStrokeStyle;
            value.StrokeDashPattern = defaults.DefaultDashPattern;
        }
        if (value.Kind == ReportObjectKind.Barcode)
        {
            value.BarcodeTextFontFamily = defaults.DefaultFontFamily;
            value.BarcodeTextFontSizePt = defaults.DefaultFontSizePt;
        }
        return value;
    }

    /// <summary>
    /// A line needs only one axis to be at least minimumSizeMm, measured by absolute value because
    /// its extent is signed. Any other kind needs both sides. With a minimum of 2, a line of 5 by 0
    /// passes while a rectangle of 5 by 0 fails.
    /// </summary>
    public static bool IsCreatable(ReportObject obj, double minimumSizeMm)
    {
        ArgumentNullException.ThrowIfNull(obj);
        return obj.Kind == ReportObjectKind.Line ? Math.Abs(obj.Width) >= minimumSizeMm || Math.Abs(obj.Height) >= minimumSizeMm
            : obj.Width >= minimumSizeMm && obj.Height >= minimumSizeMm;
    }
}
