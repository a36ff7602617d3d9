/*
 * Rewrites selected string properties of a report object's JSON in place so they match the fixed
 * value sets the report engine accepts. The entry point first reads the object's numeric kind, an
 * optional integer alignment and a display name. It then runs every rule in the static Rules
 * table, in order, against those properties. Each rule decides from kind and alignment whether it
 * applies, then exact-matches, case-corrects or falls back the property's value. Callers get back
 * a message for each fallback and, through the ref flag, learn whether anything was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Pelrira.Reports.Maui.Engine.Core;
using StringTable = App.Text.StringTable;

namespace ReportImages;

/// <summary>
/// Checks the enum-shaped string properties of a report object against the values allowed
/// for its kind. A value that differs only in case is rewritten to the allowed spelling;
/// any other unknown value is replaced by the rule's fallback, when the rule has one.
/// </summary>
internal static class ReportJsonNormalizer
{
    /// <summary>
    /// The set uses ordinal, case-sensitive comparison, so Contains accepts only exact spellings;
    /// case-insensitive matching is done separately in NormalizeObject.
    /// </summary>
    private static HashSet<string> Set(params string[] values)
    {
        return new HashSet<string>(values, StringComparer.Ordinal);
    }

    /// <summary>
    /// Returns true for the kind's zero value and for ArtText; only kind decides the result.
    /// </summary>
    private static bool IsTextKind(ReportObjectKind kind, int? alignment)
    {
        return kind == default || kind == ReportObjectKind.ArtText;
    }

    private static bool IsImage(ReportObjectKind kind, int? alignment)
    {
        return kind == ReportObjectKind.Image;
    }

    /// <summary>
    /// Convenience overload for callers that need only the messages; the change flag is discarded.
    /// </summary>
    internal static List<string> NormalizeObject(JsonObject obj)
    {
        var changed = false;
        return NormalizeObject(obj, ref changed);
    }

    /// <summary>Normalizes <paramref name="obj"/> in place and returns one message per fallback used.</summary>
    internal static List<string> NormalizeObject(JsonObject obj, ref bool changed)
    {
        var messages = new List<string>();

        // Without an integer kind that is a defined ReportObjectKind, no rule can be chosen, so
        // the object is left untouched and the list comes back empty.
        if (obj[StringTable.Text59()] is not JsonValue kindValue
            || kindValue.GetValueKind() != JsonValueKind.Number
            || !kindValue.TryGetValue<int>(out var kindNumber)
            || !Enum.IsDefined(typeof(ReportObjectKind), kindNumber))
        {
            return messages;
        }

        var kind = (ReportObjectKind)kindNumber;

        // Alignment is null when the property is absent or not an integer; only the rule that
        // tests for alignment 14 reads it.
        int? alignment = obj[StringTable.Text60()] is JsonValue alignValue
            && alignValue.GetValueKind() == JsonValueKind.Number
            && alignValue.TryGetValue<int>(out var alignNumber)
                ? alignNumber
                : null;

        // The name appears only in fallback messages; a missing or non-string name uses a fixed
        // table string instead.
        var name = obj[StringTable.Text61()] is JsonValue nameValue && nameValue.TryGetValue<string>(out var text)
            ? text
            : StringTable.Text62();

        foreach (var rule in Rules)
        {
            if (!rule.Applies(kind, alignment))
            {
                continue;
            }

            // A property that is absent or not a JSON string is skipped; the rule never adds a
            // missing property.
            if (obj[rule.Property] is not JsonValue value
                || value.GetValueKind() != JsonValueKind.String
                || !value.TryGetValue<string>(out var written))
            {
                continue;
            }

            // This case-insensitive rewrite is checked before the allowed-set test, and it sets
            // the flag without adding a message.
            if (rule.Property == StringTable.Text63() && string.Equals(written, StringTable.Text64(), StringComparison.OrdinalIgnoreCase))
            {
                obj[rule.Property] = StringTable.Text65();
                changed = true;
            }
            else if (!rule.Allowed.Contains(written))
            {
                // For the Text63 property, case correction is skipped, so any value that is not an
                // exact match goes straight to the fallback. For other properties, the first
                // allowed value equal ignoring case is used. For instance, were "Abc" allowed,
                // "aBC" would become "Abc".
                var resolved = rule.Property == StringTable.Text63()
                    ? null
                    : rule.Allowed.FirstOrDefault(allowed => string.Equals(allowed, written, StringComparison.OrdinalIgnoreCase));

                if (resolved is not null)
                {
                    obj[rule.Property] = resolved;
                    changed = true;
                }
                else if (rule.Fallback is not null)
                {
                    obj[rule.Property] = rule.Fallback;
                    changed = true;
                    // This builds one message naming the object, the property, the rejected value
                    // and its replacement.
                    messages.Add($"{StringTable.Text66()}{name}{StringTable.Text67()}{rule.Property}{StringTable.Text68()}{written}{StringTable.Text69()}{rule.Fallback}{StringTable.Text70()}");
                }
            }
        }

        return messages;
    }

    /// <summary>
    /// Rules run in array order, and each one reads and writes only its own property. The last four
    /// rules have a null fallback, so they only correct case.
    /// </summary>
    private static readonly NormalizationRule[] Rules =
    {
        new NormalizationRule(StringTable.Text71(), IsTextKind,
            Set(StringTable.Text72(), StringTable.Text64(), StringTable.Text73(), StringTable.Text74()),
            StringTable.Text72()),
        new NormalizationRule(StringTable.Text63(), IsTextKind,
            Set(StringTable.Text75(), StringTable.Text65(), StringTable.Text76()),
            StringTable.Text75()),
        new NormalizationRule(StringTable.Text77(), IsImage,
            Set(StringTable.Text78(), StringTable.Text79(), StringTable.Text80()),
            StringTable.Text80()),
        new NormalizationRule(StringTable.Text81(), IsImage,
            Set(StringTable.Text82(), StringTable.Text83(), StringTable.Text64(), StringTable.Text84(), StringTable.Text85(),
                StringTable.Text86(), StringTable.Text87(), StringTable.Text88(), StringTable.Text89(), StringTable.Text90()),
            StringTable.Text82()),
        new NormalizationRule(StringTable.Text91(), IsImage,
            Set(StringTable.Text92(), StringTable.Text93(), StringTable.Text94(), StringTable.Text95(), StringTable.Text96(),
                StringTable.Text97(), StringTable.Text98(), StringTable.Text99(), StringTable.Text100(), StringTable.Text101(),
                StringTable.Text102(), StringTable.Text103(), StringTable.Text104(), StringTable.Text105(), StringTable.Text106()),
            StringTable.Text92()),
        new NormalizationRule(StringTable.Text107(), (_, _) => true,
            Set(StringTable.Text108(), StringTable.Text109(), StringTable.Text110(), StringTable.Text111(), StringTable.Text112(),
                StringTable.Text113(), StringTable.Text114()),
            StringTable.Text108()),
        new NormalizationRule(StringTable.Text115(), (_, _) => true,
            Set(StringTable.Text116(), StringTable.Text114()),
            StringTable.Text116()),
        new NormalizationRule(StringTable.Text117(), (kind, alignment) => kind == ReportObjectKind.Barcode && alignment == 14,
            Set(StringTable.Text118(), StringTable.Text119(), StringTable.Text120(), StringTable.Text121()),
            StringTable.Text119()),
        new NormalizationRule(StringTable.Text122(), (kind, _) => kind == ReportObjectKind.Barcode,
            Set(StringTable.Text79(), StringTable.Text123()),
            null),
        new NormalizationRule(StringTable.Text124(), (kind, _) => kind == ReportObjectKind.Barcode,
            Set(StringTable.Text125(), StringTable.Text126(), StringTable.Text127(), StringTable.Text88()),
            null),
        new NormalizationRule(StringTable.Text128(), (kind, _) => kind == ReportObjectKind.Barcode,
            Set(StringTable.Text129(), StringTable.Text130(), StringTable.Text131(), StringTable.Text132()),
            null),
        new NormalizationRule(StringTable.Text43(), (_, _) => true,
            Set(StringTable.Text92(), StringTable.Text108(), StringTable.Text44()),
            null),
    };

    /// <summary>
    /// Applies receives the object's kind and alignment. Allowed must be an ordinal set built by
    /// Set for the exact-match test to hold.
    /// </summary>
    private sealed record NormalizationRule(string Property, Func<ReportObjectKind, int?, bool> Applies, HashSet<string> Allowed, string? Fallback);
}
