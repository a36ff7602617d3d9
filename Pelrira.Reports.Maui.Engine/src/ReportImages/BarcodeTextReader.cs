/*
 * Collects messages for visible, renderable barcode objects whose drawing fails. Each object's
 * millimetre geometry is converted to points and drawn into a throwaway picture recording at scale
 * 0.12. Any exception other than out-of-memory or cancellation becomes text through
 * DescribeFailure, and the enumerator wraps that text with the object's name.
 */
using System;
using System.Collections.Generic;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Barcodes;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Rendering;
using SkiaSharp;

namespace ReportImages;

internal static class BarcodeTextReader
{
    /// <summary>
    /// Lazy iterator: objects that draw without error yield nothing.
    /// </summary>
    internal static IEnumerable<string> EnumerateBarcodeTexts(ReportDocument document)
    {
        foreach (var obj in document.Objects)
        {
            if (!obj.Visible || obj.Kind != ReportObjectKind.Barcode || !SkiaPagePainter.IsRenderable(obj)) continue;

            var message = RenderBarcodeText(obj,
                (float)UnitConverter.MmToPoint(obj.X), (float)UnitConverter.MmToPoint(obj.Y),
                (float)UnitConverter.MmToPoint(obj.Width), (float)UnitConverter.MmToPoint(obj.Height), 0.12f);
            if (message is null) continue;

            yield return $"{StringTable.Text262()}{obj.Name}{StringTable.Text2128()}{message}{StringTable.Text2129()}";
        }
    }

    // Draws the barcode onto a throwaway recording; returns null on success or a description of the failure.
    internal static string? RenderBarcodeText(ReportObject obj, float x, float y, float width, float height, float scale)
    {
        try
        {
            using var recorder = new SKPictureRecorder();
            // The 1 by 1 bounds are enough because only whether Draw throws matters; the picture
            // is discarded.
            PelriraBarcodeSkiaRenderer.Draw(recorder.BeginRecording(SKRect.Create(0f, 0f, 1f, 1f)), obj, x, y, width, height, scale);
            using var picture = recorder.EndRecording();
            return null;
        }
        catch (Exception ex) when (IsRecoverable(ex))
        {
            return DescribeFailure(obj, width, height, ex);
        }
    }

    internal static bool IsRecoverable(Exception ex) =>
        ex is not OutOfMemoryException && ex is not OperationCanceledException;

    private static string DescribeFailure(ReportObject obj, float width, float height, Exception ex)
    {
        // Checks run in order: a non-positive or NaN size, then empty text, then a contract
        // exception's own message. Next comes an ArgumentException with a parameter name and the
        // Text421 message prefix.
        if (!(width > 0f) || !(height > 0f))
            return StringTable.Text419();
        if (string.IsNullOrEmpty(obj.Text))
            return StringTable.Text420();
        if (ex is ContractArgumentException)
            return ex.Message;
        if (ex is ArgumentException argumentException)
        {
            var paramName = argumentException.ParamName;
            if (!string.IsNullOrEmpty(paramName) && ex.Message.StartsWith(StringTable.Text421(), StringComparison.Ordinal))
                return StringTable.Text422() + paramName + StringTable.Text423();
        }

        // Fallback names the barcode kind and the exception type, not its message.
        return $"{StringTable.Text424()}{obj.BarcodeKind}{StringTable.Text425()}{ex.GetType().Name}{StringTable.Text426()}";
    }
}
