/*
 * Builds a WPF window that previews report documents one page at a time. The constructor turns
 * each document into one page of a PreviewDocument and of a matching PrintDataDocument, builds the
 * toolbar from the options, and defers the first render to Loaded. ShowPage renders the current
 * page asynchronously, at a resolution picked from the zoom fields, and drops any result that
 * arrives for a page or preview that is no longer current. OpenData replaces the preview and the
 * data together, so PDF export and printing, which collect their pages from the preview, follow
 * the data last opened, and SaveData writes that same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Printing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.WindowsServer;

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>
    /// Shows report pages rendered by the engine's PreviewDocument, one page at a time, with the
    /// zoom modes of PreviewZoomMode, and the PDF, print and print-data commands of
    /// ReportPreviewOptions.
    /// </summary>
    public sealed class ReportPreviewWindow : Window
    {
        /// <summary>
        /// Replaced as a whole by OpenData rather than changed in place; ShowPage compares its
        /// captured reference with this field to discard renders made for pages that were replaced.
        /// </summary>
        private PreviewDocument preview;
        /// <summary>
        /// Kept in step with preview: both are built here from the same documents and replaced
        /// together in OpenData, and SaveData writes this one.
        /// </summary>
        private PrintDataDocument data;
        private readonly ScrollViewer viewer = new ScrollViewer();
        private readonly Image image = new Image();
        private readonly TextBlock pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        private readonly ComboBox zoom = new ComboBox { MinWidth = 100, Margin = new Thickness(6, 0, 0, 0) };
        /// <summary>
        /// The page shown, numbered from 1; ShowPage sets it only after checking that the number is
        /// within 1..PageCount.
        /// </summary>
        private int page;
        private PreviewZoomMode zoomMode;
        /// <summary>
        /// Read only while zoomMode is Fixed; the constructor clamps it to 10..800, and picking a
        /// combo item sets it to one of 50..400.
        /// </summary>
        private int zoomPercent;

        public ReportPreviewWindow(IReadOnlyList<ReportDocument> documents, ReportPreviewOptions options)
        {
            if (documents == null) throw new ArgumentNullException(nameof(documents));
            options ??= new ReportPreviewOptions();
            // Each document is one page of the preview, and of the data shown until a data file is
            // opened.
            preview = new PreviewDocument(documents.Select((document, index) => new ResolvedReportPage { Index = index + 1, Document = document }));
            // Numbering starts at 1 so the page indexes match the numbers that GetPage and
            // ShowPage take.
            data = new PrintDataDocument { Pages = documents.Select((document, index) => new PrintDataPage { Index = index + 1, Definition = document }).ToList() };
            Title = options.Title;
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // For example, InitialPage 5 with 3 pages gives 3, and 0 or a negative value gives 1;
            // if PageCount is 0 the result is 0, which ShowPage ignores.
            page = Math.Min(Math.Max(options.InitialPage, 1), preview.PageCount);
            zoomMode = options.InitialZoomMode;
            // For example, 1000 becomes 800 and 5 becomes 10.
            zoomPercent = Math.Min(Math.Max(options.InitialZoomPercent, 10), 800);

            var size = options.LargeToolbarIcons ? 32 : 24;
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };
            // This local helper captures size, so every toolbar button it makes shares the same
            // minimum width and height.
            Button ToolButton(string text, RoutedEventHandler click)
            {
                var button = new Button { Content = text, MinWidth = size, MinHeight = size, Padding = new Thickness(6, 0, 6, 0) };
                button.Click += click;
                return button;
            }
            // The lambdas read options when clicked, so InitialPdfPath and InitialPrintOptions
            // seed each dialog each time it opens.
            if (options.ShowPdfCommand) toolbar.Children.Add(ToolButton("PDF", (sender, e) => SavePdf(options.InitialPdfPath)));
            if (options.ShowPrintCommand) toolbar.Children.Add(ToolButton("Print", (sender, e) => Print(options.InitialPrintOptions)));
            if (options.ShowOpenDataCommand) toolbar.Children.Add(ToolButton("Open data", (sender, e) =>
            {
                var dialog = new OpenFileDialog { Filter = "Print data (*.json;*.xml)|*.json;*.xml|All files (*.*)|*.*" };
                // ShowDialog returns bool?, and only true means that a file was chosen.
                if (dialog.ShowDialog(this) == true) OpenData(dialog.FileName);
            }));
            if (options.ShowSaveDataCommand) toolbar.Children.Add(ToolButton("Save data", (sender, e) => SaveData()));
            // ShowPage ignores out-of-range numbers, so "<" on the first page and ">" on the last
            // page do nothing.
            var previous = ToolButton("<", (sender, e) => ShowPage(page - 1));
            var next = ToolButton(">", (sender, e) => ShowPage(page + 1));
            if (options.ShowPageNavigation)
            {
                toolbar.Children.Add(previous);
                toolbar.Children.Add(pageText);
                toolbar.Children.Add(next);
            }
            // The combo holds both enum modes and boxed int percents, and the SelectionChanged
            // handler tells them apart by type.
            zoom.Items.Add(PreviewZoomMode.FitPage);
            zoom.Items.Add(PreviewZoomMode.FitWidth);
            foreach (var percent in new[] { 50, 75, 100, 150, 200, 400 }) zoom.Items.Add(percent);
            // The cast to object gives both branches one type. The selection is set before the
            // handler is attached, so it triggers no render before Loaded.
            zoom.SelectedItem = zoomMode == PreviewZoomMode.Fixed ? (object)zoomPercent : zoomMode;
            zoom.SelectionChanged += (sender, e) =>
            {
                if (zoom.SelectedItem is PreviewZoomMode mode) zoomMode = mode;
                else if (zoom.SelectedItem is int percent) { zoomMode = PreviewZoomMode.Fixed; zoomPercent = percent; }
                // Re-renders the current page with the new zoom.
                ShowPage(page);
            };
            toolbar.Children.Add(zoom);

            viewer.Background = Brushes.Gray;
            viewer.Content = image;
            image.Margin = new Thickness(8);
            var root = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            root.Children.Add(toolbar);
            root.Children.Add(viewer);
            Content = root;
            AllowDrop = options.AllowDataDrop;
            Drop += (sender, e) =>
            {
                // Only a drop of exactly one file opens it; several files or data that is not a
                // file list are ignored.
                if (e.Data.GetData(DataFormats.FileDrop) is string[] { Length: 1 } paths) OpenData(paths[0]);
            };
            Loaded += (sender, e) =>
            {
                // If an initial data file follows, its OpenData calls ShowPage again, and the
                // stale check in ShowPage discards this first render if it finishes later.
                ShowPage(page);
                if (options.InitialDataPath != null) OpenData(options.InitialDataPath);
            };
        }

        /// <summary>
        /// One line for a status bar: empty with no notices, the notice itself when there is one,
        /// and the first notice with the count of the others when there are more.
        /// </summary>
        public static string NoticeSummary(IReadOnlyList<string> notices)
        {
            if (notices == null || notices.Count == 0) return string.Empty;
            if (notices.Count == 1) return notices[0];
            // For example, the notices "a", "b", "c" give "a (+2 more)".
            return string.Format("{0} (+{1} more)", notices[0], notices.Count - 1);
        }

        // The documents of the pages shown.
        private ReportDocument[] Pages() => Enumerable.Range(1, preview.PageCount).Select(number => preview.GetPage(number).Document).ToArray();

        private void OpenData(string path)
        {
            try
            {
                // Load and Resolve both run before any field changes, so if either throws, the old
                // preview and data stay in place.
                var loaded = PrintDataStore.Load(path);
                preview = new PreviewDocument(PrintDataStore.Resolve(loaded));
                data = loaded;
                // Keeps the current page number unless the new data has fewer pages, in which case
                // it moves to the new last page.
                ShowPage(Math.Min(page, preview.PageCount));
            }
            catch (Exception error)
            {
                MessageBox.Show(this, error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SaveData()
        {
            // Data is saved as JSON whatever format it was opened from.
            var dialog = new SaveFileDialog { Filter = "Print data (*.json)|*.json", DefaultExt = ".json" };
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                PrintDataStore.SaveJson(data, dialog.FileName);
            }
            catch (Exception error)
            {
                MessageBox.Show(this, error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void SavePdf(string initialPath)
        {
            var dialog = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", DefaultExt = ".pdf", FileName = initialPath };
            if (dialog.ShowDialog(this) != true) return;
            // The page documents are collected on the UI thread before the background task starts.
            var pages = Pages();
            // Task.Run gets the window's token, so if the token is already cancelled when the task
            // starts, the export and the write are both skipped.
            var window = new PreviewOperationWindow("Writing PDF...", token => Task.Run(() =>
            {
                var bytes = new WindowsServerPdfExporter().Render(pages, new PdfRenderOptions(), token);
                // A cancellation during the render never touches the target file.
                token.ThrowIfCancellationRequested();
                File.WriteAllBytes(dialog.FileName, bytes);
            }, token))
            { Owner = this };
            window.ShowDialog();
            // The error is reported on the UI thread after the progress window has closed.
            if (window.Error != null)
                MessageBox.Show(this, window.Error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Print(WindowsPrintOptions initial)
        {
            var settings = new ReportPrintSettingsWindow(initial, preview.PageCount) { Owner = this };
            // Closing or cancelling the settings dialog returns without creating any print jobs.
            if (settings.ShowDialog() != true) return;
            // The same controller goes to the print options and the progress window, so cancelling
            // from the window reaches the print jobs.
            var controller = new CancellablePrintController();
            settings.Options.Controller = controller;
            var pages = Pages();
            // The jobs are created on the UI thread before the progress window opens, and they are
            // named after the first page's title.
            var jobs = new GdiPageRenderer().CreatePrintJobs(pages, pages[0].Title, settings.Options);
            var progress = new ReportPrintProgressWindow(controller, () =>
            {
                try
                {
                    // Jobs print in order. The finally block disposes every job even when a print
                    // throws, and the exception still propagates out of this delegate.
                    foreach (var job in jobs) job.Print();
                }
                finally
                {
                    foreach (var job in jobs) job.Dispose();
                }
            })
            { Owner = this };
            progress.ShowDialog();
            if (progress.Error != null)
                MessageBox.Show(this, progress.Error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Declared async void so the button and combo handlers can call it without awaiting; every
        /// exception is caught inside, because a caller could not observe it otherwise.
        /// </summary>
        private async void ShowPage(int number)
        {
            if (number < 1 || number > preview.PageCount) return;
            page = number;
            pageText.Text = string.Format("{0} / {1}", page, preview.PageCount);
            var document = preview.GetPage(page).Document;
            // Fit modes let the image stretch into the visible area; a fixed zoom sizes it from
            // the page's millimetres.
            viewer.HorizontalScrollBarVisibility = zoomMode == PreviewZoomMode.Fixed ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            // FitPage disables both scroll bars so the whole page fits the viewport, while
            // FitWidth keeps vertical scrolling for tall pages.
            viewer.VerticalScrollBarVisibility = zoomMode == PreviewZoomMode.FitPage ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            image.Stretch = System.Windows.Media.Stretch.Uniform;
            // NaN leaves the size unset so Stretch.Uniform fits the image to the space; for
            // example, at 150 % the width is 1.5 × MmToDip(WidthMm).
            image.Width = zoomMode == PreviewZoomMode.Fixed ? WpfUnitConverter.MmToDip(document.WidthMm) * zoomPercent / 100.0 : double.NaN;
            image.Height = zoomMode == PreviewZoomMode.Fixed ? WpfUnitConverter.MmToDip(document.HeightMm) * zoomPercent / 100.0 : double.NaN;
            // A fixed zoom renders at 96 dpi scaled by the percent, so 150 % gives 144 dpi, the
            // same resolution the fit modes use.
            var dpi = zoomMode == PreviewZoomMode.Fixed ? 96.0 * zoomPercent / 100.0 : 144.0;
            // Captures the preview this render belongs to, so a replacement by OpenData during the
            // await can be detected.
            var shown = preview;
            try
            {
                // The await resumes on the UI thread, so the fields and controls below are only
                // touched there.
                var rendered = await shown.RenderPageAsync(page, dpi);
                // A later page change, or data opened meanwhile, may have finished first; only the
                // current page of the current pages is shown.
                if (rendered.PageNumber != page || shown != preview) return;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the MemoryStream is not needed
                // after that.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(rendered.PngBytes);
                bitmap.EndInit();
                bitmap.Freeze();
                image.Source = bitmap;
                // Render diagnostics become the window's tooltip, one per line; when there are
                // none, the tooltip is cleared.
                ToolTip = rendered.Diagnostics.Count == 0 ? null : string.Join(Environment.NewLine, rendered.Diagnostics);
            }
            catch (Exception error)
            {
                MessageBox.Show(this, error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
