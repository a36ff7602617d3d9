using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PropertyTools.Wpf;

namespace Pelrira.PropertyInspector.Wpf;

/// <summary>
/// Lists the properties of the selected object, grouped by category, each with the editor
/// PelriraPropertyGridControlFactory picks. With several selected objects an edit is applied to
/// all of them. The search box narrows the list by name, display name, category or description.
/// </summary>
public sealed class PropertyInspector : UserControl
{
    private readonly PelriraPropertyGridControlFactory factory = new();
    private readonly PropertyControlFactoryOptions options = new();
    private readonly TextBlock header = new() { Margin = new Thickness(4), FontWeight = FontWeights.SemiBold };
    private readonly TextBox search = new() { Margin = new Thickness(4) };
    private readonly Grid rows = new() { Margin = new Thickness(4) };
    private object? selectedObject;
    private IEnumerable? selectedObjects;
    private IReadOnlyList<object?> oldValues = [];

    public PropertyInspector()
    {
        rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        search.TextChanged += (_, _) => RefreshInspector();
        var panel = new DockPanel();
        DockPanel.SetDock(header, Dock.Top);
        DockPanel.SetDock(search, Dock.Top);
        panel.Children.Add(header);
        panel.Children.Add(search);
        panel.Children.Add(new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = panel;
    }

    public event EventHandler<PropertyValueChangeEventArgs>? PropertyValueChanging;
    public event EventHandler<PropertyValueChangeEventArgs>? PropertyValueChanged;

    /// <summary>The object whose values are shown.</summary>
    public object? SelectedObject
    {
        get => selectedObject;
        set { selectedObject = value; RefreshInspector(); }
    }

    /// <summary>Every object an edit goes to; with none, only the selected object.</summary>
    public IEnumerable? SelectedObjects
    {
        get => selectedObjects;
        set { selectedObjects = value; RefreshInspector(); }
    }

    /// <summary>A property is listed only when this accepts it for every target.</summary>
    public Func<object, PropertyDescriptor, bool>? PropertyFilter { get; set; }

    /// <summary>Gives the display metadata and attributes shown for a property of the first target.</summary>
    public Func<object, PropertyDescriptor, PropertyDescriptor>? PropertyDescriptorTransform { get; set; }

    public string TabName
    {
        get => header.Text;
        set => header.Text = value;
    }

    /// <summary>Rebuilds the editors from the current objects, so they show the stored values.</summary>
    public void RefreshInspector()
    {
        rows.Children.Clear();
        rows.RowDefinitions.Clear();
        var source = selectedObject ?? selectedObjects?.Cast<object>().FirstOrDefault();
        if (source is null)
            return;
        var targets = selectedObjects?.Cast<object>().ToList() is { } list && list.Contains(source) ? list : [source];
        var inspected = new FilteredObject(source, search.Text, targets, PropertyFilter, PropertyDescriptorTransform, BeforeSet, AfterSet);
        foreach (var group in inspected.GetProperties().Cast<PropertyDescriptor>().GroupBy(property => property.Category))
        {
            AddRow(new TextBlock { Text = group.Key, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 6, 0, 2) }, null);
            foreach (var property in group)
            {
                var editor = factory.CreateControl(new PropertyItem(property), options, source);
                editor.DataContext = inspected;
                editor.Margin = new Thickness(0, 1, 0, 1);
                AddRow(new TextBlock { Text = property.DisplayName, ToolTip = property.Description, VerticalAlignment = VerticalAlignment.Center }, editor);
            }
        }

        bool BeforeSet(PropertyDescriptor property, object? value)
        {
            oldValues = targets.Select(property.GetValue).ToArray();
            var args = new PropertyValueChangeEventArgs(property.Name, value, targets, oldValues);
            PropertyValueChanging?.Invoke(this, args);
            return !args.Cancel;
        }

        void AfterSet(PropertyDescriptor property, object? value)
        {
            // The grid writes the shown object; the other targets take the same value here.
            foreach (var target in targets.Where(target => !ReferenceEquals(target, source)))
                property.SetValue(target, value);
            PropertyValueChanged?.Invoke(this, new PropertyValueChangeEventArgs(property.Name, value, targets, oldValues));
        }
    }

    private void AddRow(FrameworkElement label, FrameworkElement? editor)
    {
        var row = rows.RowDefinitions.Count;
        rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow(label, row);
        Grid.SetColumnSpan(label, editor is null ? 2 : 1);
        rows.Children.Add(label);
        if (editor is null)
            return;
        Grid.SetRow(editor, row);
        Grid.SetColumn(editor, 1);
        rows.Children.Add(editor);
    }
}
