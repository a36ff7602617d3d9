/*
 * Holds a PDF page rectangle as its four edges, with width and height derived from opposite edges.
 */
namespace Pelrira.Reports.Maui.Engine.Rendering;

/// <summary>PDF ページボックス。</summary>
public readonly record struct PdfPageBox(double Left, double Bottom, double Right, double Top)
{
	public double Width => Right - Left;

	public double Height => Top - Bottom;
}
