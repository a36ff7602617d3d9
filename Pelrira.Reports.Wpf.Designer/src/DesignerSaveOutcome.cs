namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// Result of a report save attempt from the designer.
/// </summary>
internal enum DesignerSaveOutcome
{
    Saved,
    /// <summary>
    /// The user cancelled the save.
    /// </summary>
    Cancelled,
    /// <summary>
    /// Refused because the user lacks permission to save.
    /// </summary>
    Denied,
    Failed
}
