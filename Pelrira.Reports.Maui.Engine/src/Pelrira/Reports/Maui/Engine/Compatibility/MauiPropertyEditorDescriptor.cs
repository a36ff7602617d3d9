namespace Pelrira.Reports.Maui.Engine.Compatibility;

/// <summary>
/// Represents a property editor used to edit a specific property of a data object.
/// </summary>
/// <remarks>Use this record to link a display name with an editor type, allowing property editors to be
/// dynamically created or managed. The class is immutable; all properties are set at construction time.</remarks>
/// <param name="DisplayName">The user-facing name displayed for the property in the editor interface.</param>
/// <param name="EditorKind">A string that identifies the type of editor to use for the property.</param>
public sealed record MauiPropertyEditorDescriptor(string DisplayName, string EditorKind);
