using System;

using App.Text;

namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>
/// Controls PDF metadata and rendering settings.
/// </summary>
public sealed class PdfRenderOptions
{
    /// <summary>Document title.</summary>
    public string Title { get; set; } = StringTable.Text62();

    /// <summary>Document author.</summary>
    public string Author { get; set; } = StringTable.Text62();

    /// <summary>Document subject.</summary>
    public string Subject { get; set; } = StringTable.Text62();

    /// <summary>Document keywords.</summary>
    public string Keywords { get; set; } = StringTable.Text62();

    /// <summary>Application that created the document.</summary>
    public string Creator { get; set; } = StringTable.DefaultCreator();

    /// <summary>Producer of the document.</summary>
    public string Producer { get; set; } = StringTable.DefaultProducer();

    /// <summary>
    /// Raster resolution in dots per inch.
    /// </summary>
    public float RasterDpi { get; set; } = 144f;

    /// <summary>
    /// Image encoding quality.
    /// </summary>
    public int EncodingQuality { get; set; } = 90;

    /// <summary>
    /// Produces PDF/A output.
    /// </summary>
    public bool PdfA { get; set; }

    /// <summary>
    /// Progress callback.
    /// </summary>
    public Action<int, int>? Progress { get; set; }

    /// <summary>
    /// Font registry used while rendering.
    /// </summary>
    public Fonts.FontResolver Fonts { get; } = new();
}
