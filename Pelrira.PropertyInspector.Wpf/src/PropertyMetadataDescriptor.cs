using System.ComponentModel;

namespace Pelrira.PropertyInspector.Wpf;

/// <summary>
/// A descriptor that shows another descriptor's property under its own display name, category and
/// description, with extra attributes added to the property's own.
/// </summary>
public sealed class PropertyMetadataDescriptor(
    PropertyDescriptor inner,
    string displayName,
    string category,
    string description,
    Attribute[] attributes) : PropertyDescriptor(inner, attributes)
{
    public override string DisplayName => displayName;
    public override string Category => category;
    public override string Description => description;
    public override Type ComponentType => inner.ComponentType;
    public override bool IsReadOnly => inner.IsReadOnly;
    public override Type PropertyType => inner.PropertyType;

    public override bool CanResetValue(object component) => inner.CanResetValue(component);
    public override object? GetValue(object? component) => inner.GetValue(component);
    public override void ResetValue(object component) => inner.ResetValue(component);
    public override void SetValue(object? component, object? value) => inner.SetValue(component, value);
    public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(component);
}
