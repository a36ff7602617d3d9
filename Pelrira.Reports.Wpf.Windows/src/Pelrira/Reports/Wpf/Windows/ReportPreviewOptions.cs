/*
 * Holds plain settable defaults that the preview window reads at startup, with every command, page
 * navigation and data drop enabled unless switched off.
 */
using App.Resources;

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>Startup options accepted by <see cref="ReportPreviewWindow"/>.</summary>
    public sealed class ReportPreviewOptions
    {
        public string Title{get;set;}=ResourceStrings.Text219();
        /// <summary>One-based page to select after loading.</summary>
        public int InitialPage{get;set;}=1;
        /// <summary>
        /// It has no initializer, so it starts at the enum's default value.
        /// </summary>
        public PreviewZoomMode InitialZoomMode{get;set;}
        /// <summary>Zoom percentage, such as 100.</summary>
        public int InitialZoomPercent{get;set;}=100;
        public bool LargeToolbarIcons{get;set;}=true;
        public string InitialDataPath{get;set;}
        /// <summary>
        /// Each options instance gets its own new print options object.
        /// </summary>
        public WindowsPrintOptions InitialPrintOptions{get;set;}=new WindowsPrintOptions();
        public string InitialPdfPath{get;set;}
        public bool ShowPdfCommand{get;set;}=true;
        public bool ShowPrintCommand{get;set;}=true;
        public bool ShowOpenDataCommand{get;set;}=true;
        public bool ShowSaveDataCommand{get;set;}=true;
        public bool ShowPageNavigation{get;set;}=true;
        public bool AllowDataDrop{get;set;}=true;
        public ReportPreviewOptions(){}
    }
}
