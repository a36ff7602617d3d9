/*
 * Wraps an object as a custom type descriptor so a PropertyGrid lists a filtered, wrapped set of
 * its properties. GetProperties fetches the source's descriptors and keeps those that every target
 * accepts. It can then overlay display metadata taken from the first target, and it keeps only
 * those that match every search term. Each survivor is wrapped so reads and writes go to Source,
 * and writes pass through the optional before and after callbacks. The filter text is split again
 * on each call, so every lookup applies the same terms.
 */
using System.ComponentModel;
using System.Linq;

namespace Pelrira.PropertyInspector.Wpf;

/// <summary>
/// Presents a bound property collection through a PropertyGrid. Only properties
/// accepted for every target and matching all search terms are listed.
/// </summary>
internal sealed class FilteredObject(
    object source,
    string filter,
    IReadOnlyList<object>? targets = null,
    Func<object, PropertyDescriptor, bool>? propertyFilter = null,
    Func<object, PropertyDescriptor, PropertyDescriptor>? descriptorTransform = null,
    Func<PropertyDescriptor, object?, bool>? beforeSet = null,
    Action<PropertyDescriptor, object?>? afterSet = null) : CustomTypeDescriptor
{
    /// <summary>The object reported as the owner of every property.</summary>
    public object Source { get; } = source;

    /// <summary>Every item that must accept a property for it to be listed.</summary>
    public IReadOnlyList<object> Targets { get; } = targets ?? [source];

    /// <summary>
    /// Looks up Source with no attribute filter, then runs the same pipeline as the attribute
    /// overload.
    /// </summary>
    public override PropertyDescriptorCollection GetProperties()
        => FilterProperties(TypeDescriptor.GetProperties(Source));

    public override PropertyDescriptorCollection GetProperties(Attribute?[]? attributes)
    {
        // A null or empty attribute array is treated as no attribute filter and takes the plain
        // lookup.
        var properties = attributes is null || attributes.Length == 0
            ? TypeDescriptor.GetProperties(Source)
            : TypeDescriptor.GetProperties(Source, attributes);

        return FilterProperties(properties);
    }

    private PropertyDescriptorCollection FilterProperties(PropertyDescriptorCollection properties)
    {
        // With RemoveEmptyEntries and TrimEntries, "  font  size " becomes ["font", "size"]; an
        // empty or all-blank filter yields no terms, and then every property passes the search
        // step.
        var terms = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Order matters: the target check sees the raw descriptor, while the search runs after
        // ApplyMetadata so terms match the overlaid display name, category and description. A
        // property is kept only if propertyFilter accepts it for every item in Targets; with an
        // empty Targets, All returns true and nothing is removed by that step.
        var filtered = properties.Cast<PropertyDescriptor>()
            .Where(p => propertyFilter is null || Targets.All(target => propertyFilter(target, p)))
            .Select(p => ApplyMetadata(p))
            .Where(p => terms.Length == 0 || terms.All(term => Matches(p, term)))
            .Select(p => new InspectorPropertyDescriptor(p, Source, beforeSet, afterSet))
            .ToArray();

        // The collection is built read-only, so callers cannot add or remove entries in it.
        return new PropertyDescriptorCollection(filtered, readOnly: true);
    }

    /// <summary>
    /// Asks descriptorTransform for a display variant, consulting only the first target; with no
    /// transform or no targets the descriptor is returned as is.
    /// </summary>
    private PropertyDescriptor ApplyMetadata(PropertyDescriptor functional)
    {
        if (descriptorTransform is null || Targets.Count == 0)
            return functional;

        // A transform that returns null is treated like one that returns its input unchanged.
        var decorated = descriptorTransform(Targets[0], functional) ?? functional;
        // Any different instance is wrapped so values still come from the functional descriptor
        // while display text comes from the variant.
        return ReferenceEquals(decorated, functional) ? functional : new MetadataOverlayPropertyDescriptor(functional, decorated);
    }

    /// <summary>
    /// Every descriptor is attributed to Source, matching where InspectorPropertyDescriptor sends
    /// value access.
    /// </summary>
    public override object GetPropertyOwner(PropertyDescriptor? pd) => Source;

    /// <summary>
    /// A term matches if it appears, ignoring case under the current culture, in any of the four
    /// texts; e.g. "col" keeps a property in category "Colors" even when its name lacks it.
    /// </summary>
    private static bool Matches(PropertyDescriptor property, string term) =>
        property.Name.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
        property.DisplayName.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
        property.Category.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
        property.Description.Contains(term, StringComparison.CurrentCultureIgnoreCase);
}

/// <summary>
/// Delegates value/metadata behavior to an inner descriptor while overlaying
/// display metadata from another descriptor.
/// </summary>
internal sealed partial class MetadataOverlayPropertyDescriptor : PropertyDescriptor
{
    /// <summary>
    /// Supplies type, read-only state and every value operation.
    /// </summary>
    private PropertyDescriptor inner;
    /// <summary>
    /// Supplies only Category, Description and DisplayName; in ApplyMetadata this is the
    /// transformed descriptor.
    /// </summary>
    private PropertyDescriptor metadata;

    public override Type ComponentType => inner.ComponentType;
    public override bool IsReadOnly => inner.IsReadOnly;
    public override Type PropertyType => inner.PropertyType;
    public override string Category => metadata.Category;
    public override string Description => metadata.Description;
    public override string DisplayName => metadata.DisplayName;

    public override bool CanResetValue(object component) => inner.CanResetValue(component);
    /// <summary>
    /// Value calls pass the caller's component through unchanged; redirection to a fixed owner is
    /// done by InspectorPropertyDescriptor, which wraps this overlay in FilterProperties.
    /// </summary>
    public override object? GetValue(object? component) => inner.GetValue(component);
    public override void ResetValue(object component) => inner.ResetValue(component);
    public override void SetValue(object? component, object? value) => inner.SetValue(component, value);
    public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(component);
}

/// <summary>
/// Redirects value access to a fixed owner and runs optional callbacks around
/// each assignment.
/// </summary>
internal sealed class InspectorPropertyDescriptor(
    PropertyDescriptor inner,
    object owner,
    Func<PropertyDescriptor, object?, bool>? beforeSet,
    Action<PropertyDescriptor, object?>? afterSet) : PropertyDescriptor(inner)
{
    /// <summary>
    /// base(inner) also copies the wrapped descriptor's name and attribute list into this
    /// descriptor.
    /// </summary>
    private readonly PropertyDescriptor inner = inner;
    /// <summary>
    /// Every value operation targets this owner; the component argument the grid passes is ignored
    /// for reads, resets and writes.
    /// </summary>
    private readonly object owner = owner;
    private readonly Func<PropertyDescriptor, object?, bool>? beforeSet = beforeSet;
    private readonly Action<PropertyDescriptor, object?>? afterSet = afterSet;

    /// <summary>
    /// Exposes the wrapped descriptor, which may itself be a metadata overlay.
    /// </summary>
    public PropertyDescriptor Inner => inner;
    public override Type ComponentType => inner.ComponentType;
    public override bool IsReadOnly => inner.IsReadOnly;
    public override Type PropertyType => inner.PropertyType;
    public override string Category => inner.Category;
    public override string Description => inner.Description;
    public override string DisplayName => inner.DisplayName;

    public override bool CanResetValue(object component) => inner.CanResetValue(owner);
    /// <summary>
    /// E.g. GetValue(anyObject) still reads the property from owner.
    /// </summary>
    public override object? GetValue(object? component) => inner.GetValue(owner);
    public override void ResetValue(object component) => inner.ResetValue(owner);
    public override bool ShouldSerializeValue(object component) => inner.ShouldSerializeValue(owner);

    public override void SetValue(object? component, object? value)
    {
        // A null component aborts before any callback. beforeSet vetoes only by returning false; a
        // missing callback, or one returning true, lets the write proceed.
        if (component is null || beforeSet?.Invoke(inner, value) == false)
            return;

        // Write, then afterSet, then the change notification, so listeners see the stored value
        // along with the callback's effects.
        inner.SetValue(owner, value);
        afterSet?.Invoke(inner, value);
        // Raises the ValueChanged handlers registered for the grid's component rather than for
        // owner, since handlers are keyed by the component they were added for.
        OnValueChanged(component, EventArgs.Empty);
    }
}
