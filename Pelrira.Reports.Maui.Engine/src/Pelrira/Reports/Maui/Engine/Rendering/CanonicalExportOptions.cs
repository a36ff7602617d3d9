/*
 * Settings for canonical export: a native vector fallback flag, two paths that default to the same
 * string-table entry, and a resolution that defaults to 96 DPI.
 */
using App.Text;

namespace Pelrira.Reports.Maui.Engine.Rendering;

public sealed class CanonicalExportOptions
{
    public bool AllowNativeVectorFallback { get; set; }

    public string LegacyBridgePath { get; set; } = StringTable.Text62();

    public string FrameworkAssemblyPath { get; set; } = StringTable.Text62();

    public double Dpi { get; set; } = 96d;
}
