/*
 * Holds the process-wide licence state for the reports engine and answers licensing queries from
 * it. Two sources feed that state. One is an embedded JSON resource, read once into _embedded. The
 * other is an optional licence file verified by LicenseParser, whose outcome is cached in _cached.
 * The type initialiser fills both, looking for the file through an environment variable, a marker
 * directory above the application base, or the per-user product path. LoadLicense and
 * InstallLicense replace _cached later, and readers use Volatile.Read so they see one whole
 * immutable LicenseState at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using App.Text;
using Buffers;

namespace Pelrira.Reports.Maui.Engine.Licensing;

public static class ReportsProductInfo
{
    private const long MaximumEnvelopeBytes = 262144;
    private const int MaximumEmailLength = 320;
    public static bool IsDesktopDistribution => true;
    public static bool IsLicensed
    {
        get
        {
            var state = Volatile.Read(ref _cached);
            if (!IsDesktopDistribution) return false;
            // An explicit state comes from a licence file, so only a verified certificate counts;
            // otherwise the embedded build flavour alone decides. The licensed flavour must differ
            // from the trial one: where the flavour texts are not shipped both read empty, and the
            // build stays in trial.
            return state.Explicit
                ? state.Certificate != null
                : _embedded.Flavor == StringTable.Text766() && _embedded.Flavor != StringTable.Text775();
        }
    }
    public static bool IsTrial => IsDesktopDistribution && !IsLicensed;
    public static string BuildFlavor => _embedded.Flavor;
    public static string GetLicenseEmailAddr()
    {
        // This mirrors IsLicensed. An explicit state gives the certificate email, or
        // StringTable.Text62() when verification failed, and a non-explicit state falls back to
        // the embedded email.
        var value = Volatile.Read(ref _cached);
        if (!IsDesktopDistribution) return StringTable.Text62();
        if (!value.Explicit) return _embedded.Email;
        return value.Certificate?.Email ?? StringTable.Text62();
    }
    public static string? Diagnostic => _embedded.Diagnostic;
    /// <summary>
    /// The identity combines the module version id, which changes with each build of this assembly,
    /// the embedded flavour and email, and the current LicenseState text. A record's ToString
    /// includes the nested certificate's fields, so loading a different licence changes the hash.
    /// </summary>
    public static string CacheIdentity => Helpers.Sha256Hex(System.Text.Encoding.UTF8.GetBytes(
        typeof(ReportsProductInfo).Assembly.ManifestModule.ModuleVersionId.ToString()
        + StringTable.Text767() + _embedded.Flavor + StringTable.Text767() + _embedded.Email + StringTable.Text767()
        + Volatile.Read(ref _cached)?.ToString()));
    public static void LoadLicense(string path)
    {
        // The explicit, certificate-less state is stored first. If reading or verification then
        // throws, the engine is left unlicensed instead of keeping an earlier certificate or
        // falling back to the embedded flavour.
        Volatile.Write(ref _cached, new LicenseState(true, null));
        if (!IsDesktopDistribution)
            throw new InvalidOperationException(StringTable.Text768());
        var bytes = ReadLimited(path);
        var certificate = LicenseParser.VerifyLicense(bytes);
        Volatile.Write(ref _cached, new LicenseState(true, certificate));
    }
    public static string ProductLicensePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        StringTable.Text769(), StringTable.Text148(), StringTable.Text770());
    public static void InstallLicense(string path)
    {
        if (!IsDesktopDistribution)
            throw new InvalidOperationException(StringTable.Text768());
        var bytes = ReadLimited(path);
        // Verification happens before anything is written, so an invalid file never replaces the
        // installed licence. The result is discarded because LoadLicense verifies the installed
        // copy again.
        LicenseParser.VerifyLicense(bytes);
        var target = ProductLicensePath;
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        // A unique temporary name in the target's directory means the target is only replaced by a
        // file that has already been fully written.
        var temporary = target + StringTable.Text2()
            + Guid.NewGuid().ToString(StringTable.Text3()) + StringTable.Text4();
        try
        {
            File.WriteAllBytes(temporary, bytes);
            if (File.Exists(target))
                File.Replace(temporary, target, null);
            else
                File.Move(temporary, target);
        }
        finally
        {
            // This runs whether the write or the swap succeeded or threw. After a successful
            // Replace or Move the temporary file no longer exists, so this only removes leftovers.
            if (File.Exists(temporary))
                File.Delete(temporary);
        }
        // Reloading from the installed path is what updates _cached.
        LoadLicense(target);
    }
    private static byte[] ReadLimited(string path)
    {
        using var stream = File.OpenRead(path);
        // Length is checked before copying so large files are rejected cheaply. The copied length
        // is checked again in case the file grew between the two reads.
        if (stream.Length > MaximumEnvelopeBytes)
            throw new InvalidDataException(StringTable.Text771());
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        if (memory.Length > MaximumEnvelopeBytes)
            throw new InvalidDataException(StringTable.Text771());
        return memory.ToArray();
    }
    private static LicenseState ValidateCurrent()
    {
        if (!IsDesktopDistribution) return new(false, null);
        try
        {
            var environmentPath = Environment.GetEnvironmentVariable(StringTable.Text772());
            var hasEnvironmentPath = !string.IsNullOrEmpty(environmentPath);
            // A path from the environment variable wins outright. Otherwise a licence next to a
            // marker file above the application base is preferred over ProductLicensePath.
            var path = hasEnvironmentPath
                ? environmentPath!
                : LocateProviderRootLicense() ?? ProductLicensePath;
            // With no file at the default locations the state is not explicit, so the embedded
            // flavour decides. A missing environment path instead throws inside the try and ends
            // unlicensed.
            if (!hasEnvironmentPath && !File.Exists(path)) return new(false, null);
            return new(true, LicenseParser.VerifyLicense(ReadLimited(path)));
        }
        catch
        {
            // Any failure, including a bad signature or an unreadable file, yields an explicit
            // state with no certificate, which IsLicensed reports as unlicensed.
            return new(true, null);
        }
    }
    private static string? LocateProviderRootLicense()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        // The loop checks the base directory and at most 11 ancestors, and stops early at the
        // filesystem root when Parent becomes null.
        for (var depth = 0; directory is not null && depth < 12; depth++, directory = directory.Parent)
        {
            // The first directory holding the marker file decides. Its licence file is returned if
            // present; otherwise the search ends with null instead of climbing further.
            if (!File.Exists(Path.Combine(directory.FullName, StringTable.Text773()))) continue;
            var candidate = Path.Combine(directory.FullName, StringTable.Text770());
            return File.Exists(candidate) ? candidate : null;
        }
        return null;
    }
    private sealed record ProductInfoRecord(string Flavor, string Email, string? Diagnostic);
    private sealed record LicenseState(bool Explicit, LicenseParser.LicenseRecord? Certificate);
    /// <summary>
    /// Static initialisers run in text order, so _embedded is built before ValidateCurrent fills
    /// _cached. ValidateCurrent does not read _embedded.
    /// </summary>
    private static readonly ProductInfoRecord _embedded = GetEmbedded();
    private static LicenseState _cached = ValidateCurrent();
    private static ProductInfoRecord GetEmbedded()
    {
        if (!IsDesktopDistribution)
            return new(StringTable.Text774(), StringTable.Text62(), null);
        var assembly = typeof(ReportsProductInfo).Assembly;
        // Names are first matched ignoring case, so a resource whose name differs only in casing
        // ends in the diagnostic record instead of being treated as absent.
        var names = assembly.GetManifestResourceNames().Where(name => name.Equals(
            StringTable.Text776(), StringComparison.OrdinalIgnoreCase)).ToArray();
        // When there is no such resource at all, the result is the Text775 flavour without a
        // diagnostic.
        if (names.Length == 0) return new(StringTable.Text775(), StringTable.Text62(), null);
        try
        {
            if (names.Length != 1 || names[0] != StringTable.Text776())
                throw new InvalidDataException();
            using var stream = assembly.GetManifestResourceStream(StringTable.Text776())
                ?? throw new InvalidDataException();
            using var document = JsonDocument.Parse(stream);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw new InvalidDataException();
            var properties = document.RootElement.EnumerateObject().ToArray();
            // The object must hold exactly the three known property names, each once, so extra or
            // repeated fields are rejected.
            if (properties.Length != 3 || properties.Select(property => property.Name).Distinct(
                System.StringComparer.Ordinal).Count() != 3 || properties.Any(property =>
                !(property.Name == StringTable.Text777()
                    || property.Name == StringTable.Text778() || property.Name == StringTable.Text779())))
                throw new InvalidDataException();
            if (document.RootElement.GetProperty(StringTable.Text777()).GetInt32() != 1)
                throw new InvalidDataException();
            var flavor = document.RootElement.GetProperty(StringTable.Text778()).GetString();
            var email = document.RootElement.GetProperty(StringTable.Text779()).GetString()
                ?? throw new InvalidDataException();
            // Only two shapes are accepted. One is the Text775 flavour with an empty email. The
            // other is the Text766 flavour with an email of 1 to 320 characters, no surrounding
            // whitespace, and a parsed Address equal to it ignoring case.
            if (flavor == StringTable.Text775() && email.Length == 0)
                return new(StringTable.Text775(), StringTable.Text62(), null);
            if (flavor == StringTable.Text766() && email.Length is > 0 and <= MaximumEmailLength && email.Trim() == email
                && Helpers.TryParseEmail(email, out var canonical) && canonical.Address.Equals(email, StringComparison.OrdinalIgnoreCase))
                return new(StringTable.Text766(), email, null);
        }
        catch (Exception exception) when (exception is JsonException or InvalidDataException
            or InvalidOperationException or FormatException or KeyNotFoundException or IOException) { }
        // Any other content, and any of the listed exceptions, ends here with the Text775 flavour
        // and StringTable.Text780() as Diagnostic.
        return new(StringTable.Text775(), StringTable.Text62(), StringTable.Text780());
    }
}
