/*
 * Translates a legacy display name for a property into the name used now, by lookup in a fixed
 * alias table, and passes unknown names through unchanged.
 */
using Pelrira.Reports.Maui.Engine.Application;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class DesignerPropertyCompatibility
{
    /// <summary>
    /// Matching is ordinal, so case and form must be exact. Because entries are set through the
    /// indexer, a repeated key replaces the earlier entry instead of throwing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LegacyAliases = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [ReportStudioTexts.LegacyBorder] = ReportStudioTexts.Stroke,
        [ReportStudioTexts.LegacyBorderStyle] = ReportStudioTexts.StrokeStyle,
        [ReportStudioTexts.LegacyPitch] = ReportStudioTexts.FontPitch,
        [ReportStudioTexts.LegacyLineMargin] = ReportStudioTexts.ParagraphLineMargin,
        [ReportStudioTexts.LegacyArtTextAlignment] = ReportStudioTexts.ArtTextAlign,
        [ReportStudioTexts.LegacyArtTextKerning] = ReportStudioTexts.TextKerning,
        [ReportStudioTexts.LegacyArtTextTilt] = ReportStudioTexts.TextTilt,
        [ReportStudioTexts.LegacyExpandForTilt] = ReportStudioTexts.ArtTextExpandForShear,
        [ReportStudioTexts.LegacyDigitSeparatorOverlap] = ReportStudioTexts.ArtTextDigitSeparatorOverlap,
        [ReportStudioTexts.LegacyDigitSeparator] = ReportStudioTexts.ArtTextDigitSeparatorCharacters,
        [ReportStudioTexts.LegacyDigitSeparatorRate] = ReportStudioTexts.ArtTextDigitSeparatorAfterRate,
        [ReportStudioTexts.LegacyOverlapRate] = ReportStudioTexts.ArtTextOverlapRate,
        [ReportStudioTexts.LegacyShadowOffsetX] = ReportStudioTexts.ArtTextShadowX,
        [ReportStudioTexts.LegacyShadowOffsetY] = ReportStudioTexts.ArtTextShadowY
    };

    /// <summary>
    /// A name without an alias comes back as given, which includes names that are already current.
    /// A null argument throws from the dictionary lookup.
    /// </summary>
    public static string MauiName(string legacyDisplayName)
        => LegacyAliases.GetValueOrDefault(legacyDisplayName, legacyDisplayName);

    /// <summary>
    /// Returns the same table instance on every access, exposed through its read-only interface.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Aliases => LegacyAliases;
}
