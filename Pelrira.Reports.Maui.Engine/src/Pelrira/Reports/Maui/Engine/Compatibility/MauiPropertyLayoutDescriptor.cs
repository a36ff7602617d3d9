namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Represents metadata describing how a property should be displayed and editable in a layout editor.
/// </summary>
/// <remarks>Use this record to specify display and editing behavior for properties in configuration or design
/// tools. Instances are immutable and can be compared by value.</remarks>
/// <param name="Method">The name of the method associated with the property.</param>
/// <param name="Category">The category to which the property belongs. Used to group related properties in user interfaces.</param>
/// <param name="DisplayName">The user-facing name displayed for the property in editors or property grids.</param>
/// <param name="EditorKind">The type of editor to use for the property. Determines how the property value is edited.</param>
/// <param name="Order">The position in which the property appears in a property grid.</param>
public sealed record MauiPropertyLayoutDescriptor(
    string Method,
    string Category,
    string DisplayName,
    string EditorKind,
    int Order);
