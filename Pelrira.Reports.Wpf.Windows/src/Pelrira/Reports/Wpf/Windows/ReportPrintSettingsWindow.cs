/*
 * Collects printer, copies, page range, collation and margin settings in a dialog and, on OK,
 * validates them into a new WindowsPrintOptions. The constructor seeds the controls from optional
 * initial options, clamping copies and pages to their valid ranges and converting margins from
 * hundredths of an inch to millimetres; OK converts them back. Installed printers are enumerated
 * off the UI thread when the window loads, or when the drop-down opens with at most one entry, and
 * a guard flag keeps loads from overlapping. When the page count is unknown, the page range may
 * stay open-ended.
 */
using System;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pelrira.Reports.Wpf.Windows
{
    public partial class ReportPrintSettingsWindow : Window
    {
        /// <summary>
        /// Not shown in the dialog; it is copied unchanged from the initial options into the
        /// result.
        /// </summary>
        private readonly bool cutByPage;
        /// <summary>
        /// Null when the caller gives no page count, which allows an empty To page and removes the
        /// upper bound.
        /// </summary>
        private readonly int? pageCount;

        public WindowsPrintOptions Options { get; private set; }

        public ReportPrintSettingsWindow(WindowsPrintOptions initial = null) : this(initial, null) { }

        public ReportPrintSettingsWindow(WindowsPrintOptions initial, int pageCount)
            : this(initial, (int?)pageCount) { }

        private ReportPrintSettingsWindow(WindowsPrintOptions initial, int? pageCount)
        {
            // A null pageCount compares false, so only a known count below 1 is rejected.
            if (pageCount < 1) throw new ArgumentOutOfRangeException(nameof(pageCount));
            this.pageCount = pageCount;
            cutByPage = initial?.CutByPage == true;
            InitializeComponent();
            if (!string.IsNullOrWhiteSpace(initial?.PrinterName))
            {
                // The saved printer is added as the only item so it appears selected before
                // enumeration finishes.
                Printers.Items.Add(initial.PrinterName);
                Printers.SelectedIndex = 0;
            }
            Loaded += Settings_Loaded;
            Printers.DropDownOpened += Printers_DropDownOpened;
            if (initial != null)
            {
                // Clamped to 1-999, the same range OK_Click accepts; 0 becomes 1 and 1500 becomes
                // 999.
                Copies.Text = Math.Min(Math.Max(initial.Copies, 1), 999).ToString(CultureInfo.CurrentCulture);
                LeftMargin.Text = ToMillimetres(initial.LeftHundredthsInch);
                TopMargin.Text = ToMillimetres(initial.TopHundredthsInch);
                RightMargin.Text = ToMillimetres(initial.RightHundredthsInch);
                BottomMargin.Text = ToMillimetres(initial.BottomHundredthsInch);
                FitToMargins.IsChecked = initial.ScaleToFitMargins;
            }
            // From defaults to 1 and is clamped into 1..pageCount, with no upper bound when the
            // count is unknown.
            FromPage.Text = Math.Min(Math.Max(initial?.FromPage ?? 1, 1), pageCount ?? int.MaxValue)
                .ToString(CultureInfo.CurrentCulture);
            // With a known count, To defaults to the last page and is clamped like From; otherwise
            // it keeps the initial value or stays empty.
            ToPage.Text = pageCount.HasValue
                ? Math.Min(Math.Max(initial?.ToPage ?? pageCount.Value, 1), pageCount.Value)
                    .ToString(CultureInfo.CurrentCulture)
                : (initial?.ToPage?.ToString(CultureInfo.CurrentCulture) ?? string.Empty);
            // A null Collate counts as true; only an explicit false leaves the box unchecked.
            Collate.IsChecked = initial?.Collate != false;
        }

        private async void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the load-time enumeration run once even if Loaded fires again.
            Loaded -= Settings_Loaded;
            await LoadPrintersAsync();
        }

        private async void Printers_DropDownOpened(object sender, EventArgs e)
        {
            // More than one item means a real list was already loaded; an empty box or one holding
            // only the seeded name triggers enumeration.
            if (Printers.Items.Count > 1)
                return;
            await LoadPrintersAsync();
        }

        private bool loadingPrinters;

        private async Task LoadPrintersAsync()
        {
            if (loadingPrinters)
                return;
            // Reset in finally, so a failed enumeration still allows a later retry.
            loadingPrinters = true;
            (string[], string) printerSet;
            try
            {
                try
                {
                    // PrinterSettings and InstalledPrinters are read on a pool thread; the await
                    // returns to the UI thread for the control updates below.
                    printerSet = await Task.Run(() =>
                    {
                        var settings = new PrinterSettings();
                        return (PrinterSettings.InstalledPrinters.Cast<string>().ToArray(), settings.PrinterName);
                    });
                }
                catch (Exception error)
                {
                    // On failure the existing items stay and the reason goes into the tooltip,
                    // only while the window is still loaded.
                    if (IsLoaded)
                        Printers.ToolTip = "Installed printers could not be enumerated" + Environment.NewLine + error.Message;
                    return;
                }
            }
            finally { loadingPrinters = false; }
            // The window may have closed during the await.
            if (!IsLoaded)
                return;
            // The current selection is kept if it is still installed; otherwise the system default
            // printer is selected, and failing that the first entry.
            string selected = Printers.SelectedItem as string;
            Printers.Items.Clear();
            foreach (string printer in printerSet.Item1) Printers.Items.Add(printer);
            Printers.SelectedItem = selected;
            if (Printers.SelectedIndex < 0 && !string.IsNullOrWhiteSpace(printerSet.Item2))
                Printers.SelectedItem = printerSet.Item2;
            if (Printers.SelectedIndex < 0 && Printers.Items.Count > 0) Printers.SelectedIndex = 0;
            Printers.ToolTip = null;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string printer = Printers.SelectedItem as string;
            int copies, from, margin;
            int? to;
            if (printer == null || string.IsNullOrWhiteSpace(printer) ||
                !int.TryParse(Copies.Text, out copies) || copies < 1 || copies > 999 ||
                !PageRange(FromPage.Text, ToPage.Text, pageCount, out from, out to) ||
                !Margin(LeftMargin.Text, out margin) || !Margin(TopMargin.Text, out int top) ||
                !Margin(RightMargin.Text, out int right) || !Margin(BottomMargin.Text, out int bottom))
            {
                MessageBox.Show(this, pageCount.HasValue
                        ? string.Format("Copies must be 1-999, pages must form a valid range within 1-{0}, and margins must be 0-100 mm.", pageCount)
                        : "Copies must be 1-999, pages must form a valid lower-to-higher range, and margins must be 0-100 mm.",
                    "Invalid print settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Options = new WindowsPrintOptions
            {
                PrinterName = printer,
                Copies = copies,
                Collate = Collate.IsChecked == true,
                FromPage = from,
                ToPage = to,
                LeftHundredthsInch = margin,
                TopHundredthsInch = top,
                RightHundredthsInch = right,
                BottomHundredthsInch = bottom,
                ScaleToFitMargins = FitToMargins.IsChecked == true,
                CutByPage = cutByPage,
            };
            // Setting DialogResult closes the dialog with Options filled; invalid input returns
            // earlier and leaves Options unchanged.
            DialogResult = true;
        }

        private static bool PageRange(string fromText, string toText, int? pageCount, out int from, out int? to)
        {
            to = null;
            if (!int.TryParse(fromText, out from) || from < 1) return false;
            // An empty To page is valid only when the page count is unknown, leaving to null; From
            // 3 with an empty To passes with no count but fails with a count of 10.
            if (string.IsNullOrWhiteSpace(toText)) return pageCount == null;
            // To must not precede From or exceed a known count, so From is bounded above only
            // through To.
            if (!int.TryParse(toText, out int parsedTo) || parsedTo < from ||
                pageCount.HasValue && parsedTo > pageCount.Value)
                return false;
            to = parsedTo;
            return true;
        }

        private static bool Margin(string text, out int hundredthsInch)
        {
            double millimetres;
            hundredthsInch = 0;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out millimetres) ||
                double.IsNaN(millimetres) || double.IsInfinity(millimetres) ||
                millimetres < 0 || millimetres > 100)
                return false;
            // Converts millimetres to hundredths of an inch, rounding half to even; 12.7 mm gives
            // 50, and 100 mm gives 393.7, stored as 394.
            hundredthsInch = (int)Math.Round(millimetres / 25.4 * 100d);
            return true;
        }

        private static string ToMillimetres(int hundredthsInch) =>
            (hundredthsInch * 25.4d / 100).ToString("0.##", CultureInfo.CurrentCulture);
    }
}
