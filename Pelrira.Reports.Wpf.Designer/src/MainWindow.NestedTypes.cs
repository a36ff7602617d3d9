/*
 * Nested helper types for the designer window. A row type adapts one reflected property and its
 * text value for a property grid. It makes exactly one of the checkbox, choice list or text box
 * visible, and shows the special-editor button on its own rule. A mutable tag holds state for a
 * resize handle drag. A record carries a rendered canvas bitmap with its placement and DPI, and an
 * enum lists zoom modes.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Localization;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : System.Windows.Window
{
    internal sealed record DesignerCanvasRaster(BitmapSource Source, int Left, int Top, float Dpi);

    /// <summary>
    /// Wraps one reflected property with its current value as a string; choices are computed once
    /// in the constructor and never refreshed.
    /// </summary>
    private sealed class PropertyRow
    {
        public PropertyRow(PropertyInfo property, string value)
        {
            Property = property;
            Category = property.Name;
            Name = property.Name;
            Value = value;
            Choices = GetPropertyChoices(property);
        }

        public PropertyInfo Property { get; }

        public string Category { get; }

        public string Name { get; }

        public string Value { get; set; }

        /// <summary>
        /// Nullable wrappers are unwrapped first, so a bool? property counts as boolean just like
        /// bool.
        /// </summary>
        public bool IsBoolean =>
            (Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType) == typeof(bool);

        /// <summary>
        /// Parsing ignores case, so "True" and "true" give true; an empty, null or unparseable
        /// value such as "yes" gives false.
        /// </summary>
        public bool BooleanValue => bool.TryParse(Value, out bool parsed) && parsed;

        public IReadOnlyList<string> Choices { get; }

        public Visibility BooleanVisibility => IsBoolean ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Together with BooleanVisibility and TextVisibility this picks exactly one editor:
        /// boolean wins, then a non-empty choice list, else free text.
        /// </summary>
        public Visibility ChoiceVisibility =>
            !IsBoolean && Choices.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility TextVisibility =>
            !IsBoolean && Choices.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility SpecialEditorVisibility
        {
            get
            {
                // Name matching is ordinal, so only names ending in "Color" with that exact casing
                // count; this is independent of the other three visibilities.
                bool special = Property.Name.EndsWith("Color", StringComparison.Ordinal)
                    || Property.Name == nameof(ReportObject.ImagePath)
                    || Property.Name == StringTable.GetString261()
                    || Property.Name == StringTable.GetString275();
                return special ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Enum types take precedence: a nullable enum yields its names, and only non-enum types
        /// fall back to the schema's per-name list.
        /// </summary>
        private static IReadOnlyList<string> GetPropertyChoices(PropertyInfo property)
        {
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type.IsEnum)
            {
                return Enum.GetNames(type);
            }
            return PropertyInspectorSchema.Choices(property.Name);
        }
    }

    /// <summary>
    /// The constructor sets SelectionIds to an empty array, so it is never null before a drag fills
    /// it. Original and DocumentSnapshot stay null until they are assigned.
    /// </summary>
    private sealed class ResizeTag
    {
        public ResizeTag(ReportObject item, DesignerResizeHandle handle)
        {
            Item = item;
            Handle = handle;
            SelectionIds = Array.Empty<string>();
        }

        public ReportObject Item { get; }

        public DesignerResizeHandle Handle { get; }

        public ReportObject? Original { get; set; }

        public ReportDocument? DocumentSnapshot { get; set; }

        public string[] SelectionIds { get; set; }

        public bool DirtyStart { get; set; }

        public double TotalHorizontalDip { get; set; }

        public double TotalVerticalDip { get; set; }

        public System.Windows.Point PointerStart { get; set; }
    }

    /// <summary>
    /// Explicit values, starting at zero for Fixed.
    /// </summary>
    private enum DesignerZoomMode
    {
        Fixed = 0,
        FitAll = 1,
        FitWidth = 2,
        FitHeight = 3,
        Custom = 4,
    }
}
