namespace Pelrira.Reports.Wpf.Windows;

// Preview zoom policy

public enum PreviewZoomMode
{
    /// <summary>
    /// Scale so the entire page is visible in the preview.
    /// </summary>
    FitPage,
    /// <summary>
    /// Scale to page width; tall pages then need vertical scrolling.
    /// </summary>
    FitWidth,
    /// <summary>
    /// Keep the current zoom level regardless of window size.
    /// </summary>
    Fixed,
}
