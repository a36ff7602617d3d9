using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using System.Xml;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Maui.Engine.Compatibility;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Maui.Engine.Services;
using Pelrira.Reports.Wpf.Windows;
using Pelrira.Reports.WindowsServer;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : System.Windows.Window
{
    private void OnSpecialPropertyEdit(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.Button { DataContext: PropertyRow row }) return;
        var dialog = new PropertyEditorWindow(row.Property, row.Value)
        {
            Owner = this
        };
        // Converting before applying avoids applying an invalid replacement.
        if (dialog.ShowDialog() != true ||
            !TryConvert(dialog.Value, row.Property.PropertyType, out var converted)) return;
        // An empty target list here means every selected object is locked, or the document locks
        // all objects.
        var multiTargets = PropertyTargets().ToArray();
        if (multiTargets.Length == 0)
        {
            System.Windows.MessageBox.Show(this, Localized("選択中のオブジェクトはロックされています。", "Selected objects are locked."), "確認",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // History is captured once before all targets are changed, so a multi-object edit undoes
        // as one step.
        history.Capture(document);
        foreach (var target in multiTargets)
        {
            row.Property.SetValue(target, converted);
            // The touched property name is recorded on each target after its value is set.
            target.TouchFormatting(row.Property.Name);
        }
        dirty = true;
        Render();
    }
    private void OnObjectSelectorChanged(object sender, SelectionChangedEventArgs e)
    {
        // Programmatic updates to the selector must not re-run selection logic.
        if (updatingUi) return;
        // Index 0 of the selector is the document itself, so object entries are offset by one.
        if (ObjectSelector.SelectedIndex == 0)
        {
            selected = null;
            selection.Clear();
            propertyTarget = document;
            Render();
            return;
        }
        var index = ObjectSelector.SelectedIndex - 1;
        // A stale selector index, for example after objects were removed, is ignored rather than
        // indexing out of range.
        if (index < 0 || index >= document.Objects.Count) return;
        selected = document.Objects[index];
        propertyTarget = selected;
        selection.Clear();
        selection.Add(selected);
        Render();
    }
    private IEnumerable<object> PropertyTargets()
    {
        // Only ordinary report objects accept multi-selection edits; locked
        // objects, or all objects while the document locks them, are excluded.
        if (!ReferenceEquals(propertyTarget, document))
            return selection.Where(item => !item.Locked && !document.ObjectsLocked).Cast<object>();
        return [document];
    }

    // File operations keep the in-memory document untouched until validation
    // succeeds, then atomically discard stale render/cache state.
    private async Task NewDocumentAsync()
    {
        if (!await ConfirmCanReplaceAsync()) return;
        document = CreateNewDocument();
        propertyTarget = document;
        path = null;
        selected = null;
        selection.Clear();
        dirty = false;
        history.Clear();
        renderedObjectCache.Clear();
        renderedObjectPlacement?.Clear();
        ShowLoadNotices(document);
        Render();
    }

    private static ReportDocument CreateNewDocument()
    {
        // The Windows designer starts from A4 because it is the broadly
        // compatible production default and remains fully overridable.
        return new ReportDocument
        {
            Title = "新規帳票",
            Paper = PaperKind.A4Portrait
        };
    }

    /// <summary>
    /// Shows the WPF file picker, reads a single design document and
    /// transactionally replaces the active designer state.
    /// </summary>
    /// <returns>A task that completes once the open operation and render refresh finish.</returns>
    private async Task OpenAsync()
    {
        var dialog = new OpenFileDialog
        {
            Filter = "帳票定義 (*.xml;*.json)|*.xml;*.json|XML帳票定義 (*.xml)|*.xml|JSON帳票定義 (*.json;*.rcdesign.json)|*.json;*.rcdesign.json"
        };
        if (dialog.ShowDialog() != true) return;
        await OpenPathAsync(dialog.FileName);
    }

    private async Task OpenPathAsync(string filePath)
    {
        // A startup, drop or MRU path can race with external deletion; report
        // the error and remove unavailable entries from persisted settings.
        if (!File.Exists(filePath))
        {
            System.Windows.MessageBox.Show(this, "選択したファイルは見つかりません。", "開く", MessageBoxButton.OK, MessageBoxImage.Warning);
            // A missing file is dropped from the recent list even when the path came from a drop
            // or startup argument.
            settings.RemoveRecent(filePath);
            return;
        }
        if (!await ConfirmCanReplaceAsync()) return;
        ReportDocument loaded;
        try
        {
            // The format is chosen by extension. Anything not recognised as JSON is read as XML.
            loaded = IsJson(filePath)
                ? await JsonDesignStore.LoadAsync(filePath, true)
                : PrintDefineXmlReader.Read(filePath, true);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(this, LoadFailureMessage(ex), "開く", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        // Designer state is replaced only after a successful load, so a parse error leaves the
        // open document and its path untouched.
        document = loaded;
        path = filePath;
        propertyTarget = document;
        selected = null;
        selection.Clear();
        dirty = false;
        history.Clear();
        renderedObjectCache.Clear();
        renderedObjectPlacement?.Clear();
        // Only successful opens enter the MRU list, so the menu remains a list
        // of validated document paths rather than arbitrary command history.
        settings.AddRecent(path);
        // Apply the design's preferred editing zoom after a successful load.
        SetFixedZoom(loaded.DesignScalePercent / 100d);
        ShowLoadNotices(loaded);
        // A render failure after a successful open is reported, but the loaded document stays
        // active.
        try
        {
            Render();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(this, ex.Message, "拡大率", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// JSON and XML errors report the parser's line and position. Other errors fall back to the
    /// exception message.
    /// </summary>
    internal static string LoadFailureMessage(Exception error) => error switch
    {
        JsonException json => $"行 {json.LineNumber + 1}, 列 {json.BytePositionInLine + 1} で読み取れません。",
        XmlException xml => $"行 {xml.LineNumber}, 列 {xml.LinePosition} で読み取れません。",
        UnauthorizedAccessException => "閲覧権限がないためファイルを開けません。",
        FileNotFoundException => "選択したファイルは見つかりません。",
        _ => "読み込み失敗: " + error.Message
    };

    private void ShowLoadNotices(ReportDocument loaded)
    {
        var notices = LoadNotices(loaded);
        LoadNoticeStatus.Text = ReportPreviewWindow.NoticeSummary(notices);
        // The tooltip is cleared when there are no notices instead of showing an empty string.
        LoadNoticeStatus.ToolTip = notices.Count == 0 ? null : string.Join(Environment.NewLine, notices);
        // Screen readers expose toolbar status through accessibility metadata.
        AutomationProperties.SetHelpText(LoadNoticeStatus, string.Join(Environment.NewLine, notices));
    }

    // Deduplicate in load order so merged source reports cannot repeat the
    // same diagnostic many times across the visible summary and tooltip.
    internal static IReadOnlyList<string> LoadNotices(ReportDocument loaded) =>
        loaded.LoadDiagnostics.Where(text => !string.IsNullOrWhiteSpace(text)).Distinct(StringComparer.Ordinal).ToArray();

    private void OnFileDragOver(object sender, DragEventArgs e)
    {
        // Drag-over uses the same single-file and extension check as the drop, so the cursor
        // matches what the drop will accept.
        e.Effects = TryGetSingleDesignFile(e.Data, out _) ? System.Windows.DragDropEffects.Copy : System.Windows.DragDropEffects.None;
        e.Handled = true;
    }

    private async void OnFileDrop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop) ||
            e.Data.GetData(System.Windows.DataFormats.FileDrop) is not string[] paths) return;
        // Multiple files get their own message, separate from the wrong-extension case.
        if (paths.Length != 1)
        {
            System.Windows.MessageBox.Show(this, "開けるのはファイルを1つだけです。", "ファイルを開く", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        if (!TryGetSingleDesignFile(e.Data, out var filePath))
        {
            System.Windows.MessageBox.Show(this, "ドロップしたファイルはXML/JSONの帳票定義ではありません。", "ファイルを開く", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        await OpenPathAsync(filePath);
    }

    private static bool TryGetSingleDesignFile(System.Windows.IDataObject data, out string filePath)
    {
        filePath = null;
        if (!data.GetDataPresent(System.Windows.DataFormats.FileDrop) ||
            data.GetData(System.Windows.DataFormats.FileDrop) is not string[] { Length: 1 } paths)
            return false;
        var extension = Path.GetExtension(paths[0]);
        if (!extension.Equals(".xml", StringComparison.OrdinalIgnoreCase) &&
            !extension.Equals(".json", StringComparison.OrdinalIgnoreCase) &&
            !extension.Equals(DesignFilePatterns.RelativeJsonExtension, StringComparison.OrdinalIgnoreCase) &&
            !extension.Equals(DesignFilePatterns.AbsoluteJsonExtension, StringComparison.OrdinalIgnoreCase))
            return false;
        filePath = paths[0];
        return true;
    }

    /// <summary>
    /// Startup paths are made absolute, so the stored path and the recent entry do not depend on
    /// the working directory.
    /// </summary>
    internal Task OpenStartupPathAsync(string filePath) => OpenPathAsync(Path.GetFullPath(filePath));

    private void OnRecentFiles(object sender, RoutedEventArgs e)
    {
        var menu = new System.Windows.Controls.ContextMenu();
        // Missing files are hidden from the menu but stay in the settings until an open attempt
        // removes them.
        var available = settings.RecentFiles.Where(File.Exists).ToArray();
        if (available.Length == 0) menu.Items.Add(new System.Windows.Controls.MenuItem { Header = "最近使ったファイルはありません", IsEnabled = false });
        foreach (var recentPath in available)
        {
            var item = new System.Windows.Controls.MenuItem { Header = recentPath, ToolTip = recentPath };
            // Each handler captures its own loop variable, so every item opens its own path.
            item.Click += async (_, _) => await OpenPathAsync(recentPath);
            menu.Items.Add(item);
        }
        menu.PlacementTarget = sender as UIElement;
        menu.IsOpen = true;
    }

    // Save operations are coordinated through one guarded path: validate
    // document state, obtain/transfer the target, publish the trial file and
    // refresh localized UI only after the service-level result is known.
    private async Task<DesignerSaveOutcome> SaveAsync(bool saveAs = false)
    {
        // A second save while one is running reports Denied and never starts another write.
        if (saving) return DesignerSaveOutcome.Denied;
        CommitPendingPropertyEdit();
        var target = saveAs || path == null ? ChooseSavePath() : path;
        if (target == null) return DesignerSaveOutcome.Cancelled;
        // The write works on a cloned snapshot, so the saved content is fixed at this moment
        // regardless of what happens to the live document during the await.
        var snapshot = document.Clone();
        saving = true;
        var wasEnabled = IsEnabled;
        // The window is disabled for the whole save and restored to its previous state, not forced
        // to enabled, so a window that was already disabled stays that way.
        IsEnabled = false;
        DesignerSaveResult result;
        try
        {
            // The save service chooses the candidate path passed to the writer. The document is
            // written only through this callback.
            result = await saveService.SaveAsync(target, candidate => WriteDefinitionAsync(snapshot, candidate));
            ApplySaveResult(result, target);
            return result.Outcome;
        }
        finally
        {
            IsEnabled = wasEnabled;
            saving = false;
        }
    }

    private static Task WriteDefinitionAsync(ReportDocument snapshot, string target) =>
        Task.Run(async () =>
        {
            if (IsJson(target)) await JsonDesignStore.SaveAsync(snapshot, target, true).ConfigureAwait(false);
            else PrintDefineXmlWriter.Write(snapshot, target);
        });

    private void ApplySaveResult(DesignerSaveResult result, string target)
    {
        // The remaining trial count is refreshed for every outcome, including failures and
        // denials.
        trialSavesRemaining = result.Remaining;
        if (result.Outcome == DesignerSaveOutcome.Saved)
        {
            path = target;
            dirty = false;
            // Recent entries are added only after a committed save to avoid exposing
            // transient trial paths or failed overwrite decisions in the recent-files list.
            settings.AddRecent(target);
            Render();
        }
        else if (result.Outcome == DesignerSaveOutcome.Failed)
            System.Windows.MessageBox.Show(this, SaveFailureMessage(result.Error), "保存", MessageBoxButton.OK, MessageBoxImage.Error);
        else if (result.Outcome == DesignerSaveOutcome.Denied)
            System.Windows.MessageBox.Show(this, "天の保存回数を使い切りました。無限に保存できる機能を購入してください。", "保存回数上限", MessageBoxButton.OK, MessageBoxImage.Information);
        // The saved file remains authoritative even when the trial-success side
        // effect cannot be persisted; the warning reports the diagnostic.
        if (result.Diagnostic != null)
            System.Windows.MessageBox.Show(this, "保存後の利用回数計算に失敗しました。ファイルは保存済みです。" + result.Diagnostic, "保存回数上限", MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    // Any action that can replace or close the document prompts first. "No"
    // intentionally allows the pending action, while cancel retains the
    // current document and UI state exactly as it was.
    private async Task<bool> ConfirmCanReplaceAsync()
    {
        // While a save is in progress, replacing or closing is refused, so a document cannot be
        // swapped out mid-write.
        if (saving) return false;
        CommitPendingPropertyEdit();
        if (!dirty) return true;
        var result = System.Windows.MessageBox.Show(this, Localized("帳票に変更があります。保存しますか？", "Save changes to the report?"), "確認",
            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (result == MessageBoxResult.Cancel) return false;
        if (result == MessageBoxResult.No) return true;
        // Only a completed save allows the pending action. Cancelled, failed or denied saves keep
        // the current document.
        return await SaveAsync() == DesignerSaveOutcome.Saved;
    }

    private async void OnSaveAs(object sender, RoutedEventArgs e) => await SaveAsync(true);
    private async void OnSaveAndClose(object sender, RoutedEventArgs e)
    {
        // The window closes only after a successful save. Any other outcome leaves it open.
        if (await SaveAsync() == DesignerSaveOutcome.Saved) Close();
    }

    // The save dialog separates browsing/extension selection from the actual
    // atomic write; SaveAsync owns overwrite/trial checks after this method.
    private string ChooseSavePath()
    {
        var dialog = new SaveFileDialog
        {
            Filter = "JSON帳票定義 (*.json;*.rcdesign.json)|*.json;*.rcdesign.json|XML帳票定義 (*.xml)|*.xml",
            DefaultExt = ".xml",
            FileName = string.IsNullOrWhiteSpace(document.Title) ? "report" : document.Title
        };
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    private static bool IsJson(string filePath)
    {
        var extension = Path.GetExtension(filePath);
        return extension is not null &&
            (extension.Equals(".json", StringComparison.OrdinalIgnoreCase) ||
             extension.Equals(DesignFilePatterns.AbsoluteJsonExtension, StringComparison.OrdinalIgnoreCase));
    }

    private void OnPdf(object sender, RoutedEventArgs e)
    {
        CommitPendingPropertyEdit();
        var dialog = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf",
            DefaultExt = ".pdf",
            FileName = string.IsNullOrWhiteSpace(document.Title) ? "report" : document.Title
        };
        if (dialog.ShowDialog() != true) return;
        var snapshot = document.Clone();
        var window = new PreviewOperationWindow("PDFを出力しています...", token => Task.Run(() =>
        {
            // The snapshot is rendered on a worker thread, so later edits in the designer cannot
            // change the exported PDF.
            var bytes = new Pelrira.Reports.WindowsServer.WindowsServerPdfExporter().Render(new[] { snapshot }, new PdfRenderOptions(), token);
            // The token is checked again after rendering, so a cancellation during the render
            // never touches the target file.
            token.ThrowIfCancellationRequested();
            WriteAllBytesAtomically(dialog.FileName, bytes);
        }, token))
        { Owner = this };
        window.ShowDialog();
        if (window.Error != null)
            System.Windows.MessageBox.Show(this, window.Error.Message, "PDF保存", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    // Replacement is temporary-file transactional: failures before the final
    // move leave an existing PDF untouched and the finally block removes the
    // orphaned incomplete sibling.
    private static void WriteAllBytesAtomically(string target, byte[] bytes)
    {
        var directory = Path.GetDirectoryName(target) ?? ".";
        Directory.CreateDirectory(directory);
        // The temporary file sits in the target's own directory, so the final move is a rename on
        // the same volume. The GUID keeps concurrent exports from colliding.
        var temporary = Path.Combine(directory, "." + Path.GetFileName(target) + "." + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            File.WriteAllBytes(temporary, bytes);
            // The move overwrites an existing file. Until this line succeeds, the previous file
            // stays intact.
            File.Move(temporary, target, true);
        }
        finally { if (File.Exists(temporary)) File.Delete(temporary); }
    }

    /// <summary>
    /// Opens the current document in the preview window after blocking preview when
    /// an image exists but its local file cannot be resolved. This prevents users from
    /// seeing an incomplete preview that no longer matches print or PDF output.
    /// </summary>
    /// <param name="sender">The object that raised the command.</param>
    /// <param name="e">The routed command event arguments.</param>
    private void OnPreview(object sender, RoutedEventArgs e)
    {
        CommitPendingPropertyEdit();
        // Only local images are checked. Empty paths and HTTP URLs never block the preview.
        var missingImage = document.Objects.FirstOrDefault(item =>
            item.Kind == ReportObjectKind.Image &&
            !string.IsNullOrWhiteSpace(item.ImagePath) &&
            !ImageUrlFetcher.IsHttpUrl(item.ImagePath) &&
            LocalImagePathPolicy.ResolveLocalFile(item.ImagePath) == null);
        if (missingImage != null)
        {
            System.Windows.MessageBox.Show(this, Localized("指定された画像が見つかりません: ", "The image file was not found: ") + missingImage.ImagePath, Localized("プレビューできません", "Cannot preview"),
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        Window preview = new ReportPreviewWindow(new[] { document }, new ReportPreviewOptions { Title = "プレビュー - " + document.Title })
        {
            Owner = this
        };
        preview.ShowDialog();
    }

    private void OnPrint(object sender, RoutedEventArgs e)
    {
        CommitPendingPropertyEdit();
        var settings = new ReportPrintSettingsWindow { Owner = this };
        // Cancel leaves the designer unchanged and avoids touching the printer.
        if (!settings.ShowDialog().GetValueOrDefault()) return;
        PrintWithProgress(new[] { document }, settings.Options);
    }

    private void CommitPendingPropertyEdit()
    {
        // Property controls update their source when focus leaves an editor or
        // the inspector. Printing can start from a menu click or keyboard
        // shortcut while that editor is still focused, so make the conversion
        // deterministic before the print job snapshot is prepared.
        if (!PropertyInspector.IsKeyboardFocusWithin)
            return;
        // Only a focused TextBox has its binding pushed explicitly before focus moves away.
        if (Keyboard.FocusedElement is System.Windows.Controls.TextBox textBox)
            textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
        // Moving focus to the canvas ends the editor's focus, which commits bindings that update
        // on lost focus.
        Keyboard.Focus(DesignCanvas);
    }

    internal void PrintWithProgress(IReadOnlyList<ReportDocument> pages, WindowsPrintOptions options)
    {
        // The same controller is passed to the print options and the progress window, so
        // cancelling from the dialog reaches the print jobs.
        var controller = new CancellablePrintController();
        options.Controller = controller;
        var jobs = new GdiPageRenderer().CreatePrintJobs(pages, document.Title, options);
        var progress = new ReportPrintProgressWindow(controller, () =>
        {
            // Dispose every print job only after printing completes or fails.
            try
            {
                // Jobs print in order. An exception stops the remaining jobs, but every job is
                // still disposed.
                foreach (var job in jobs) job.Print();
            }
            finally
            {
                foreach (var job in jobs) job.Dispose();
            }
        }) { Owner = this };
        progress.ShowDialog();
        if (progress.Error != null)
            System.Windows.MessageBox.Show(this, progress.Error.Message, "印刷", MessageBoxButton.OK, MessageBoxImage.Error);
    }

    /// <summary>
    /// Handles Ctrl+wheel zoom without intercepting ordinary vertical scrolling
    /// inside the ScrollViewer.
    /// </summary>
    private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Without Ctrl the event is left unhandled, so the ScrollViewer scrolls normally.
        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            return;
        // Only the sign of the delta is used, so one wheel notch moves exactly one zoom level
        // whatever its magnitude.
        StepZoom(Math.Sign(e.Delta));
        e.Handled = true;
    }

    private void OnZoomIn(object sender, RoutedEventArgs e) => StepZoom(1);
    private void OnZoomOut(object sender, RoutedEventArgs e) => StepZoom(-1);

    private void StepZoom(int direction)
    {
        // The 0.001 tolerance makes a zoom that already equals a level step past it rather than
        // onto it. At 1.0 with a 1.0 level, zooming in picks the next larger level.
        var index = direction > 0
            ? Array.FindIndex(ZoomLevels, level => level > zoom + 0.001)
            : Array.FindLastIndex(ZoomLevels, level => level < zoom - 0.001);
        // When no level lies beyond the current zoom in that direction, the zoom pins to the last
        // or first level instead of doing nothing.
        var candidate = index >= 0
            ? ZoomLevels[index]
            : (direction > 0 ? ZoomLevels[^1] : ZoomLevels[0]);
        SetFixedZoom(candidate);
    }

    private void OnZoomSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Ignore startup/programmatic selection changes that only synchronize
        // the combo box with an already-applied zoom value.
        if (!IsInitialized || updatingZoomSelector) return;
        if (ZoomSelector.SelectedItem is not System.Windows.Controls.ComboBoxItem { Tag: string tag }) return;
        // Percent tags are parsed with the invariant culture, so "150%" always gives 1.5 whatever
        // the UI locale.
        if (tag.EndsWith('%') && double.TryParse(tag[..^1], System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var percentage))
        {
            SetFixedZoom(percentage / 100d);
            return;
        }
        var previousMode = zoomMode;
        zoomMode = tag == "全体表示" ? DesignerZoomMode.FitAll
            : tag == "幅に合わせる" ? DesignerZoomMode.FitWidth
            : tag == "高さに合わせる" ? DesignerZoomMode.FitHeight
            : DesignerZoomMode.Custom;
        if (zoomMode == DesignerZoomMode.Custom)
        {
            var input = new ZoomInputWindow(zoom * 100d) { Owner = this };
            if (input.ShowDialog() == true)
            {
                SetFixedZoom(input.ZoomPercent / 100d);
            }
            else
            {
                // A cancelled custom input restores the previous mode and resynchronises the combo
                // box with it.
                zoomMode = previousMode;
                UpdateZoomSelector();
            }
            return;
        }
        RecalculateFittedZoom(true);
    }

    private void SetFixedZoom(double value)
    {
        zoomMode = DesignerZoomMode.Fixed;
        // Every fixed zoom is clamped to 25 %–400 %, so a design scale of 500 becomes 4.0 and one
        // of 10 becomes 0.25.
        zoom = Math.Clamp(value, 0.25, 4.0);
        ApplyZoom();
    }

    private void RecalculateFittedZoom(bool force = false)
    {
        // Fixed and Custom modes keep their zoom on resize. A forced call, made when a fit option
        // is just chosen, always recalculates.
        if (!force && (zoomMode == DesignerZoomMode.Fixed || zoomMode == DesignerZoomMode.Custom))
            return;
        // The viewport reports zero before the first layout pass. Skipping then keeps the current
        // zoom instead of collapsing it to the minimum.
        if (DesignerScroll.ViewportWidth <= 0 || DesignerScroll.ViewportHeight <= 0)
            return;
        const double pageMargin = 60;
        const double breathingRoom = 24;
        // Both fits subtract the fixed 60 and 24 DIP margins before dividing by the page size, and
        // each is floored at 0.25. For example, a viewport 1000 wide and a page 794 wide give
        // (1000 - 84) / 794 ≈ 1.15.
        var fitWidth = Math.Max(0.25, (DesignerScroll.ViewportWidth - pageMargin - breathingRoom) / Math.Max(1, Page.Width));
        // Math.Max(1, …) keeps a zero or tiny page height from dividing by zero or producing an
        // enormous zoom.
        var fitHeight = Math.Max(0.25, (DesignerScroll.ViewportHeight - pageMargin - breathingRoom) / Math.Max(1, Page.Height));
        var next = zoomMode switch
        {
            DesignerZoomMode.FitAll => Math.Min(fitWidth, fitHeight),
            DesignerZoomMode.FitWidth => fitWidth,
            DesignerZoomMode.FitHeight => fitHeight,
            _ => zoom
        };
        // Fitted zooms use the same 0.25–4.0 range as fixed zooms, so very large viewports still
        // stop at 400 %.
        zoom = Math.Clamp(next, 0.25, 4.0);
        ApplyZoom();
    }

    private void QueueFitZoomRecalculation()
    {
        // Several resize or layout triggers before the dispatcher runs share one queued
        // recalculation. The flag is cleared inside the callback so a later change can queue
        // again.
        if (zoomMode == DesignerZoomMode.Fixed ||
            zoomMode == DesignerZoomMode.Custom ||
            fitZoomRecalculationQueued)
            return;
        fitZoomRecalculationQueued = true;
        // Loaded priority runs after layout, so the ScrollViewer's viewport sizes are current when
        // the fit is computed.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            fitZoomRecalculationQueued = false;
            RecalculateFittedZoom(force: false);
        });
    }

    private void UpdateDpi()
    {
        var dpi = VisualTreeHelper.GetDpi(this);
        DpiText.Text = $"DPI: {dpi.PixelsPerInchX:F0}  系: {dpi.DpiScaleX:P0}";
        // The device scale is kept for canvas rasterisation, and the canvas is rescheduled to
        // re-render at the new DPI.
        canvasPixelsPerDip = dpi.PixelsPerDip;
        ScheduleCanvasRasterRefresh();
    }

    private static double MmToDip(double mm) => WpfUnitConverter.MmToDip(mm);
    private static double DipToMm(double dip) => WpfUnitConverter.DipToMm(dip);

    private Brush CreateGridBrush()
    {
        return DesignerGrid.CreateBrush(document);
    }
}
