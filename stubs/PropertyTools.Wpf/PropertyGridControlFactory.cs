// Stand-in for PropertyTools.Wpf.PropertyGridControlFactory (PropertyTools is not served here):
// only CreateControl and CreateSpinControl, which 003's PelriraPropertyGridControlFactory overrides and calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf;

public class PropertyGridControlFactory
{
    public virtual FrameworkElement CreateControl(PropertyItem property, PropertyControlFactoryOptions options, object? instance = null)
    {
        if ((Nullable.GetUnderlyingType(property.ActualPropertyType) ?? property.ActualPropertyType) == typeof(bool))
        {
            var check = new CheckBox();
            check.SetBinding(CheckBox.IsCheckedProperty, property.CreateBinding(UpdateSourceTrigger.Default, true));
            return check;
        }

        var text = new TextBox();
        text.SetBinding(TextBox.TextProperty, property.CreateBinding(UpdateSourceTrigger.LostFocus, true));
        return text;
    }

    protected virtual FrameworkElement CreateSpinControl(PropertyItem property)
    {
        var spin = new SpinControl();
        spin.SetBinding(TextBox.TextProperty, property.CreateBinding(UpdateSourceTrigger.LostFocus, true));
        return spin;
    }
}

/// <summary>Stand-in for PropertyTools.Wpf.PropertyControlFactoryOptions: passed through, no members used.</summary>
public class PropertyControlFactoryOptions
{
}
