/*
 * Verifies a signed licence envelope and turns its payload into a LicenseRecord. VerifyLicense
 * reads the outer JSON and checks its version and format fields. It then decodes the Base64
 * payload and checks its RSA SHA-256 PKCS#1 signature before the payload itself is parsed. The
 * payload's fields are then validated one group at a time. Each explicit check throws
 * InvalidDataException, while errors raised by the JSON, Base64 and crypto APIs reach the caller
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using App.Text;

namespace Buffers;

internal static class LicenseParser
{
    /// <summary>
    /// The size caps are checked before parsing and before any signature work. 262144 bytes is 256
    /// KiB for the whole envelope, and the decoded payload may be at most half of that.
    /// </summary>
    private const int MaximumEnvelopeBytes = 262144;
    private const int MaximumPayloadBytes = 131072;
    /// <summary>
    /// Quantity must lie in 1..999, and the product list must hold exactly that many distinct
    /// entries.
    /// </summary>
    private const int MaximumQuantity = 999;
    private const int MaximumEmailLength = 254;
    internal const string PublicModulus =
        "lxgpMXTJgwhU6SHJO9nts8FKes1ECQT/azWeaQ7CR7bACGuY8Oog7AqjvTwxsFeW" +
        "/L1STIWfssE2c+gzA5hKhrjIagws8hB5bihiqx1Y3IRDT/KDjTmihnitq5aSLfHT" +
        "TgWMrANJARtwYuZZUtzpYqDv/Wh0emCp1zHSFHZwYVcTQ7t8WllPHxPmFfgRuraU" +
        "TBdw4L0JBrXu/LSw1T1WoUx8f+f8+w4/6FSIQR06H7tRUwwfbVsLKB4BW/ACReu/" +
        "QaA9jczfPo/nrmSbTIaU/8JSNqgg5+khFE/a24Lnf9Z+dDCFHLdFJm8VdVrIN5kF" +
        "CAKt+17sAERg7TqOrg239w==";
    /// <summary>
    /// When testParameters is given it replaces the built-in public key, so tests can sign
    /// envelopes with their own RSA key. That key must still be at least 2048 bits.
    /// </summary>
    internal static LicenseRecord VerifyLicense(byte[] envelopeBytes, RSAParameters? testParameters = null)
    {
        if (envelopeBytes.Length > MaximumEnvelopeBytes)
            throw new InvalidDataException(StringTable.Text771());
        using var document = JsonDocument.Parse(envelopeBytes);
        var root = document.RootElement;
        // Only the top-level property names are checked here; nested objects are not scanned.
        EnsureUniqueNames(root);
        if (root.GetProperty(StringTable.Text781()).GetInt32() != 1
            || RequiredString(root, StringTable.Text782())
            != StringTable.Text783())
            throw new InvalidDataException(StringTable.Text784());
        // The signature covers the exact decoded payload bytes, so the payload is parsed only
        // after verification and any change to those bytes fails the check.
        var payloadBytes = Convert.FromBase64String(RequiredString(root, StringTable.Text785()));
        if (payloadBytes.Length > MaximumPayloadBytes)
            throw new InvalidDataException(StringTable.Text786());
        using var rsa = RSA.Create();
        // Exponent [1, 0, 1] is the big-endian encoding of 65537.
        rsa.ImportParameters(testParameters ?? new RSAParameters {
            Modulus = Convert.FromBase64String(StringTable.Text787()),
            Exponent = [1, 0, 1] });
        if (rsa.KeySize < 2048 || !rsa.VerifyData(payloadBytes,
            Convert.FromBase64String(RequiredString(root, StringTable.Text788())),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            throw new InvalidDataException(StringTable.Text789());
        // Duplicate field names are ambiguous in JSON. Reject them rather than
        // letting a signed payload's last occurrence silently win.
        using var payload = JsonDocument.Parse(payloadBytes);
        var object_ = payload.RootElement;
        EnsureUniqueNames(object_);
        if (object_.GetProperty(StringTable.Text781()).GetInt32() != 1
            || RequiredString(object_, StringTable.Text790())
            != StringTable.Text791())
            throw new InvalidDataException(StringTable.Text792());
        var kind = RequiredString(object_, StringTable.Text59());
        var licenseId = RequiredString(object_, StringTable.Text793());
        if (kind != StringTable.Text794()
            || !Guid.TryParseExact(licenseId, StringTable.Text795(), out _)
            || !Guid.TryParseExact(RequiredString(
                object_, StringTable.Text796()), StringTable.Text795(), out _))
            throw new InvalidDataException(StringTable.Text797());
        // GetInt32 throws instead of returning a value when the field is not a number or does not
        // fit an int.
        var quantity = object_.GetProperty(StringTable.Text798()).GetInt32();
        // A null array item becomes StringTable.Text62() instead of null, and it then has to pass
        // the GUID parse below like any other item.
        var products = object_.GetProperty(StringTable.Text799()).EnumerateArray()
            .Select(static item => item.GetString() ?? StringTable.Text62()).ToArray();
        // Distinctness ignores letter case. For quantity 3 with items a, A and b, where a and A
        // differ only in case, Distinct yields 2, so the record is rejected.
        if (quantity is < 1 or > MaximumQuantity || products.Length != quantity
            || products.Any(static item => !Guid.TryParseExact(item, StringTable.Text795(), out _))
            || products.Distinct(StringComparer.OrdinalIgnoreCase).Count() != quantity)
            throw new InvalidDataException(StringTable.Text800());
        // The second array must match _productIds exactly, with the same items in the same order
        // and the same count.
        if (!object_.GetProperty(StringTable.Text801()).EnumerateArray()
            .Select(static item => item.GetString()).SequenceEqual(_productIds))
            throw new InvalidDataException(StringTable.Text802());
        if (!DateTimeOffset.TryParseExact(
            RequiredString(object_, StringTable.Text803()), StringTable.Text804(),
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,
            out _)) throw new InvalidDataException(StringTable.Text805());
        var email = RequiredString(object_, StringTable.Text806());
        // Line breaks are rejected up front. The address must also come back from
        // Helpers.TryParseEmail with its Address ordinally equal to the input, so any rewriting by
        // the parser rejects the licence.
        if (email.Length > MaximumEmailLength || email.Contains('\r') || email.Contains('\n')
            || !Helpers.TryParseEmail(email, out var address) || address.Address != email)
            throw new InvalidDataException(StringTable.Text807());
        // Only kind, email, licence id and quantity are returned; the other payload fields are
        // checked but not kept.
        return new(kind, email, licenseId, quantity);
    }
    /// <summary>
    /// A missing property throws KeyNotFoundException from GetProperty, a JSON null gives
    /// InvalidDataException, and a non-string value throws from GetString.
    /// </summary>
    private static string RequiredString(JsonElement element, string name)
        => element.GetProperty(name).GetString() ?? throw new InvalidDataException(StringTable.Text808());
    private static void EnsureUniqueNames(JsonElement element)
    {
        // Ordinal comparison means that names differing only in letter case count as different.
        var names = element.EnumerateObject().Select(static property => property.Name).ToArray();
        if (names.Distinct(StringComparer.Ordinal).Count() != names.Length)
            throw new InvalidDataException(StringTable.Text809());
    }
    private static readonly string[] _productIds = [StringTable.Text810(),
        StringTable.Text811(), StringTable.Text812(),
        StringTable.Text813(), StringTable.Text814(),
        StringTable.Text815()];
    /// <summary>
    /// A type-safe licence record.
    /// </summary>
    internal sealed record LicenseRecord(string Kind, string Email, string LicenseId, int Quantity);
}
