/*
 * States, for each readable and writable ReportObject property, whether it can be edited while
 * several objects are selected, along with a display reason. A fixed table of exceptions is
 * consulted first. Any other property is Supported if it is on a short shared list and
 * TypeSpecific otherwise.
 */
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

public sealed record DesignerMultiSelectionRule(string PropertyName, DesignerMultiSelectionSupport Support, string Reason);

public static class DesignerMultiSelectionPolicy
{
    /// <summary>
    /// Entries here override the general rule. X and Y are also in IsShared, but this table marks
    /// them single-selection only, and the table wins. Keys are matched ordinally, so they must
    /// equal property names exactly, including case.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, DesignerMultiSelectionRule> Exceptions =
        new Dictionary<string, DesignerMultiSelectionRule>(StringComparer.Ordinal)
        {
            [nameof(ReportObject.X)] = Single(nameof(ReportObject.X), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionSingleOnly),
            [nameof(ReportObject.Y)] = Single(nameof(ReportObject.Y), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionSingleOnly),
            [nameof(ReportObject.Width)] = Single(nameof(ReportObject.Width), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionSingleOnly),
            [nameof(ReportObject.Height)] = Single(nameof(ReportObject.Height), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionSingleOnly),
            [nameof(ReportObject.Text)] = Single(nameof(ReportObject.Text), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionDataBinding),
            ["DataColumn"] = Single("DataColumn", Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionDataBinding),
            ["SourceObjectNo"] = Single("SourceObjectNo", Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionSourceObject),
            [nameof(ReportObject.ImagePath)] = Single(nameof(ReportObject.ImagePath), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionAsset),
            [nameof(ReportObject.ImageDataBase64)] = Specific(nameof(ReportObject.ImageDataBase64), Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionImageContent)
        };

    /// <summary>
    /// Reflection runs on every call and builds a new array. The order follows GetProperties, which
    /// does not promise declaration order. Properties lacking either a getter or a setter are left
    /// out, and rules come only from ReportObject's own property names.
    /// </summary>
    public static IReadOnlyList<DesignerMultiSelectionRule> GetAllRules()
        => typeof(ReportObject).GetProperties()
            .Where(property => property.CanRead && property.CanWrite)
            .Select(property => Exceptions.TryGetValue(property.Name, out var exception)
                ? exception
                : new(property.Name, IsShared(property.Name) ? DesignerMultiSelectionSupport.Supported : DesignerMultiSelectionSupport.TypeSpecific,
                    IsShared(property.Name) ? Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionShared : Pelrira.Reports.Maui.Engine.Application.ReportStudioTexts.MultiSelectionTypeSpecific))
            .ToArray();

    /// <summary>
    /// A property named here, and absent from the table, becomes Supported with the shared reason.
    /// Every other property outside the table becomes TypeSpecific.
    /// </summary>
    private static bool IsShared(string name)
        => name is nameof(ReportObject.X) or nameof(ReportObject.Y) or nameof(ReportObject.Locked)
            or nameof(ReportObject.StrokeColor) or nameof(ReportObject.StrokeWidth) or nameof(ReportObject.StrokeStyle) or nameof(ReportObject.StrokeDashPattern)
            or "DesignColor" or nameof(ReportObject.FillColor);

    private static DesignerMultiSelectionRule Single(string name, string reason)
        => new(name, DesignerMultiSelectionSupport.SingleSelectionOnly, reason);

    private static DesignerMultiSelectionRule Specific(string name, string reason)
        => new(name, DesignerMultiSelectionSupport.TypeSpecific, reason);
}
