using System.ComponentModel;

namespace Pelrira.PropertyInspector.Wpf;

internal sealed partial class MetadataOverlayPropertyDescriptor
{
    /// <summary>
    /// Keeps the functional descriptor's name and takes the overlay's attributes, so editors see the
    /// attributes the overlay adds.
    /// </summary>
    public MetadataOverlayPropertyDescriptor(PropertyDescriptor inner, PropertyDescriptor metadata)
        : base(inner.Name, metadata.Attributes.Cast<Attribute>().ToArray())
    {
        this.inner = inner;
        this.metadata = metadata;
    }
}
