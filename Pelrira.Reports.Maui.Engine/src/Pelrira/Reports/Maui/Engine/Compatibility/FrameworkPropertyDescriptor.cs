namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Represents metadata for a framework property, including display information, type, and default value.
/// </summary>
/// <remarks>Use this record to describe properties in a user interface or serialization scenario where property
/// metadata is required. All properties are initialized at construction and cannot be changed afterward.</remarks>
/// <param name="DisplayName">The user-facing name displayed for the property.</param>
/// <param name="PropertyName">The internal name of the property as used in code or configuration.</param>
/// <param name="PropertyType">The name of the property's type as written in the source.</param>
/// <param name="Category">The category to which the property belongs. Used to group related properties in UI controls.</param>
/// <param name="Description">A brief description of the property's purpose or behavior.</param>
/// <param name="DefaultValueExpression">An expression representing the default value for the property.</param>
public sealed record FrameworkPropertyDescriptor(
    string DisplayName,
    string PropertyName,
    string PropertyType,
    string Category,
    string Description,
    string DefaultValueExpression);
