/*
 * Builds immutable image snapshots whose cloned object has `ImagePath` and `Text` cleared and
 * carries the resolved bytes as base64. Each snapshot is fingerprinted by the SHA-256 hex of the
 * bytes. Snapshots from embedded base64 are cached when no length validator is given.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>Immutable image source snapshot; embeds the resolved bytes without loading from a path.</summary>
sealed record DesignerImageSourceSnapshot(ReportObject RenderObject, string Fingerprint, byte[]? EncodedBytes)
{
    /// <summary>
    /// `ConditionalWeakTable` matches keys by reference, so only the same string instance hits, and
    /// an entry lives no longer than its key.
    /// </summary>
    static readonly ConditionalWeakTable<string, DesignerImageSourceSnapshot> EmbeddedSnapshots = new();
    internal static DesignerImageSourceSnapshot Capture(ReportObject item, Action<long>? validateEncodedLength = null)
    {
        // A length validator disables caching, so validated reads always go through
        // `ReadImageBytes`.
        var cacheKey = validateEncodedLength is null && !string.IsNullOrWhiteSpace(item.ImageDataBase64) ? item.ImageDataBase64 : null;
        if (cacheKey is not null && EmbeddedSnapshots.TryGetValue(cacheKey, out var cached))
        {
            // On a hit, the current item is cloned so its present properties are kept, while the
            // bytes and fingerprint come from the cache.
            var cachedObject = item.Clone(false); cachedObject.ImagePath = ""; cachedObject.Text = "";
            cachedObject.ImageDataBase64 = cached.RenderObject.ImageDataBase64;
            return cached with { RenderObject = cachedObject };
        }
        if (cacheKey is not null)
        {
            // With path and text cleared, the bytes can come only from the embedded data.
            var materializer = item.Clone(false); materializer.ImagePath = ""; materializer.Text = "";
            var decoded = ReportImages.ImageRenderer.ReadImageBytes(materializer, null);
            // Null or empty decoded bytes are not cached; the uncached read below uses the
            // original item instead.
            if (decoded is { Length: > 0 })
            {
                var decodedSnapshot = Create(item, decoded);
                EmbeddedSnapshots.AddOrUpdate(cacheKey, decodedSnapshot);
                return decodedSnapshot;
            }
        }
        return Create(item, ReportImages.ImageRenderer.ReadImageBytes(item, validateEncodedLength));
    }
    static DesignerImageSourceSnapshot Create(ReportObject item, byte[]? bytes)
    {
        var clone = item.Clone(false); clone.ImagePath = ""; clone.Text = "";
        clone.ImageDataBase64 = bytes is { Length: > 0 } ? Convert.ToBase64String(bytes) : "";
        // Only null bytes give "image:none"; an empty array is hashed like any other content.
        return new(clone, bytes is null ? "image:none" : Convert.ToHexString(SHA256.HashData(bytes)), bytes);
    }
}
