using System.Globalization;
using System.Text.RegularExpressions;
using App.Text;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Maui.Engine.Editing;

/// <summary>
/// Describes the result of validating designer input.
/// </summary>
public readonly record struct DesignerValidationResult(bool IsValid, string Message)
{
    /// <summary>
    /// Represents valid input.
    /// </summary>
    public static DesignerValidationResult Valid => new(true, string.Empty);

    /// <summary>
    /// Creates an invalid result.
    /// </summary>
    /// <param name="message">The user-facing error message.</param>
    /// <returns>An invalid validation result.</returns>
    public static DesignerValidationResult Invalid(string message) => new(false, message);
}

/// <summary>
/// Validates untrusted input that can enter the document through designer editors.
/// </summary>
public static class DesignerInputValidator
{
    private static readonly Regex HexColorPattern = new("^#(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8})$", RegexOptions.Compiled);
    private static readonly HashSet<string> NamedColors = new(
        [
            StringTable.NamedColor1(), StringTable.NamedColor2(), StringTable.NamedColor3(), StringTable.NamedColor4(),
            StringTable.NamedColor5(), StringTable.NamedColor6(), StringTable.NamedColor7(), StringTable.NamedColor8()
        ],
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Validates an object name against the 128-character limit and document-wide uniqueness.
    /// </summary>
    /// <param name="document">The document containing the current object.</param>
    /// <param name="current">The object whose name is being changed.</param>
    /// <param name="value">The proposed name.</param>
    /// <returns>The validation result.</returns>
    public static DesignerValidationResult ObjectName(ReportDocument document, ReportObject current, string? value)
    {
        // Names are trimmed before every check, so a name made only of spaces counts as empty and
        // leading or trailing spaces cannot get round the uniqueness check.
        var name = value?.Trim() ?? string.Empty;
        if (name.Length == 0)
        {
            return DesignerValidationResult.Invalid("Provide an object name.");
        }

        if (name.Length > 128)
        {
            return DesignerValidationResult.Invalid("Object names cannot exceed 128 characters.");
        }

        // The object being renamed is excluded by reference, so keeping its own name or changing
        // only its case is accepted. Other names are compared without regard to case.
        if (document.Objects.Any(item => !ReferenceEquals(item, current)
                                         && string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            return DesignerValidationResult.Invalid($"The name '{name}' is already in use.");
        }

        return DesignerValidationResult.Valid;
    }

    /// <summary>
    /// Validates and parses a culture-aware or invariant finite number.
    /// </summary>
    public static DesignerValidationResult Number(string? text, out double value)
    {
        // The current culture is tried first, so "1,5" is 1.5 where the comma is the decimal
        // separator. The invariant culture is the fallback. Infinity and NaN are rejected even
        // when they parse.
        if ((!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
             && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            || !double.IsFinite(value))
        {
            return DesignerValidationResult.Invalid("Enter a valid number.");
        }

        return DesignerValidationResult.Valid;
    }

    /// <summary>
    /// Validates that a number is finite and within an optional inclusive range.
    /// </summary>
    public static DesignerValidationResult Range(double value, double? minimum = null, double? maximum = null)
    {
        if (!double.IsFinite(value))
        {
            return DesignerValidationResult.Invalid("Enter a valid number.");
        }

        // This first check can only pass when the value is below minimum and above maximum at
        // once, which needs an inverted range (minimum > maximum).
        if (minimum is not null && value < minimum && maximum is not null && value > maximum)
        {
            return DesignerValidationResult.Invalid($"Enter a value from {minimum} through {maximum}.");
        }

        if (minimum is not null && value < minimum)
        {
            return DesignerValidationResult.Invalid($"The value must be at least {minimum}.");
        }

        if (maximum is not null && value > maximum)
        {
            return DesignerValidationResult.Invalid($"The value cannot exceed {maximum}.");
        }

        return DesignerValidationResult.Valid;
    }

    /// <summary>
    /// Validates #RRGGBB/#AARRGGBB notation or a named color.
    /// </summary>
    public static DesignerValidationResult Color(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return DesignerValidationResult.Invalid("Enter a color.");
        }

        var trimmed = value.Trim();
        // Named colors match without regard to case; hex must be 6 or 8 digits with a leading '#'.
        return HexColorPattern.IsMatch(trimmed) || NamedColors.Contains(trimmed)
            ? DesignerValidationResult.Valid
            : DesignerValidationResult.Invalid("Enter a #RRGGBB, #AARRGGBB, or CSS color name.");
    }

    /// <summary>
    /// Validates an embedded or external image source.
    /// </summary>
    public static DesignerValidationResult ImageSource(string? path, string? base64)
    {
        if (string.IsNullOrWhiteSpace(path) && string.IsNullOrWhiteSpace(base64))
        {
            return DesignerValidationResult.Valid;
        }

        // An existing file path is accepted without looking at its contents; relative paths
        // resolve against the working directory.
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
        {
            return DesignerValidationResult.Valid;
        }

        if (!string.IsNullOrWhiteSpace(base64))
        {
            try
            {
                // Whitespace is stripped before decoding so wrapped Base64 text is accepted. The
                // decoded bytes are thrown away, because only the format is checked.
                _ = Convert.FromBase64String(new string(base64.Where(character => !char.IsWhiteSpace(character)).ToArray()));
                return DesignerValidationResult.Valid;
            }
            catch (FormatException)
            {
            }
        }

        return DesignerValidationResult.Invalid("Select an existing image file or embedded image data.");
    }

    /// <summary>
    /// Validates a Data Matrix size entry.
    /// </summary>
    public static DesignerValidationResult DataMatrixSize(string? value)
    {
        // The value from StringTable.Text129() is accepted on its own, compared without regard to
        // case, before the pattern check.
        if (string.Equals(value, StringTable.Text129(), StringComparison.OrdinalIgnoreCase))
        {
            return DesignerValidationResult.Valid;
        }

        if (!string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value, StringTable.DataMatrixSizePattern()))
        {
            return DesignerValidationResult.Valid;
        }

        return DesignerValidationResult.Invalid(StringTable.DataMatrixSizeHelp());
    }
}
