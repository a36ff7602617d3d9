using System.Net;
using System.Net.Sockets;

namespace Pelrira.Reports.Maui.Engine.Data;

/// <summary>
/// Limits on fetching images from HTTP(S) URLs. The server policy refuses hosts that resolve to
/// loopback, private or link-local addresses; PELRIRA_REPORTS_IMAGE_URLS=off turns fetching off.
/// </summary>
public sealed record ImageUrlPolicy(bool Enabled, bool AllowPrivateAddresses, int MaxBytes, TimeSpan Timeout)
{
    public const string EnvironmentVariable = "PELRIRA_REPORTS_IMAGE_URLS";

    /// <summary>The desktop policy: any host, 32 MB, 30 seconds.</summary>
    public static ImageUrlPolicy Desktop { get; } = new(true, true, 32 * 1024 * 1024, TimeSpan.FromSeconds(30));

    public static ImageUrlPolicy ServerFromEnvironment()
    {
        var setting = Environment.GetEnvironmentVariable(EnvironmentVariable);
        var enabled = !string.Equals(setting, "off", StringComparison.OrdinalIgnoreCase) && setting != "0";
        return new ImageUrlPolicy(enabled, false, 16 * 1024 * 1024, TimeSpan.FromSeconds(10));
    }
}

/// <summary>Replaceable steps of a fetch (address lookup and download), for hosts and tests.</summary>
public sealed class ImageUrlHooks
{
    public Func<string, IPAddress[]>? ResolveHost { get; init; }
    public Func<Uri, ImageUrlPolicy, byte[]>? Download { get; init; }
}

/// <summary>An image URL was refused or could not be fetched.</summary>
public sealed class ImageUrlException : Exception
{
    public ImageUrlException(string message) : base(message) { }
    public ImageUrlException(string message, Exception innerException) : base(message, innerException) { }
}

public static class ImageUrlFetcher
{
    private static readonly HttpClient Client = new(new SocketsHttpHandler { AllowAutoRedirect = false });

    public static bool IsHttpUrl(string? value)
        => !string.IsNullOrWhiteSpace(value)
            && Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>Fetches with the desktop policy.</summary>
    public static byte[] FetchDesktop(string url) => Fetch(url, ImageUrlPolicy.Desktop);

    public static byte[] Fetch(string url, ImageUrlPolicy policy, ImageUrlHooks? hooks = null)
    {
        ArgumentNullException.ThrowIfNull(policy);
        if (!IsHttpUrl(url))
        {
            throw new ImageUrlException($"'{url}' is not an HTTP or HTTPS URL.");
        }
        if (!policy.Enabled)
        {
            throw new ImageUrlException("Image URLs are turned off.");
        }

        var uri = new Uri(url.Trim(), UriKind.Absolute);
        if (!policy.AllowPrivateAddresses)
        {
            IPAddress[] addresses;
            try
            {
                addresses = hooks?.ResolveHost?.Invoke(uri.IdnHost) ?? Dns.GetHostAddresses(uri.IdnHost);
            }
            catch (SocketException exception)
            {
                throw new ImageUrlException($"The host of '{url}' could not be resolved.", exception);
            }
            if (addresses.Length == 0 || addresses.Any(IsPrivate))
            {
                throw new ImageUrlException($"The host of '{url}' is not a public address.");
            }
        }

        byte[] bytes;
        try
        {
            bytes = hooks?.Download?.Invoke(uri, policy) ?? Download(uri, policy);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException or TaskCanceledException or OperationCanceledException)
        {
            throw new ImageUrlException($"'{url}' could not be fetched.", exception);
        }
        if (bytes.Length == 0)
        {
            throw new ImageUrlException($"'{url}' returned no data.");
        }
        if (bytes.Length > policy.MaxBytes)
        {
            throw new ImageUrlException($"'{url}' is larger than {policy.MaxBytes} bytes.");
        }
        return bytes;
    }

    /// <summary>The reason shown for a refused or failed fetch.</summary>
    public static string Cause(ImageUrlException? exception)
        => exception?.Message ?? "the image URL could not be fetched";

    private static byte[] Download(Uri uri, ImageUrlPolicy policy)
    {
        using var cancellation = new CancellationTokenSource(policy.Timeout);
        using var response = Client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellation.Token).GetAwaiter().GetResult();
        if (!response.IsSuccessStatusCode)
        {
            throw new ImageUrlException($"'{uri}' answered {(int)response.StatusCode}.");
        }
        if (response.Content.Headers.ContentLength > policy.MaxBytes)
        {
            throw new ImageUrlException($"'{uri}' is larger than {policy.MaxBytes} bytes.");
        }

        using var stream = response.Content.ReadAsStream(cancellation.Token);
        using var output = new MemoryStream();
        var buffer = new byte[81920];
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            if (output.Length + read > policy.MaxBytes)
            {
                throw new ImageUrlException($"'{uri}' is larger than {policy.MaxBytes} bytes.");
            }
            output.Write(buffer, 0, read);
        }
        return output.ToArray();
    }

    private static bool IsPrivate(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
        {
            address = address.MapToIPv4();
        }
        if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any))
        {
            return true;
        }
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            return address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6UniqueLocal || address.IsIPv6Multicast;
        }

        var b = address.GetAddressBytes();
        return b[0] == 10 || b[0] == 127 || b[0] == 0
            || b[0] == 172 && b[1] >= 16 && b[1] <= 31
            || b[0] == 192 && b[1] == 168
            || b[0] == 169 && b[1] == 254
            || b[0] == 100 && b[1] >= 64 && b[1] <= 127
            || b[0] >= 224;
    }
}

/// <summary>
/// Resolves local image paths. A relative path resolves against the given folder, or the folder in
/// PELRIRA_REPORTS_IMAGE_ROOT, or the current folder; with a folder given, a path that leaves it is
/// refused.
/// </summary>
public static class LocalImagePathPolicy
{
    public const string RootEnvironmentVariable = "PELRIRA_REPORTS_IMAGE_ROOT";

    /// <summary>
    /// True with the full path when the file exists inside the root. False otherwise; then
    /// <paramref name="outsideRoot"/> tells whether the file exists but lies outside the root.
    /// </summary>
    public static bool TryResolve(string? path, string? baseDirectory, out string fullPath, out bool outsideRoot)
    {
        fullPath = string.Empty;
        outsideRoot = false;
        if (string.IsNullOrWhiteSpace(path) || ImageUrlFetcher.IsHttpUrl(path))
        {
            return false;
        }

        var root = baseDirectory;
        if (string.IsNullOrWhiteSpace(root))
        {
            root = Environment.GetEnvironmentVariable(RootEnvironmentVariable);
        }
        var text = path.Trim();
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.IsFile)
        {
            text = uri.LocalPath;
        }

        try
        {
            fullPath = string.IsNullOrWhiteSpace(root) ? Path.GetFullPath(text) : Path.GetFullPath(text, Path.GetFullPath(root));
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            fullPath = string.Empty;
            return false;
        }

        if (!string.IsNullOrWhiteSpace(root))
        {
            var rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(rootPath, OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                outsideRoot = File.Exists(fullPath);
                return false;
            }
        }

        return File.Exists(fullPath);
    }

    /// <summary>The full path of an existing local image, or null.</summary>
    public static string? ResolveLocalFile(string? path)
        => TryResolve(path, null, out var fullPath, out _) ? fullPath : null;
}
