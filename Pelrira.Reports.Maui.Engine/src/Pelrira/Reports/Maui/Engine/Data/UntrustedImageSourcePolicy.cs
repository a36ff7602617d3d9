using System.Text.RegularExpressions;
using App.Text;
using Buffers;
using Pelrira.Reports.Maui.Engine.Core;
using ReportImages;

namespace Pelrira.Reports.Maui.Engine.Data;

/// <summary>
/// Keeps server rendering on embedded image data: path images are refused or cleared,
/// and URL images are fetched into embedded bytes before drawing.
/// </summary>
public static class UntrustedImageSourcePolicy
{
    /// <summary>Message for a rejected path or URL image.</summary>
    public const string RejectionMessage =
        "サーバーで描画する画像は、埋め込みの PNG・JPEG・GIF データだけを受け付けます。" +
        "パスや URL の画像は、送る前に埋め込んでください。";

    /// <summary>
    /// Validates the definitions, clears bare file-name values, resolves the pages and
    /// fetches their URL images (one fetch per distinct URL per call). Invalid visible
    /// images are hidden and recorded as diagnostics, or refused.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
    /// <exception cref="ImageIOException">An image could not be accepted.</exception>
    public static IReadOnlyList<ResolvedReportPage> Resolve(PrintDataDocument data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (data.Definition is not null)
        {
            Validate(data.Definition);
        }
        foreach (var page in data.Pages)
        {
            if (page.Definition is not null)
            {
                Validate(page.Definition);
            }
        }

        foreach (var page in data.Pages)
        {
            foreach (var value in page.Values)
            {
                // Only values whose type matches one of these two table strings are checked,
                // ignoring case. A cleared value becomes null rather than an empty string.
                if (value.Type.Equals(StringTable.Text7(), StringComparison.OrdinalIgnoreCase) ||
                    value.Type.Equals(StringTable.Text6(), StringComparison.OrdinalIgnoreCase))
                {
                    if (IsBlockedFileScheme(value.Value))
                    {
                        value.Value = null;
                    }
                }
            }
        }

        var pages = PrintDataStore.RenderPages(data, false);
        var effectivePolicy = ImageUrlPolicy.ServerFromEnvironment();
        // Per-call memo keyed by URL: ONE fetch per DISTINCT URL per Resolve call.
        var urlCache = new Dictionary<string, (byte[]? Bytes, ImageUrlException? Refusal)>(StringComparer.Ordinal);
        foreach (var page in pages)
        {
            // Snapshot every image object's path before URL resolution clears it.
            var imageObjects = page.Document.Objects
                .Select(o => (Object: o, o.ImagePath))
                .ToArray();
            var backgroundSource = page.Document.BackgroundImagePath;
            // URL resolution runs before EnforceEmbeddedSources. Validate only accepts embedded
            // data or an HTTP(S) path, so the fetched base64 must already be in the data field
            // when it runs.
            ResolveUrlImages(page, effectivePolicy, cache: urlCache);

            // After this step, an image with embedded data has an empty path. The visibility
            // checks below therefore report the path captured in the snapshot, not the cleared
            // one.
            EnforceEmbeddedSources(page.Document);

            foreach (var (item, path) in imageObjects)
            {
                if (item.Visible && item.Kind == ReportObjectKind.Image)
                {
                    var value = ImageValidator.ResolveImageError(item.ImageDataBase64, null);
                    if (value is not null)
                    {
                        // A placeholder image stops the whole call with an exception instead of
                        // being hidden. Any other invalid image only hides the object and adds a
                        // page diagnostic.
                        if (ImageValidator.IsPlaceholderImage(value))
                        {
                            throw new ImageIOException(
                                ImageValidator.BuildImageMessage(item.Name, value, path) +
                                " アプリ同梱の画像は、先にアセット配備で渡し AssetBasePath を指定して解決してください。");
                        }
                        item.Visible = false;
                        page.Diagnostics.Add(ImageValidator.BuildImageMessage(item.Name, value, path));
                    }
                }
            }

            var backgroundValue = ImageValidator.ResolveImageError(page.Document.BackgroundImageDataBase64, null);
            if (backgroundValue is not null)
            {
                if (ImageValidator.IsPlaceholderImage(backgroundValue))
                {
                    throw new ImageIOException(
                        ImageValidator.BuildImageMessage(StringTable.BackgroundImageName(), backgroundValue, backgroundSource) +
                        " アプリ同梱の画像は、先にアセット配備で渡し AssetBasePath を指定して解決してください。");
                }
                // The background cannot be hidden like an object, so its data is emptied instead.
                page.Document.BackgroundImageDataBase64 = string.Empty;
                page.Diagnostics.Add(ImageValidator.BuildImageMessage(StringTable.BackgroundImageName(), backgroundValue, backgroundSource));
            }
        }
        return pages;
    }

    /// <summary>
    /// Streaming twin of <see cref="Resolve"/>: validates all definitions and the document
    /// limits first, then resolves and yields the pages one at a time in report order.
    /// A consumer that stops early never resolves the remaining pages.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="data"/> is null.</exception>
    /// <exception cref="ImageIOException">An image could not be accepted.</exception>
    public static IEnumerable<ResolvedReportPage> ResolvePages(PrintDataDocument data)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (data.Definition is not null)
        {
            Validate(data.Definition);
        }
        // Eager: validates succeeding pages before any yield, like Resolve's own pass.
        foreach (var page in data.Pages)
        {
            if (page.Definition is not null)
            {
                Validate(page.Definition);
            }
        }
        // The document limits are checked once, on the whole document, before the first page is
        // yielded. Validate runs first, so a bad definition is reported before a limit error.
        DocumentLimiter.ValidateDocument(data, true);
        foreach (var page in data.Pages)
        {
            // Each page is resolved as its own one-page document that shares the outer definition
            // and metadata. The per-call URL cache is therefore rebuilt for every page, and the
            // same URL on two pages is fetched twice.
            foreach (var resolved in Resolve(new PrintDataDocument
            { Format = data.Format, Version = data.Version, Definition = data.Definition,
                SourceDirectory = data.SourceDirectory, ExtensionData = data.ExtensionData,
                Pages = [page] }))
            {
                yield return resolved;
            }
        }
    }

    /// <summary>
    /// Checks the background image and every image object of one document: inline data
    /// must be embedded PNG, JPEG or GIF, and any other source must be an HTTP(S) URL.
    /// </summary>
    /// <exception cref="InvalidDataException">An image source was not accepted.</exception>
    public static void Validate(ReportDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);

        ValidateImageSource(document.BackgroundImageDataBase64, document.BackgroundImagePath, null, StringTable.BackgroundImageName());

        foreach (var item in document.Objects)
        {
            if (item.Kind == ReportObjectKind.Image)
            {
                ValidateImageSource(item.ImageDataBase64, item.ImagePath, item.Text, item.Name);
            }
        }
    }

    /// <summary>True when the string is inline image data (embedded).</summary>
    public static bool IsEmbeddedImageData(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        byte[] decoded;
        try
        {
            decoded = Convert.FromBase64String(value);
        }
        catch (FormatException)
        {
            return false;
        }
        // Only the leading signature bytes are checked, not the full file, so a truncated image
        // with a valid header passes.
        return IsPng(decoded) || IsJpeg(decoded) || IsGif(decoded);
    }

    /// <summary>
    /// Accepts only a relative path that resolves strictly inside the deployment root,
    /// with every existing component free of the reparse-point attribute; returns the
    /// full file path. Nonexistent tails are accepted.
    /// </summary>
    /// <exception cref="ArgumentException"><paramref name="assetRoot"/> is unusable.</exception>
    /// <exception cref="InvalidDataException">The path exits the root or crosses a reparse point.</exception>
    public static string ResolveTrustedAssetPath(string assetRoot, string relativePath)
    {
        if (string.IsNullOrWhiteSpace(assetRoot))
        {
            throw new ArgumentException("アセット資源の配備ルートが指定されていません。", nameof(assetRoot));
        }
        if (!IsSafeRelativeAssetPath(relativePath))
        {
            throw new InvalidDataException("アセット資源のパスはアセットの配備先の内側で指定してください。");
        }

        // The name is odd, but this is just the path comparison. It is case-insensitive where the
        // separator is a backslash (Windows) and ordinal elsewhere.
        var greater = Path.DirectorySeparatorChar == '\\'
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;
        // The trailing separator is trimmed and then added back once, so "/a/assets" and
        // "/a/assets/" produce the same root. This also stops a sibling such as "/a/assets2" from
        // passing the StartsWith check.
        var root = Path.GetFullPath(assetRoot).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(Path.Combine(root, relativePath));
        if (!full.StartsWith(root, greater))
        {
            throw new InvalidDataException("アセット資源のパスはアセットの配備先の内側で指定してください。");
        }
        // Walk the existing components under the root and refuse reparse points.
        for (var step = full; step.Length > root.Length; step = Path.GetDirectoryName(step)!)
        {
            // Missing components are skipped rather than refused, which is why a nonexistent tail
            // is accepted. The loop stops at the root itself, so the root may be a link.
            if (!File.Exists(step) && !Directory.Exists(step))
            {
                continue;
            }
            // A link hop anywhere below the root is refused with the same message as an escape.
            // The caller cannot tell which rule failed.
            if ((File.GetAttributes(step) & FileAttributes.ReparsePoint) != 0)
            {
                throw new InvalidDataException("アセット資源のパスはアセットの配備先の内側で指定してください。");
            }
        }
        return full;
    }

    /// <summary>
    /// Resolves the URL image sources of <paramref name="page"/> — the background image,
    /// then the image objects — into embedded bytes in the data fields and clears the
    /// path fields. Invisible objects are not fetched. A refused fetch is recorded in the
    /// page diagnostics, leaves the data empty and hides the object.
    /// </summary>
    /// <exception cref="ArgumentNullException"><paramref name="page"/> is null.</exception>
    public static void ResolveUrlImages(
        ResolvedReportPage page, ImageUrlPolicy policy,
        ImageUrlHooks? hooks = null, Dictionary<string, (byte[]? Bytes, ImageUrlException? Refusal)>? cache = null)
    {
        ArgumentNullException.ThrowIfNull(page);
        // Without a shared cache, each call gets its own, so fetches are deduplicated only within
        // this page.
        cache ??= new(StringComparer.Ordinal);
        var document = page.Document;
        // A URL takes priority when it sits in the data field. The path is used only when the data
        // is blank; non-URL data yields no source.
        var backgroundSource = string.IsNullOrWhiteSpace(document.BackgroundImageDataBase64)
            ? document.BackgroundImagePath
            : ImageUrlFetcher.IsHttpUrl(document.BackgroundImageDataBase64)
                ? document.BackgroundImageDataBase64
                : null;
        if (ImageUrlFetcher.IsHttpUrl(backgroundSource))
        {
            document.BackgroundImageDataBase64 = ResolveRemote(
                backgroundSource!.Trim(), StringTable.BackgroundImageName(), page, policy, hooks, cache)
                ?? string.Empty;
            // The path is cleared even when the fetch was refused. The refusal then shows as empty
            // data plus a diagnostic.
            document.BackgroundImagePath = string.Empty;
        }

        foreach (var item in document.Objects)
        {
            if (item.Kind != ReportObjectKind.Image)
            {
                continue;
            }
            var source = ImageUrlFetcher.IsHttpUrl(item.ImageDataBase64) ? item.ImageDataBase64 :
                string.IsNullOrWhiteSpace(item.ImageDataBase64) && ImageUrlFetcher.IsHttpUrl(item.ImagePath)
                    ? item.ImagePath
                    : null;
            if (source is null)
            {
                continue;
            }
            // Invisible objects skip the fetch entirely, so a hidden image costs no network
            // request. Its data and path are still cleared below, and bytes stays null, which
            // keeps it hidden.
            var bytes = item.Visible ? ResolveRemote(source.Trim(), item.Name, page, policy, hooks, cache) : null;
            item.ImageDataBase64 = bytes ?? string.Empty;
            item.ImagePath = string.Empty;
            if (bytes is null)
            {
                item.Visible = false;
            }
        }
    }

    /// <summary>
    /// True for a bare name: not base64 text, without path separators and not matching
    /// the name pattern.
    /// </summary>
    private static bool IsBlockedFileScheme(string? candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
        {
            return false;
        }
        var text = candidate.Trim();
        try
        {
            // Text that decodes as base64 is treated as data, not a file name. For example, "abcd"
            // is valid base64 and is kept, while "logo.png" throws and falls through.
            Convert.FromBase64String(text);
            return false;
        }
        catch (FormatException)
        {
        }
        // Anything containing a separator is left for Validate to judge. Only a bare single name
        // can be cleared here.
        if (text.IndexOf('/') < 0 && text.IndexOf('\\') < 0)
        {
            return !Regex.IsMatch(text, StringTable.BareNamePattern(), RegexOptions.IgnoreCase);
        }
        return false;
    }

    private static void EnforceEmbeddedSources(ReportDocument document)
    {
        Validate(document);
        if (!string.IsNullOrWhiteSpace(document.BackgroundImageDataBase64))
        {
            document.BackgroundImagePath = string.Empty;
        }
        foreach (var item in document.Objects)
        {
            if (item.Kind == ReportObjectKind.Image && !string.IsNullOrWhiteSpace(item.ImageDataBase64))
            {
                item.ImagePath = string.Empty;
            }
        }
    }

    private static void ValidateImageSource(string? data, string? path, string? text, string name)
    {
        // Non-blank data must decode to a PNG, JPEG or GIF signature. A URL placed in the data
        // field fails here, so callers resolve URLs first.
        if (!string.IsNullOrWhiteSpace(data))
        {
            if (!IsEmbeddedImageData(data))
            {
                throw new InvalidDataException(StringTable.InvalidImagePrefix() + name + StringTable.InvalidImageSuffix());
            }
            return;
        }
        if (ImageUrlFetcher.IsHttpUrl(path))
        {
            return;
        }
        // With no data and no URL, a non-blank path or text is refused. An image with all three
        // blank is accepted and draws nothing.
        if (!string.IsNullOrWhiteSpace(path) || !string.IsNullOrWhiteSpace(text))
        {
            throw new InvalidDataException(StringTable.InvalidImagePrefix() + name + StringTable.InvalidImageSuffix());
        }
    }

    private static string? ResolveRemote(
        string url, string sourceName, ResolvedReportPage page, ImageUrlPolicy policy, ImageUrlHooks? hooks,
        Dictionary<string, (byte[]? Bytes, ImageUrlException? Refusal)> urls)
    {
        // The key is trimmed here as well as by the callers, so " u" and "u" share one cache
        // entry. The comparer is ordinal, so URLs differing only in case are fetched separately.
        var key = url.Trim();
        // Refusals are cached as well as successes. A URL that failed once in this call is not
        // fetched again, but each object that uses it still gets its own diagnostic.
        if (!urls.TryGetValue(key, out var entry))
        {
            try
            {
                entry = (ImageUrlFetcher.Fetch(key, policy, hooks), null);
            }
            catch (ImageUrlException exception)
            {
                entry = (null, exception);
            }
            urls[key] = entry;
        }
        var (bytes, refusal) = entry;
        if (bytes is not null)
        {
            return Convert.ToBase64String(bytes);
        }
        page.Diagnostics.Add(ImageValidator.BuildImageMessage(
            sourceName, ImageUrlFetcher.Cause(refusal), null));
        return null;
    }

    private static bool IsSafeRelativeAssetPath(string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            return false;
        }
        var decoded = relativePath;
        for (var index = 0; index < decoded.Length; index++)
        {
            if (char.IsControl(decoded[index]))
            {
                return false;
            }
        }
        // A colon covers drive letters and alternate streams. A leading double slash or double
        // backslash covers UNC-style roots.
        if (decoded.IndexOf(':') >= 0 || decoded.StartsWith("\\\\", StringComparison.Ordinal) || decoded.StartsWith("//", StringComparison.Ordinal))
        {
            return false;
        }
        // Empty segments ("a//b", a trailing slash) and "." segments are refused. ".." is allowed
        // through here; the StartsWith check in the caller keeps it inside the root.
        foreach (var part in decoded.Split(new[] { '\\', '/' }))
        {
            if (part == "." || part.Length == 0)
            {
                return false;
            }
        }
        return !Path.IsPathRooted(relativePath);
    }

    private static bool IsPng(byte[] bytes)
        => bytes.Length >= 8 && bytes[0] == 0x89 && bytes[1] == 0x50 && bytes[2] == 0x4e && bytes[3] == 0x47
            && bytes[4] == 0x0d && bytes[5] == 0x0a && bytes[6] == 0x1a && bytes[7] == 0x0a;

    private static bool IsJpeg(byte[] bytes)
        => bytes.Length >= 3 && bytes[0] == 0xff && bytes[1] == 0xd8 && bytes[2] == 0xff;

    private static bool IsGif(byte[] bytes)
        => bytes.Length >= 6 && bytes[0] == 0x47 && bytes[1] == 0x49 && bytes[2] == 0x46
            && bytes[3] == 0x38 && (bytes[4] == 0x37 || bytes[4] == 0x39) && bytes[5] == 0x61;
}
