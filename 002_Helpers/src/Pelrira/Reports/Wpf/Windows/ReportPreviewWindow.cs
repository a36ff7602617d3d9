using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Printing;

namespace Pelrira.Reports.Wpf.Windows
{
    /// <summary>
    /// Shows report pages rendered by the engine's PreviewDocument, one page at a time, with the
    /// zoom modes of PreviewZoomMode.
    /// </summary>
    public sealed class ReportPreviewWindow : Window
    {
        private readonly PreviewDocument preview;
        private readonly ScrollViewer viewer = new ScrollViewer();
        private readonly Image image = new Image();
        private readonly TextBlock pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        private readonly ComboBox zoom = new ComboBox { MinWidth = 100, Margin = new Thickness(6, 0, 0, 0) };
        private int page;
        private PreviewZoomMode zoomMode;
        private int zoomPercent;

        public ReportPreviewWindow(IReadOnlyList<ReportDocument> documents, ReportPreviewOptions options)
        {
            if (documents == null) throw new ArgumentNullException(nameof(documents));
            options ??= new ReportPreviewOptions();
            // Each document is one page of the preview.
            preview = new PreviewDocument(documents.Select((document, index) => new ResolvedReportPage { Index = index + 1, Document = document }));
            Title = options.Title;
            Width = 900;
            Height = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            page = Math.Min(Math.Max(options.InitialPage, 1), preview.PageCount);
            zoomMode = options.InitialZoomMode;
            zoomPercent = Math.Min(Math.Max(options.InitialZoomPercent, 10), 800);

            var previous = new Button { Content = "<", MinWidth = 32 };
            var next = new Button { Content = ">", MinWidth = 32 };
            previous.Click += (sender, e) => ShowPage(page - 1);
            next.Click += (sender, e) => ShowPage(page + 1);
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(6) };
            if (options.ShowPageNavigation)
            {
                toolbar.Children.Add(previous);
                toolbar.Children.Add(pageText);
                toolbar.Children.Add(next);
            }
            zoom.Items.Add(PreviewZoomMode.FitPage);
            zoom.Items.Add(PreviewZoomMode.FitWidth);
            foreach (var percent in new[] { 50, 75, 100, 150, 200, 400 }) zoom.Items.Add(percent);
            zoom.SelectedItem = zoomMode == PreviewZoomMode.Fixed ? (object)zoomPercent : zoomMode;
            zoom.SelectionChanged += (sender, e) =>
            {
                if (zoom.SelectedItem is PreviewZoomMode mode) zoomMode = mode;
                else if (zoom.SelectedItem is int percent) { zoomMode = PreviewZoomMode.Fixed; zoomPercent = percent; }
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
            Loaded += (sender, e) => ShowPage(page);
        }

        /// <summary>
        /// One line for a status bar: empty with no notices, the notice itself when there is one,
        /// and the first notice with the count of the others when there are more.
        /// </summary>
        public static string NoticeSummary(IReadOnlyList<string> notices)
        {
            if (notices == null || notices.Count == 0) return string.Empty;
            if (notices.Count == 1) return notices[0];
            return string.Format("{0} (+{1} more)", notices[0], notices.Count - 1);
        }

        private async void ShowPage(int number)
        {
            if (number < 1 || number > preview.PageCount) return;
            page = number;
            pageText.Text = string.Format("{0} / {1}", page, preview.PageCount);
            var document = preview.GetPage(page).Document;
            // Fit modes let the image stretch into the visible area; a fixed zoom sizes it from
            // the page's millimetres.
            viewer.HorizontalScrollBarVisibility = zoomMode == PreviewZoomMode.Fixed ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            viewer.VerticalScrollBarVisibility = zoomMode == PreviewZoomMode.FitPage ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            image.Stretch = System.Windows.Media.Stretch.Uniform;
            image.Width = zoomMode == PreviewZoomMode.Fixed ? WpfUnitConverter.MmToDip(document.WidthMm) * zoomPercent / 100.0 : double.NaN;
            image.Height = zoomMode == PreviewZoomMode.Fixed ? WpfUnitConverter.MmToDip(document.HeightMm) * zoomPercent / 100.0 : double.NaN;
            var dpi = zoomMode == PreviewZoomMode.Fixed ? 96.0 * zoomPercent / 100.0 : 144.0;
            try
            {
                var rendered = await preview.RenderPageAsync(page, dpi);
                // A later page change may have finished first; only the current page is shown.
                if (rendered.PageNumber != page) return;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(rendered.PngBytes);
                bitmap.EndInit();
                bitmap.Freeze();
                image.Source = bitmap;
                ToolTip = rendered.Diagnostics.Count == 0 ? null : string.Join(Environment.NewLine, rendered.Diagnostics);
            }
            catch (Exception error)
            {
                MessageBox.Show(this, error.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
