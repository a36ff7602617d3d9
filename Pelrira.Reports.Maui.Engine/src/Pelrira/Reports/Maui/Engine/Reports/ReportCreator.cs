using Pelrira.Reports.Maui.Engine.Reports;

namespace Pelrira.Reports.Maui.Engine.Reports;

/// <summary>Factory providing the additional constructor overloads of <see cref="Report"/>.</summary>
public static class ReportCreator
{
    /// <summary>
    /// Returns the report as its interface, so callers get the same surface from either overload.
    /// </summary>
    public static IReport Create() => new Report();

    public static IReport Create(bool preserveArtText) => new Report(preserveArtText);
}
