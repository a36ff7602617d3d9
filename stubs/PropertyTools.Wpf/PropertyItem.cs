// Stand-in for PropertyTools.Wpf.PropertyItem (PropertyTools is not served here):
// the descriptor, its type and display name, and the two-way binding the editors use.
using System.ComponentModel;
using System.Windows.Data;

namespace PropertyTools.Wpf;

public class PropertyItem(PropertyDescriptor descriptor)
{
    public PropertyDescriptor Descriptor { get; } = descriptor;

    public Type ActualPropertyType => Descriptor.PropertyType;

    public string DisplayName => Descriptor.DisplayName;

    /// <summary>A two-way binding to the property by name; the editor's DataContext is the inspected object.</summary>
    public Binding CreateBinding(UpdateSourceTrigger defaultUpdateSourceTrigger = UpdateSourceTrigger.Default, bool validatesOnDataErrors = false) =>
        new(Descriptor.Name)
        {
            Mode = Descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
            UpdateSourceTrigger = defaultUpdateSourceTrigger,
            ValidatesOnDataErrors = validatesOnDataErrors
        };
}
