namespace Pelrira.Reports.Maui.Engine.Core;

/// <summary>
/// Paper sizes in millimetres (ISO A sizes, JIS B sizes, the Japanese postcard and US Letter).
/// Landscape entries swap width and height.
/// </summary>
public static class PaperCatalog
{
    public static (double Width, double Height) GetSize(PaperKind paper) => paper switch
    {
        PaperKind.PostcardPortrait => (100, 148),
        PaperKind.PostcardLandscape => (148, 100),
        PaperKind.A5Portrait => (148, 210),
        PaperKind.A5Landscape => (210, 148),
        PaperKind.B5Portrait => (182, 257),
        PaperKind.B5Landscape => (257, 182),
        PaperKind.A4Portrait => (210, 297),
        PaperKind.A4Landscape => (297, 210),
        PaperKind.B4Portrait => (257, 364),
        PaperKind.B4Landscape => (364, 257),
        PaperKind.A3Portrait => (297, 420),
        PaperKind.A3Landscape => (420, 297),
        PaperKind.LetterPortrait => (215.9, 279.4),
        PaperKind.LetterLandscape => (279.4, 215.9),
        _ => throw new ArgumentOutOfRangeException(nameof(paper), paper, "Custom paper has no catalog size.")
    };
}
