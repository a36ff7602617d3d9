/*
 * Builds the metadata the property inspector shows for report objects and converts values to and
 * from inspector text. Each property descriptor is wrapped with a display name, a category, a
 * description and editor attributes chosen by the property's name and type. The category and the
 * display text depend on IsEnglish, which picks between two parallel lookup tables. Colour strings
 * are turned into WPF brushes with a fallback, and a translucent hatch brush is derived from an
 * item's fill and hatch density. Static zoom steps and cached cursors for the window are also
 * declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Globalization;
using Localization;
using Pelrira.Reports.Maui.Engine;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Wpf.Windows;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Sorted ascending from 0.25 to 4.0, with 1.0 (actual size) at index 6.
    /// </summary>
    private static readonly double[] ZoomLevels = [0.25, 0.50, 0.67, 0.75, 0.85, 0.90, 1.0, 1.1, 1.25, 1.50, 2.0, 3.0, 4.0];
    /// <summary>
    /// Static, so every window shares this one save service instance.
    /// </summary>
    private static readonly DesignerSaveService DefaultSaveService = new();
    /// <summary>
    /// Cached references to the system cursors; RotationCursor is built once by
    /// CreateRotationCursor when the type is initialized.
    /// </summary>
    private static readonly Cursor ThemeArrow = Cursors.Arrow;
    private static readonly Cursor ThemeCross = Cursors.Cross;
    private static readonly Cursor ThemeSizeWE = Cursors.SizeWE;
    private static readonly Cursor ThemeSizeNS = Cursors.SizeNS;
    private static readonly Cursor ThemeSizeNWSE = Cursors.SizeNWSE;
    private static readonly Cursor ThemeSizeNESW = Cursors.SizeNESW;
    private static readonly Cursor RotationCursor = CreateRotationCursor();

    /// <summary>
    /// Maps a property name to its inspector category label. The switch arms are tried top to
    /// bottom and the first match wins, so a name that fits both an exact arm and a later prefix
    /// arm takes the earlier one. Unmatched names get a catch-all label.
    /// </summary>
    private string PropertyCategory(string name)
    {
        if (IsEnglish)
        {
            // The English table tests the same names in the same order as the localized table
            // below, and only the returned labels differ, so adding a property means editing both
            // tables.
            return name switch
            {
                _ when name == StringTable.GetString224() || name == StringTable.GetString225() || name == StringTable.GetString226() ||
                       name == StringTable.GetString227() || name == StringTable.GetString230() || name == StringTable.GetString228() => StringTable.GetString423(),
                _ when name == StringTable.GetString229() || name == StringTable.GetString233() || name == StringTable.GetString231() ||
                       name == StringTable.GetString232() => StringTable.GetString424(),
                _ when name == StringTable.GetString235() || name == StringTable.GetString234() || name == StringTable.GetString236() ||
                       name == StringTable.GetString237() || name == StringTable.GetString238() || name == StringTable.GetString240() => StringTable.GetString425(),
                _ when name.StartsWith(StringTable.GetString196(), StringComparison.Ordinal) => StringTable.GetString426(),
                _ when name == StringTable.GetString248() || name == StringTable.GetString239() => StringTable.GetString427(),
                _ when name == StringTable.GetString250() || name == StringTable.GetString251() || name == StringTable.GetString254() ||
                       name == StringTable.GetString255() => StringTable.GetString428(),
                "X" or "Y" => StringTable.GetString429(),
                _ when name == StringTable.GetString253() || name == StringTable.GetString252() || name == StringTable.GetString222() => StringTable.GetString429(),
                _ when name.StartsWith(StringTable.GetString430(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString261(), StringComparison.Ordinal) ||
                       name == StringTable.GetString273() || name == StringTable.GetString274() => StringTable.GetString261(),
                _ when name.StartsWith(StringTable.GetString294(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString295(), StringComparison.Ordinal) => StringTable.GetString294(),
                _ when name.StartsWith(StringTable.GetString299(), StringComparison.Ordinal) => StringTable.GetString299(),
                _ when name.StartsWith(StringTable.GetString431(), StringComparison.Ordinal) => StringTable.GetString431(),
                _ when name.StartsWith(StringTable.GetString302(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString300(), StringComparison.Ordinal) => StringTable.GetString432(),
                _ => StringTable.GetString433()
            };
        }

        // The localized table has the same arm order as the English one, so a name lands in the
        // matching group in either language.
        var category = name switch
        {
            _ when name == StringTable.GetString224() || name == StringTable.GetString225() || name == StringTable.GetString226() ||
                   name == StringTable.GetString227() || name == StringTable.GetString230() || name == StringTable.GetString228() => StringTable.GetString434(),
            _ when name == StringTable.GetString229() || name == StringTable.GetString233() || name == StringTable.GetString231() ||
                   name == StringTable.GetString232() => StringTable.GetString435(),
            _ when name == StringTable.GetString235() || name == StringTable.GetString234() || name == StringTable.GetString236() ||
                   name == StringTable.GetString237() || name == StringTable.GetString238() || name == StringTable.GetString240() => StringTable.GetString436(),
            _ when name.StartsWith(StringTable.GetString196(), StringComparison.Ordinal) => StringTable.GetString437(),
            _ when name == StringTable.GetString248() || name == StringTable.GetString239() => StringTable.GetString438(),
            _ when name == StringTable.GetString250() || name == StringTable.GetString251() || name == StringTable.GetString254() ||
                   name == StringTable.GetString255() => StringTable.GetString439(),
            "X" or "Y" => StringTable.GetString212(),
            _ when name == StringTable.GetString253() || name == StringTable.GetString252() || name == StringTable.GetString222() => StringTable.GetString212(),
            _ when name.StartsWith(StringTable.GetString430(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString261(), StringComparison.Ordinal) ||
                   name == StringTable.GetString273() || name == StringTable.GetString274() => StringTable.GetString405(),
            _ when name.StartsWith(StringTable.GetString294(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString295(), StringComparison.Ordinal) => StringTable.GetString407(),
            _ when name.StartsWith(StringTable.GetString299(), StringComparison.Ordinal) => StringTable.GetString406(),
            _ when name.StartsWith(StringTable.GetString431(), StringComparison.Ordinal) => StringTable.GetString440(),
            _ when name.StartsWith(StringTable.GetString302(), StringComparison.Ordinal) || name.StartsWith(StringTable.GetString300(), StringComparison.Ordinal) => StringTable.GetString441(),
            _ => StringTable.GetString442()
        };
        return category;
    }

    /// <summary>
    /// Collects editor attributes by type and name, then wraps the descriptor with a display name,
    /// a category and a description. Attributes from the independent checks stack, so one property
    /// can receive several of them.
    /// </summary>
    private PropertyDescriptor CreateInspectorDescriptor(PropertyDescriptor descriptor)
    {
        var attributes = new List<Attribute>();
        // Unwraps Nullable so that a double? property gets the same number format as a double.
        var type = Nullable.GetUnderlyingType(descriptor.PropertyType) ?? descriptor.PropertyType;
        if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
            attributes.Add(new PropertyTools.DataAnnotations.FormatStringAttribute(StringTable.GetString185()));
        // The choices are cast to object because the attribute takes an object array; an empty
        // list adds no attribute.
        var choices = PropertyInspectorSchema.Choices(descriptor.Name);
        if (choices.Count > 0)
            attributes.Add(new PropertyChoicesAttribute(choices.Cast<object>().ToArray()));
        // This is an else-if chain, so at most one NumericRangeAttribute is added per property,
        // and the first matching name group decides its arguments.
        if (descriptor.Name == StringTable.GetString252() || descriptor.Name == StringTable.GetString253())
            attributes.Add(new NumericRangeAttribute(0.1, double.MaxValue, 0.1));
        else if (descriptor.Name == StringTable.GetString226() || descriptor.Name == StringTable.GetString228() || descriptor.Name == StringTable.GetString263())
            attributes.Add(new NumericRangeAttribute(1, double.MaxValue, 1));
        else if (descriptor.Name == StringTable.GetString229())
            attributes.Add(new NumericRangeAttribute(0.01, double.MaxValue, 0.1));
        else if (descriptor.Name == StringTable.GetString291() || descriptor.Name == StringTable.GetString259() || descriptor.Name == StringTable.GetString260())
            attributes.Add(new NumericRangeAttribute(0, double.MaxValue, 1));
        // These checks are independent of the range chain, so a property can get a range and a
        // text, font, colour or file attribute together.
        if (descriptor.Name == StringTable.GetString261() || descriptor.Name == StringTable.GetString275() || descriptor.Name == StringTable.GetString288())
            attributes.Add(new MultilineTextAttribute());
        // Any name that contains this text gets a font editor, and one further exact name does
        // too.
        if (descriptor.Name.Contains(StringTable.GetString262(), StringComparison.Ordinal) || descriptor.Name == StringTable.GetString237())
            attributes.Add(new FontFamilyAttribute());
        // Matches on a suffix, so every property whose name ends this way gets the colour editor.
        if (descriptor.Name.EndsWith(StringTable.GetString443(), StringComparison.Ordinal))
            attributes.Add(new ColorStringAttribute());
        if (descriptor.Name.EndsWith(StringTable.GetString444(), StringComparison.Ordinal))
            attributes.Add(new FilePathAttribute(StringTable.GetString445()));
        // One property gets its display text from Localized with two arguments. Otherwise English
        // uses the raw property name, and other languages ask LegacyPropertyLocalization.
        var display = descriptor.Name == StringTable.GetString251() ? Localized(StringTable.GetString446(), StringTable.GetString251()) :
            IsEnglish ? descriptor.Name : LegacyPropertyLocalization.DisplayName(descriptor.Name);
        // The description is assembled around the display text, with different wording and word
        // order for English and for other languages.
        var description = IsEnglish ? StringTable.GetString448() + display + StringTable.GetString449() : display + StringTable.GetString447();
        // The category is looked up from the original property name, not from the display text, so
        // localization does not change the grouping.
        return new PropertyMetadataDescriptor(descriptor,
            display,
            PropertyCategory(descriptor.Name),
            description,
            attributes.ToArray());
    }

    /// <summary>
    /// The double arm comes before the IFormattable arm, so doubles use the same format string that
    /// CreateInspectorDescriptor gives floating-point properties. Other formattable values use
    /// their default format in the current culture, and a null ToString result falls back to the
    /// null text.
    /// </summary>
    private static string FormatProperty(object? value) => value switch
    {
        null => StringTable.GetString42(),
        double number => number.ToString(StringTable.GetString185(), CultureInfo.CurrentCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString() ?? StringTable.GetString42()
    };

    /// <summary>
    /// Parses edited text back into the property type, using the current culture as FormatProperty
    /// does, so values round-trip in cultures that use a comma as the decimal separator. Any
    /// exception is caught and reported as false with a null value.
    /// </summary>
    private static bool TryConvert(string text, Type type, out object? value)
    {
        var target = Nullable.GetUnderlyingType(type) ?? type;
        try
        {
            // Strings pass through unchanged, including empty text. Enum names are matched
            // case-insensitively.
            if (target == typeof(string)) value = text;
            else if (target.IsEnum) value = Enum.Parse(target, text, true);
            else if (target == typeof(double))
            {
                // NaN and infinity are rejected even when they parse. For example, "1e400"
                // overflows to infinity and returns false.
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) || !double.IsFinite(number))
                {
                    value = null;
                    return false;
                }
                value = number;
            } else if (target == typeof(bool)) value = bool.Parse(text);
            else value = TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, text);
            return true;
        }
        catch { value = null; return false; }
    }

    /// <summary>
    /// Returns null when the hatch pattern does not apply. Otherwise it returns a grey brush whose
    /// opacity comes from the hatch density.
    /// </summary>
    private static System.Windows.Media.Brush? HatchFill(ReportObject item)
    {
        // The fill counts as present only if it parses to a solid brush with nonzero alpha. An
        // empty fill falls back to Transparent, so it counts as absent.
        var adInkPresent = Brush(item.FillColor, Brushes.Transparent) is SolidColorBrush solid && solid.Color.A > 0;
        if (!ReportImages.HatchPattern.Applies(item, adInkPresent)) return null;
        // The density fraction scales 255 into an alpha value. A fraction of 0.5 gives 127.5,
        // which Math.Round's default to-even rounding makes 128.
        var intensity = (byte)Math.Round(byte.MaxValue * ReportImages.HatchPattern.Fraction(item.HatchDensity));
        // All three colour channels are fixed at mid-grey, so only the alpha varies with density.
        const byte tone = 128;
        var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(intensity, tone, tone, tone));
        // Freezing makes the brush immutable, so it can be shared and used from any thread.
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Converts a colour string to a WPF brush. It returns the fallback for blank input, for parse
    /// errors, and for a result that is not a Brush.
    /// </summary>
    private static Brush Brush(string color, Brush fallback)
    {
        if (string.IsNullOrWhiteSpace(color)) return fallback;
        try
        {
            var normalized = color;
            // Only strings of exactly eight hex digits get the prefix. Other lengths, such as six
            // digits, are passed to BrushConverter unchanged.
            if (color.Length == 8 && color.All(Uri.IsHexDigit)) normalized = StringTable.GetString450() + color;
            return new BrushConverter().ConvertFromString(normalized) is Brush brush ? brush : fallback;
        }
        catch { return fallback; }
    }

    /// <summary>
    /// Clears the suppression flag and returns the assigned value, which is always false.
    /// </summary>
    private bool EnableInspectorHistoryCapture() => suppressInspectorHistoryCapture = false;

    /// <summary>
    /// An item can be edited only when neither the item itself nor the whole document's objects are
    /// locked.
    /// </summary>
    private bool CanEditItem(ReportObject item) => !item.Locked && !document.ObjectsLocked;
}
