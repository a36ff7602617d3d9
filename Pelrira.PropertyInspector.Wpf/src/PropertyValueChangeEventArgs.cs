namespace Pelrira.PropertyInspector.Wpf;

/// <summary>
/// One edit made in the inspector: the property name, the value typed, every object edited and
/// their values before the edit, in the same order. Setting Cancel while changing stops the edit.
/// </summary>
public sealed class PropertyValueChangeEventArgs(
    string key,
    object? newValue,
    IReadOnlyList<object> targets,
    IReadOnlyList<object?> oldValues) : EventArgs
{
    public string Key { get; } = key;
    public object? NewValue { get; } = newValue;
    public IReadOnlyList<object> Targets { get; } = targets;
    public IReadOnlyList<object?> OldValues { get; } = oldValues;
    public bool Cancel { get; set; }
}

public static class PropertyChangeNotifier
{
    /// <summary>
    /// Brings properties tied to the one just set into line and says whether any value changed.
    /// The inspector knows no ties between the properties of the objects it shows, so it changes
    /// nothing and returns false; the host applies the ties it knows itself.
    /// </summary>
    public static bool NormalizeRelatedProperties(object target, string propertyName) => false;
}
