using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.WindowsServer;

/// <summary>
/// Readies a page for drawing, as the engine's own page painter does before it draws any object.
/// </summary>
internal static class PageLayoutPreparer
{
    /// <summary>
    /// Checks the page's text against the engine's document limits; a page beyond them throws
    /// before anything is drawn.
    /// </summary>
    internal static void Prepare(ReportDocument page) => global::Buffers.DocumentLimiter.ValidateLongLines(page);
}
