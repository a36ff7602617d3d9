namespace Pelrira.Reports.Maui.Engine.Fonts;

/// <summary>
/// Хранит вычисленные метрики текстовой раскладки.
/// </summary>
public readonly record struct TextMetrics(
    float Width,
    float Height,
    float Ascent,
    float Descent,
    float LineHeight,
    float Baseline,
    int LineCount,
    int MissingGlyphCount);
