/*
 * Loads the embedded font resource once, when Data is first read, and copies its bytes into one
 * shared SKData; if the resource is missing, that first read throws InvalidOperationException.
 */
using SkiaSharp;

namespace Buffers;

internal static class EmbeddedFont
{
	private const string ResourceName = "Pelrira.Reports.Maui.Engine.Fonts.NotoSansJP-Regular.ttf";
	internal static SKData Data => LazyData.Value;
	private static SKData CreateData()
	{
		using var stream = typeof(EmbeddedFont).Assembly.GetManifestResourceStream(ResourceName) ?? throw new InvalidOperationException(ResourceName + " が見つかりません。");
		using var memory = new MemoryStream();
		stream.CopyTo(memory);
		return SKData.CreateCopy(memory.ToArray());
	}
	private static readonly Lazy<SKData> LazyData = new(CreateData, LazyThreadSafetyMode.ExecutionAndPublication);
}
