/*
 * Builds a fixed sample invoice layout in memory: a ReportDocument holding four objects (a title
 * text, a horizontal rule, a rectangle and a barcode), each placed by X, Y, Width and Height.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Services;

public static class SampleDocumentFactory
{
    /// <summary>
    /// Each call returns a newly built document, so a caller can edit the result without changing
    /// what later calls produce.
    /// </summary>
    public static ReportDocument Create()
    {
        // HeaderLine has Height 0, so its bounds collapse to a flat span running from X 15 to X
        // 195 (15 plus its Width of 180).
        return new ReportDocument
        {
            Title = "請求書サンプル",
            Objects =
            [
                new ReportObject
                {
                    Name = "Title",
                    Kind = ReportObjectKind.Text,
                    X = 15,
                    Y = 12,
                    Width = 120,
                    Height = 10,
                    Text = "請求書",
                    FontSizePt = 16
                },
                new ReportObject
                {
                    Name = "HeaderLine",
                    Kind = ReportObjectKind.Line,
                    X = 15,
                    Y = 28,
                    Width = 180,
                    Height = 0,
                    StrokeWidth = 0.3
                },
                new ReportObject
                {
                    Name = "Box",
                    Kind = ReportObjectKind.Rectangle,
                    X = 15,
                    Y = 40,
                    Width = 80,
                    Height = 35,
                    StrokeWidth = 0.3
                },
                new ReportObject
                {
                    Name = "Barcode",
                    Kind = ReportObjectKind.Barcode,
                    X = 110,
                    Y = 42,
                    Width = 70,
                    Height = 24,
                    Text = "132456789"
                }
            ]
        };
    }
}
