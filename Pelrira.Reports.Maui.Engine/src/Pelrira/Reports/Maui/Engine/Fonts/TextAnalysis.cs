using System.Collections.Generic;

namespace Pelrira.Reports.Maui.Engine.Fonts;

/// <summary>
/// Захватывает сводку по тексту перед раскладкой.
/// </summary>
public sealed record TextAnalysis(
    int Utf16Length,
    int RuneCount,
    int GraphemeCount,
    int LineCount,
    bool HasInvalidUtf16,
    bool HasSupplementaryCharacters,
    bool HasCombiningCharacters,
    bool HasVerticalPunctuation,
    IReadOnlyList<string> Diagnostics);
