namespace Pelrira.Reports.Maui.Engine.Printing;

/// <summary>
/// Configures encoded-image cache bounding and eviction for <see cref="PreviewDocument"/>.
/// </summary>
public sealed class PreviewCacheOptions
{
    /// <summary>
    /// Gets the total encoded-preview byte limit; pixels use four bytes per pixel and encoded data is added.
    /// </summary>
    public long ByteLimit { get; init; } = PreviewDocument.DefaultCacheByteLimit;
}
