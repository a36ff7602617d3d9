/*
 * Renders report art text into a rectangle. The object's text is split into elements, each
 * optionally swapped for its vertical form, and the order is optionally reversed. The elements are
 * laid out at a 100-unit working font size, then the canvas is scaled, flipped, shifted and skewed
 * so that layout fills the box. MeasureElements turns the elements into positioned runs and
 * reports the content extent that Draw uses for its scale factors. DrawElements paints those runs,
 * once as an offset shadow pass when a shadow is set, then as the main pass, substituting a
 * matched system typeface for elements the base font cannot show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Fonts;
using ReportImages;
using SkiaSharp;

namespace Pelrira.Reports.Maui.Engine.Rendering;

public static class SkiaArtTextRenderer
{
    public static void Draw(SKCanvas canvas, ReportObject obj, float x, float y, float width, float height, SKTypeface typeface)
    {
        var elements = TextLayoutEngine.TextElements(obj.Text ?? StringTable.Text62())
            .Select(element => obj.ArtTextVertical ? TextLayoutEngine.VerticalForm(element) : element);
        if (obj.ArtTextReverse) elements = elements.Reverse();
        var text = elements.ToArray();
        if (text.Length == 0) return;
        using var fontScope = new SkiaFieldRenderer.KnownFontScope(obj.FontFamily, typeface);
        // The 100-unit size only sets the layout units; the later canvas scale maps them onto the
        // requested width and height.
        using var sizedFont = new SKFont(typeface, 100, 1, 0) { Embolden = obj.ArtTextBold };
        var elementItems = MeasureElements(text, obj, sizedFont, out var contentWidth, out var contentHeight);
        // Millimetre settings are converted by treating the font size as one inch: at size 100, a
        // 2 mm shadow offset becomes about 7.87 units.
        var mmToFont = sizedFont.Size / 25.4f;
        var shadowX = (float)obj.ArtTextShadowX * mmToFont;
        var shadowY = (float)obj.ArtTextShadowY * mmToFont;
        // Extra room is added only when the expand flags are set; with content height 120 and
        // ShearX 0.2, shear adds 24 units of width.
        var totalWidth = contentWidth
            + (obj.ArtTextExpandForShadow ? Math.Abs(shadowX) : 0)
            + (obj.ArtTextExpandForShear ? Math.Abs(contentHeight * (float)obj.ArtTextShearX) : 0);
        var totalHeight = contentHeight
            + (obj.ArtTextExpandForShadow ? Math.Abs(shadowY) : 0)
            + (obj.ArtTextExpandForShear ? Math.Abs(contentWidth * (float)obj.ArtTextShearY) : 0);
        // The 0.01 floor avoids dividing by zero. The axes scale independently, so text is
        // stretched to fill the box without keeping its aspect ratio.
        var scaleX = width / Math.Max(0.01f, totalWidth);
        var scaleY = height / Math.Max(0.01f, totalHeight);
        canvas.Save();
        canvas.Translate(x, y);
        canvas.Scale(obj.ArtTextFlipHorizontal ? -scaleX : scaleX, obj.ArtTextFlipVertical ? -scaleY : scaleY);
        // After a negative scale, content would land left of or above the origin; shifting by the
        // content size in the flipped space brings it back into the box.
        if (obj.ArtTextFlipHorizontal) canvas.Translate(-contentWidth, 0);
        if (obj.ArtTextFlipVertical) canvas.Translate(0, -contentHeight);
        // A negative shear slants content toward negative coordinates, so the layout is shifted by
        // shear times the total extent first.
        if (obj.ArtTextShearX < 0) canvas.Translate(-(float)obj.ArtTextShearX * totalHeight, 0);
        if (obj.ArtTextShearY < 0) canvas.Translate(0, -(float)obj.ArtTextShearY * totalWidth);
        var skew = SKMatrix.CreateSkew((float)obj.ArtTextShearX, (float)obj.ArtTextShearY);
        canvas.Concat(ref skew);
        // The shadow pass is drawn first so the main text paints over it.
        if (shadowX != 0 || shadowY != 0)
        {
            DrawElements(canvas, elementItems, obj, sizedFont, shadowX, shadowY, obj.ArtTextShadowTextColor, obj.ArtTextShadowOutlineColor, obj.ArtTextShadowOutlineWidth * mmToFont);
        }
        DrawElements(canvas, elementItems, obj, sizedFont, 0, 0, obj.TextColor, obj.TextOutlineColor, obj.TextOutlineWidth * mmToFont);
        canvas.Restore();
    }

    /// <summary>
    /// Sizes are clamped to at least one pixel so the surface is never empty; the typeface is
    /// looked up by family name on each call and disposed afterwards.
    /// </summary>
    public static byte[] RenderPng(ReportObject obj, int width, int height)
    {
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        surface.Canvas.Clear(SKColors.Transparent);
        using var typeface = SKTypeface.FromFamilyName(obj.FontFamily);
        Draw(surface.Canvas, obj, 0, 0, width, height, typeface);
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    /// <summary>
    /// One element's top-left position and box in layout units; X carries the running offset in
    /// horizontal mode, Y in vertical mode.
    /// </summary>
    private sealed record TextRun(string Text, float X, float Y, float Width, float Height);

    /// <summary>
    /// Advances a single cursor, left, along X, or along Y when vertical, and reports the furthest
    /// right and bottom edges reached as the content size.
    /// </summary>
    private static List<TextRun> MeasureElements(string[] elements, ReportObject obj, SKFont baseFont, out float contentWidth, out float contentHeight)
    {
        var items = new List<TextRun>(elements.Length);
        var left = 0f;
        contentWidth = 0;
        contentHeight = 0;
        var leadingOverlap = 0f;
        // Whitespace measures zero, leaving only the fixed padding; when every glyph exists the
        // shared renderer's width is used, otherwise Skia's own measurement.
        static float MeasureElement(SKFont font, string element)
        {
            if (string.IsNullOrWhiteSpace(element))
                return 0;
            return font.GetGlyphs(element).All(glyph => glyph != 0)
                ? SkiaFieldRenderer.GetTextWidth(font, false, element)
                : font.MeasureText(element);
        }

        // Adds one eighth of the font size as spacing, 12.5 units at size 100.
        static float LineHeight(SKFont font) => SkiaFieldRenderer.GetLineHeight(font) + font.Size / 8;
        foreach (var element in elements)
        {
            using var elementTypeface = ResolveElementTypeface(baseFont, element);
            using var fallback = elementTypeface == null ? null : new SKFont(elementTypeface, baseFont.Size, 1, 0)
            {
                Embolden = baseFont.Embolden,
                SkewX = baseFont.SkewX
            };
            var font = fallback ?? baseFont;
            // Measures with the same typeface and size but without the embolden and skew settings.
            using var measureFont = new SKFont(font.Typeface, font.Size, 1, 0);
            // Each element is padded by a third of the font size, 33.3 units at size 100.
            var fontWidth = MeasureElement(measureFont, element) + baseFont.Size / 3;
            var fontHeight = LineHeight(font);
            // An after-overlap left by the previous separator pulls this element back, then is
            // cleared. A separator adds its own before-overlap and records one for the next
            // element: width 50 with after rate 40 pulls the next element back 20.
            var trailingOverlap = leadingOverlap;
            leadingOverlap = 0;
            if (obj.ArtTextDigitSeparatorOverlap &&
                obj.ArtTextDigitSeparatorCharacters.Contains(element, StringComparison.Ordinal))
            {
                trailingOverlap += (obj.ArtTextVertical ? fontHeight : fontWidth) * obj.ArtTextDigitSeparatorBeforeRate / 100f;
                leadingOverlap = (obj.ArtTextVertical ? fontHeight : fontWidth) * obj.ArtTextDigitSeparatorAfterRate / 100f;
            }
            left -= trailingOverlap;
            var x = obj.ArtTextVertical ? 0 : left;
            var y = obj.ArtTextVertical ? left : 0;
            items.Add(new TextRun(element, x, y, fontWidth, fontHeight));
            // OverlapRate shortens the advance: at 25 percent with width 60, the next element
            // starts 45 units later.
            left += (obj.ArtTextVertical ? fontHeight : fontWidth) * (1f - obj.ArtTextOverlapRate / 100f);
            contentWidth = Math.Max(contentWidth, x + fontWidth);
            contentHeight = Math.Max(contentHeight, y + fontHeight);
        }
        return items;
    }

    /// <summary>
    /// Paints each run with a fill, preceded by a stroke when the outline width is positive; the
    /// offsets shift the whole set for the shadow pass.
    /// </summary>
    private static void DrawElements(SKCanvas canvas, IReadOnlyList<TextRun> elements, ReportObject obj, SKFont font, float offsetX, float offsetY, string color, string outline, double outlineWidth)
    {
        using var textPaint = new SKPaint { Color = ParseMauiColor(color, SKColors.Black), IsAntialias = true, Style = SKPaintStyle.Fill };
        using var outlinePaint = new SKPaint { Color = ParseMauiColor(outline, SKColors.Black), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = (float)Math.Max(0, outlineWidth) };
        // With OverlapFront, runs are drawn last to first so earlier elements end up on top where
        // they overlap.
        var indexes = obj.ArtTextOverlapFront ? Enumerable.Range(0, elements.Count).Reverse() : Enumerable.Range(0, elements.Count);
        foreach (var index in indexes)
        {
            var element = elements[index];
            var drawFont = font;
            SKTypeface? matchedTypeface = null;
            SKFont? matchedFont = null;
            // A fallback is looked up only when the base font lacks a glyph; the matched typeface
            // and font belong to this iteration and are disposed at its end.
            if (font.GetGlyphs(element.Text).Any(glyph => glyph == 0))
            {
                matchedTypeface = ResolveElementTypeface(font, element.Text);
                if (matchedTypeface != null)
                {
                    matchedFont = new SKFont(matchedTypeface, font.Size, 1, 0) { Embolden = font.Embolden, SkewX = font.SkewX };
                    drawFont = matchedFont;
                }
            }
            // Insets by one sixth of the font size, 16.7 units at size 100, or 13.7 in vertical
            // mode; adding the ascent below puts the baseline under the run's top edge.
            var x = element.X + offsetX + (obj.ArtTextVertical ? font.Size / 6 - font.Size * 0.03f : font.Size / 6);
            var y = element.Y + offsetY + (obj.ArtTextVertical ? font.Size / 6 : 0) + SkiaFieldRenderer.GetAscent(drawFont);
            canvas.Save();
            // Each run rotates about its own box centre, so characters turn in place; Save and
            // Restore keep rotations from accumulating.
            canvas.RotateDegrees((float)obj.ArtTextCharacterAngle, element.X + element.Width / 2f, element.Y + element.Height / 2f);
            if (outlinePaint.StrokeWidth > 0) canvas.DrawText(element.Text, x, y, drawFont, outlinePaint);
            canvas.DrawText(element.Text, x, y, drawFont, textPaint);
            canvas.Restore();
            matchedFont?.Dispose();
            matchedTypeface?.Dispose();
        }
    }

    /// <summary>
    /// Returns null when every glyph is covered; otherwise asks the default font manager for a
    /// typeface in the base family supporting the first code point, which can also be null.
    /// </summary>
    private static SKTypeface? ResolveElementTypeface(SKFont font, string element)
    {
        if (!font.GetGlyphs(element).Any(glyph => glyph == 0))
            return null;
        var codepoint = Helpers.FirstCodePoint(element);
        return SKFontManager.Default.MatchCharacter(font.Typeface.FamilyName, codepoint);
    }

    private static SKColor ParseMauiColor(string value, SKColor fallback)
        => ColorParser.Parse(value, fallback);
}
