/*
 * Builds WPF editors for property-grid rows, choosing one editor per property by checking
 * read-only state, marker attributes and property type in a fixed order, and falling back to the
 * base factory. Each editor gets automation identifiers, and once loaded, a nested TextBox is
 * tagged as its value field. The color and file pickers supply automation peers exposing the Value
 * pattern, plus Invoke for files, so UI Automation clients can read and set them without clicking.
 * Colors stay strings in the model and become Color only at the binding.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PropertyTools.Wpf;
using System.Windows.Media;
using System.Windows.Threading;
using Resources;

namespace Pelrira.PropertyInspector.Wpf;

public sealed class PelriraPropertyGridControlFactory : PropertyGridControlFactory
{
    /// <summary>
    /// Branches are checked top to bottom and the first match wins: read-only, color string, enum,
    /// choices, range or numeric type, multiline, file path, font family, string, then the base
    /// factory. So a string with both MultilineText and FilePath gets the multiline box, and any
    /// writable property marked ColorString gets the color picker whatever its type.
    /// </summary>
    public override FrameworkElement CreateControl(
        PropertyItem property,
        PropertyControlFactoryOptions options,
        object? instance = null)
    {
        // Read-only editors bind one way and skip tab focus, so they cannot
        // commit accidental values while selection moves between targets.
        if (property.Descriptor.IsReadOnly)
        {
            var readOnlyEditor = new TextBox { IsReadOnly = true, IsTabStop = false, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(2, 0, 2, 0) };
            var binding = property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true);
            binding.Mode = BindingMode.OneWay;
            readOnlyEditor.SetBinding(TextBox.TextProperty, binding);
            return MarkEditor(readOnlyEditor, property);
        }

        // Unwraps nullable types so an int? or a nullable enum chooses the same editor as its
        // plain type.
        var propertyType = Nullable.GetUnderlyingType(property.ActualPropertyType) ?? property.ActualPropertyType;
        if (property.Descriptor.Attributes.OfType<ColorStringAttribute>().Any())
        {
            var picker = new PelriraColorStringPicker();
            var binding = property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true);
            // The model holds text, so the converter turns it into a Color for the picker and back
            // into a string on write.
            binding.Converter = ColorStringConverter.Instance;
            picker.SetBinding(PropertyTools.Wpf.ColorPicker.SelectedColorProperty, binding);
            return MarkEditor(picker, property);
        }

        if (propertyType.IsEnum)
        {
            var editor = new ComboBox { ItemsSource = Enum.GetValues(propertyType), IsEditable = false };
            editor.SetBinding(Selector.SelectedValueProperty, property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true));
            return MarkEditor(editor, property);
        }

        var choices = property.Descriptor.Attributes
            .OfType<PropertyChoicesAttribute>()
            .FirstOrDefault();
        if (choices is not null)
        {
            var editor = new ComboBox { ItemsSource = choices.Choices, IsEditable = false };
            editor.SetBinding(Selector.SelectedValueProperty, property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true));
            return MarkEditor(editor, property);
        }

        var range = property.Descriptor.Attributes.OfType<NumericRangeAttribute>().FirstOrDefault();
        // A range attribute forces a spin editor even on a non-numeric type; a numeric type
        // without one keeps the spin control's own bounds.
        if (range is not null || IsNumeric(property.ActualPropertyType))
        {
            var editor = (SpinControl)CreateSpinControl(property);
            if (range is not null)
            {
                editor.Minimum = range.Minimum;
                editor.Maximum = range.Maximum;
                editor.SmallChange = range.Increment;
            }

            editor.HorizontalAlignment = HorizontalAlignment.Stretch;
            return MarkEditor(editor, property);
        }

        if (property.Descriptor.Attributes.OfType<MultilineTextAttribute>().Any())
        {
            var editor = new TextBox
            {
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 82,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // Commits wait for focus loss, so Return inserts a line break instead of committing.
            return MarkEditor(ConfigureDeferredText(editor, property), property);
        }

        var filePath = property.Descriptor.Attributes.OfType<FilePathAttribute>().FirstOrDefault();
        if (filePath is not null)
        {
            var editor = new PelriraFilePicker { Filter = filePath.Filter, UseOpenDialog = true };
            editor.SetBinding(PropertyTools.Wpf.FilePicker.FilePathProperty, property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true));
            return MarkEditor(editor, property);
        }

        if (property.Descriptor.Attributes.OfType<FontFamilyAttribute>().Any())
        {
            // Without an instance there is no current value to include.
            var current = instance is null ? null : property.Descriptor.GetValue(instance)?.ToString();
            // The current value is prepended so a family missing from the system list can still
            // show as selected; blank names are dropped, names differing only in case collapse to
            // the first seen, keeping the current value's spelling, and the list is sorted.
            var families = Fonts.SystemFontFamilies.Select(x => x.Source).Prepend(current)
                .Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(x => x).ToArray();
            var editor = new ComboBox { ItemsSource = families, IsTextSearchEnabled = true, IsEditable = false };
            editor.SetBinding(Selector.SelectedValueProperty, property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.Default, validatesOnDataErrors: true));
            return MarkEditor(editor, property);
        }

        if (propertyType == typeof(string))
        {
            // Plain strings get the same deferred-commit box without the multiline settings.
            return MarkEditor(ConfigureDeferredText(new TextBox(), property), property);
        }

        return MarkEditor(base.CreateControl(property, options, instance), property);
    }

    // Text changes are committed when focus leaves; Escape restores the stored value.
    private static TextBox ConfigureDeferredText(TextBox editor, PropertyItem property)
    {
        // Updating on LostFocus keeps keystrokes in the box until focus moves, so Escape still has
        // a stored value to return to.
        editor.SetBinding(TextBox.TextProperty, property.CreateBinding(defaultUpdateSourceTrigger: UpdateSourceTrigger.LostFocus, validatesOnDataErrors: true));
        editor.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Escape)
                return;

            // UpdateTarget re-reads the source, discarding the uncommitted text; setting Handled
            // keeps the key from reaching parent elements.
            editor.GetBindingExpression(TextBox.TextProperty)?.UpdateTarget();
            editor.SelectAll();
            e.Handled = true;
        };
        return editor;
    }

    // Stable automation identifiers make the editor testable
    // without coupling tests to display names or control hierarchy.
    private static FrameworkElement MarkEditor(FrameworkElement editor, PropertyItem property)
    {
        // The identifier is a fixed string-table prefix followed by the descriptor name, so it
        // does not change when display names do.
        AutomationProperties.SetAutomationId(editor, StringTable.StringAt0() + property.Descriptor.Name);
        // Falls back to the descriptor name when no display name is set.
        AutomationProperties.SetName(editor, property.DisplayName ?? property.Descriptor.Name);

        // Template parts exist only after loading, so the value field is searched for then; each
        // later Loaded repeats the search and sets the same identifier.
        editor.Loaded += (_, _) => MarkValueDescendant(editor, property.Descriptor.Name);
        return editor;
    }

    // Composite editors own the actual WPF TextBox. Mark the value field so
    // UI Automation callers can address it without relying on visual order or
    // control type alone.
    private static void MarkValueDescendant(DependencyObject root, string propertyName)
    {
        // Depth-first: each direct child is tested before descending into it. The return stops
        // only the current level, so after a subtree holding a TextBox, later siblings are still
        // searched and may mark another TextBox.
        for (var index = 0; index < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); index++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, index);
            if (child is System.Windows.Controls.TextBox editor)
            {
                // The value field's identifier is the editor's identifier plus a fixed suffix from
                // the string table.
                AutomationProperties.SetAutomationId(editor, StringTable.StringAt0() + propertyName + StringTable.StringAt1());
                return;
            }

            MarkValueDescendant(child, propertyName);
        }
    }

    /// <summary>
    /// Nullable wrappers are removed first; char, bool and any type not listed here are not treated
    /// as numeric.
    /// </summary>
    private static bool IsNumeric(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) ||
               type == typeof(ushort) || type == typeof(int) || type == typeof(uint) ||
               type == typeof(long) || type == typeof(ulong) || type == typeof(float) ||
               type == typeof(double) || type == typeof(decimal);
    }

    private sealed class ColorStringConverter : IValueConverter
    {
        public static readonly ColorStringConverter Instance = new();

        /// <summary>
        /// A Color passes through unchanged; anything else is parsed from its string form, with
        /// null replaced by a string-table default. Text that fails to parse shows as Transparent
        /// rather than failing the binding.
        /// </summary>
        public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Windows.Media.Color color)
                return color;

            try
            {
                return (System.Windows.Media.Color)ColorConverter.ConvertFromString(value?.ToString() ?? StringTable.StringAt19());
            }
            catch
            {
                return System.Windows.Media.Colors.Transparent;
            }
        }

        /// <summary>
        /// E.g. a Color with A=255, R=16, G=32, B=48 is written back as "#FF102030"; any other
        /// value returns Binding.DoNothing, leaving the source as it was.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture) =>
            value is System.Windows.Media.Color color ? color.ToString() : Binding.DoNothing;
    }
}

/// <summary>
/// A stable testing boundary: the model stores text and this editor converts at
/// the UI edge. Automation callers set a color string and read it back.
/// </summary>
public sealed class PelriraColorStringPicker : PropertyTools.Wpf.ColorPicker
{
    /// <summary>
    /// Replaces the default peer so automation sees a control that carries a value.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new ColorStringPickerAutomationPeer(this);

    private sealed class ColorStringPickerAutomationPeer(PelriraColorStringPicker owner) : FrameworkElementAutomationPeer(owner), IValueProvider
    {
        protected override string? GetClassNameCore() => StringTable.StringAt13();
        /// <summary>
        /// Reported to automation as a combo box.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ComboBox;
        /// <summary>
        /// A disabled picker counts as read-only, and SetValue then throws.
        /// </summary>
        public bool IsReadOnly => !owner.IsEnabled;
        public string Value => owner.SelectedColor?.ToString() ?? string.Empty;

        public void SetValue(string value)
        {
            if (IsReadOnly) throw new InvalidOperationException(StringTable.StringAt14());
            // Text that ColorConverter cannot read as a color ends in an exception rather than a
            // silent change.
            if (ColorConverter.ConvertFromString(value) is not System.Windows.Media.Color color)
                throw new ArgumentException(StringTable.StringAt15(), StringTable.StringAt16());
            // Invoke is synchronous, so SelectedColor is set on the UI thread before SetValue
            // returns.
            owner.Dispatcher.Invoke(() => owner.SelectedColor = color);
        }

        /// <summary>
        /// Only the Value pattern is served by this peer; other requests fall back to the base
        /// peer.
        /// </summary>
        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Value ? this : base.GetPattern(patternInterface);
    }
}

/// <summary>
/// The automation surface keeps the path value and exposes Invoke so callers
/// need not depend on click-coordinate placement or glyph text.
/// </summary>
public sealed class PelriraFilePicker : PropertyTools.Wpf.FilePicker
{
    protected override AutomationPeer OnCreateAutomationPeer() => new FilePickerAutomationPeer(this);

    private sealed class FilePickerAutomationPeer(PelriraFilePicker owner) : FrameworkElementAutomationPeer(owner), IValueProvider, IInvokeProvider
    {
        protected override string? GetClassNameCore() => StringTable.StringAt17();
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Edit;
        /// <summary>
        /// A disabled picker counts as read-only, and SetValue then throws.
        /// </summary>
        public bool IsReadOnly => !owner.IsEnabled;
        public string Value => owner.FilePath ?? string.Empty;

        public void SetValue(string value)
        {
            if (IsReadOnly) throw new InvalidOperationException(StringTable.StringAt18());
            // The path is stored as given, on the UI thread, before SetValue returns.
            owner.Dispatcher.Invoke(() => owner.FilePath = value);
        }

        /// <summary>
        /// BeginInvoke queues the browse command and returns at once, so the automation call is not
        /// held while the command runs.
        /// </summary>
        public void Invoke() => owner.Dispatcher.BeginInvoke(new Action(() => owner.BrowseCommand.Execute(null)));

        /// <summary>
        /// Serves both Value and Invoke; other patterns fall back to the base peer.
        /// </summary>
        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Value || patternInterface == PatternInterface.Invoke
                ? this
                : base.GetPattern(patternInterface);
    }
}
