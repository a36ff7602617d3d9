/*
 * Backs the designer window's settings, language and clipboard behaviour. It detects keyboard
 * focus in the toolbox, moves or resizes the selection from the keyboard, and shows the help,
 * license, about and third-party notice dialogs. It switches the UI language by walking the visual
 * tree through a two-way translation table. Copy and paste keep an internal object list alongside
 * a JSON copy on the system clipboard, and the system clipboard decides whether the internal list
 * is still valid. Closing prompts for unsaved changes and persists window size, column widths and
 * zoom. Startup restores those values through ApplyUserSettings, which relies on the zoom and
 * language helpers defined here.
 */
using System.ComponentModel;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Localization;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Maui.Engine.Licensing;
using Pelrira.Reports.Wpf.Windows;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Walks up the visual tree from the keyboard-focused element, starting with the element
    /// itself. It returns true as soon as any ancestor is a Button whose Tag equals one of nine
    /// string-table entries. With no focused element, or one that is not a DependencyObject, the
    /// loop never runs and the result is false.
    /// </summary>
    static bool IsToolboxKeyboardFocus()
    {
        for (var element = Keyboard.FocusedElement as DependencyObject; element is not null; element = VisualTreeHelper.GetParent(element))
        {
            if (element is Button { Tag: string tag }
                && (tag == StringTable.GetString261()
                    || tag == StringTable.GetString358()
                    || tag == StringTable.GetString294()
                    || tag == StringTable.GetString301()
                    || tag == StringTable.GetString363()
                    || tag == StringTable.GetString219()
                    || tag == StringTable.GetString299()
                    || tag == StringTable.GetString364()
                    || tag == StringTable.GetString222()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Locked items are skipped, and when the whole document is locked nothing changes. History is
    /// captured only when at least one item will move, so a key press on a locked selection adds no
    /// empty undo step. The capture must come before the geometry change so undo restores the old
    /// positions.
    /// </summary>
    void ChangeSelectionByKeyboard(DesignerDirection direction, bool resize)
    {
        var changed = selection.Where(item => !item.Locked && !document.ObjectsLocked).ToArray();
        if (changed.Length == 0) return;
        history.Capture(document);
        DesignerKeyboardGeometry.Change(document, changed, direction, resize);
        dirty = true;
        Render();
        RefreshInspectorAfterGeometryChange();
    }

    void ShowDesignerHelpLegacy() => MessageBox.Show(this, HelpText(),
        Localized(StringTable.GetString365(), StringTable.GetString366()), MessageBoxButton.OK, MessageBoxImage.Information);

    void ShowDesignerHelp() => MessageBox.Show(
        this,
        HelpText(),
        Localized(StringTable.GetString365(), StringTable.GetString366()),
        MessageBoxButton.OK,
        MessageBoxImage.Information);

    /// <summary>
    /// Help text comes from one of two string-table entries, chosen by the same IsEnglish test that
    /// Localized uses.
    /// </summary>
    string HelpText() => IsEnglish ? StringTable.GetString368() : StringTable.GetString367();

    void OnHelpMenu(object sender, RoutedEventArgs e) => ShowDesignerHelp();
    /// <summary>
    /// Builds the message from the product licensing flags, the license e-mail and the save
    /// service's remaining-save count. When the save status carries a message or the product info
    /// has a diagnostic, only a fixed localized note is appended; neither detail text is shown.
    /// </summary>
    void OnLicenseInfo(object sender, RoutedEventArgs e)
    {
        var status = saveService.ReadStatus();
        var licenseInfo = DesignerLicenseInfo.BuildMessage(
            ReportsProductInfo.IsLicensed,
            ReportsProductInfo.IsTrial,
            ReportsProductInfo.GetLicenseEmailAddr(),
            status.RemainingSaves,
            IsEnglish);
        if (status.Message is not null
            || ReportsProductInfo.Diagnostic is not null)
        {
            licenseInfo += Localized(
                StringTable.GetString369(),
                StringTable.GetString370());
        }
        MessageBox.Show(this, licenseInfo, Localized(StringTable.GetString371(), StringTable.GetString372()), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    void OnAbout(object sender, RoutedEventArgs e)
    {
        var about = new AboutWindow(IsEnglish) { Owner = this };
        about.ShowDialog();
    }

    /// <summary>
    /// Looks for the notices file beside the executable first. If it is not there, it tries a
    /// fallback path: the base directory joined with one segment repeated five times, then a folder
    /// segment and the same file name. The file is opened through the shell so its associated
    /// application handles it; if neither path exists, a message box is shown instead.
    /// </summary>
    void OnThirdPartyNotices(object sender, RoutedEventArgs e)
    {
        var notices = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, StringTable.GetString373()));
        if (!File.Exists(notices)) notices = Path.GetFullPath(Path.Combine(
            AppContext.BaseDirectory, StringTable.GetString374(), StringTable.GetString374(), StringTable.GetString374(), StringTable.GetString374(), StringTable.GetString374(),
            StringTable.GetString375(), StringTable.GetString373()));
        if (File.Exists(notices))
        {
            _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(notices)
            {
                UseShellExecute = true,
            });
        }
        else MessageBox.Show(this, StringTable.GetString376(), StringTable.GetString377(), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// The clicked menu item's Tag holds the language value, so items without a string Tag are
    /// ignored. The setting is saved before the UI is relabelled. The inspector is detached from
    /// its object before the redraw.
    /// </summary>
    void OnLanguageChanged(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuItem { Tag: string language }) return;
        settings.UiLanguage = language;
        settings.Save();
        UpdateLanguageChecks();
        ApplyUiLanguage();
        PropertyInspector.SelectedObject = null;
        Render();
    }

    void UpdateLanguageChecks()
    {
        JapaneseLanguageItem.IsChecked = settings.UiLanguage == StringTable.GetString75();
        EnglishLanguageItem.IsChecked = settings.UiLanguage == StringTable.GetString76();
    }

    /// <summary>
    /// Exact ordinal match on one string-table value; any other or unset language counts as not
    /// English, so Localized then returns its first argument.
    /// </summary>
    bool IsEnglish => settings.UiLanguage == StringTable.GetString76();

    string Localized(string japanese, string english) => IsEnglish ? english : japanese;

    /// <summary>
    /// Each pair in the translations table maps the non-English text to its English text. In
    /// English mode text is looked up by key; otherwise the reverse map turns English back. Text
    /// not found is returned unchanged, so switching twice round-trips. ToDictionary throws on
    /// duplicate values, so every value in the table must be distinct.
    /// </summary>
    void ApplyUiLanguage()
    {
        PropertyInspector.TabName = Localized(StringTable.GetString378(), StringTable.GetString379());
        var translations = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [StringTable.GetString380()] = StringTable.GetString381(),
            [StringTable.GetString382()] = StringTable.GetString383(),
            [StringTable.GetString384()] = StringTable.GetString385(),
            [StringTable.GetString386()] = StringTable.GetString387(),
            [StringTable.GetString2()] = StringTable.GetString3(),
            [StringTable.GetString377()] = StringTable.GetString388(),
            [StringTable.GetString371()] = StringTable.GetString372(),
            [StringTable.GetString389()] = StringTable.GetString390(),
            [StringTable.GetString314()] = StringTable.GetString391(),
            [StringTable.GetString392()] = StringTable.GetString393(),
            [StringTable.GetString394()] = StringTable.GetString395(),
            [StringTable.GetString396()] = StringTable.GetString397(),
            [StringTable.GetString398()] = StringTable.GetString399(),
            [StringTable.GetString400()] = StringTable.GetString401(),
            [StringTable.GetString101()] = StringTable.GetString127(),
            [StringTable.GetString402()] = StringTable.GetString403(),
            [StringTable.GetString103()] = StringTable.GetString128(),
            [StringTable.GetString105()] = StringTable.GetString129(),
            [StringTable.GetString113()] = StringTable.GetString133(),
            [StringTable.GetString115()] = StringTable.GetString134(),
            [StringTable.GetString107()] = StringTable.GetString130(),
            [StringTable.GetString109()] = StringTable.GetString131(),
            [StringTable.GetString111()] = StringTable.GetString132(),
            [StringTable.GetString117()] = StringTable.GetString135(),
            [StringTable.GetString87()] = StringTable.GetString140(),
            [StringTable.GetString119()] = StringTable.GetString136(),
            [StringTable.GetString89()] = StringTable.GetString141(),
            [StringTable.GetString91()] = StringTable.GetString142(),
            [StringTable.GetString93()] = StringTable.GetString143(),
            [StringTable.GetString121()] = StringTable.GetString137(),
            [StringTable.GetString123()] = StringTable.GetString138(),
            [StringTable.GetString125()] = StringTable.GetString139(),
            [StringTable.GetString95()] = StringTable.GetString144(),
            [StringTable.GetString126()] = StringTable.GetString145(),
            [StringTable.GetString404()] = StringTable.GetString219(),
            [StringTable.GetString405()] = StringTable.GetString261(),
            [StringTable.GetString406()] = StringTable.GetString299(),
            [StringTable.GetString407()] = StringTable.GetString294(),
            [StringTable.GetString408()] = StringTable.GetString409(),
            [StringTable.GetString410()] = StringTable.GetString358(),
            [StringTable.GetString411()] = StringTable.GetString364(),
            [StringTable.GetString412()] = StringTable.GetString363(),
            [StringTable.GetString413()] = StringTable.GetString120(),
            [StringTable.GetString414()] = StringTable.GetString415()
        };
        var reverse = translations.ToDictionary(static pair => pair.Value, static pair => pair.Key, StringComparer.Ordinal);
        string Translate(string text) => IsEnglish
            ? translations.GetValueOrDefault(text, text)
            : reverse.GetValueOrDefault(text, text);

        // Recursively relabels menu headers, text blocks, plain-text buttons, combo items,
        // tooltips and automation names. The ZoomSelector subtree is skipped entirely, children
        // included, because UpdateZoomSelector relabels it right after the walk.
        void Visit(DependencyObject parent)
        {
            if (ReferenceEquals(parent, ZoomSelector)) return;
            switch (parent)
            {
                case MenuItem { Header: string menuHeader } menu:
                    menu.Header = Translate(menuHeader);
                    break;
                case TextBlock text:
                    text.Text = Translate(text.Text);
                    break;
                // Buttons whose text contains any character in the Unicode private use area
                // (U+E000 to U+F8FF) are left untouched.
                case Button { Content: string content } button
                    when !content.Any(static ch => ch is >= '\uE000' and <= '\uF8FF'):
                    button.Content = Translate(content);
                    break;
                case ComboBoxItem { Content: string contentItem } item:
                    item.Content = Translate(contentItem);
                    break;
            }

            if (parent is FrameworkElement framework)
            {
                if (framework.ToolTip is string toolTip)
                {
                    // Tooltips are translated by substring replacement rather than whole-string
                    // lookup. Longer source texts go first so a short entry cannot break a longer
                    // phrase containing it; for example, a key "AB" is replaced before a key "A".
                    // Pairs whose source side is empty are skipped because string.Replace throws
                    // on an empty old value.
                    foreach (var pair in translations.OrderByDescending(static pair => pair.Key.Length).Where(pair => (IsEnglish ? pair.Key : pair.Value).Length > 0))
                        toolTip = IsEnglish
                            ? toolTip.Replace(pair.Key, pair.Value, StringComparison.Ordinal)
                            : toolTip.Replace(pair.Value, pair.Key, StringComparison.Ordinal);
                    framework.ToolTip = toolTip;
                }
                var automationName = AutomationProperties.GetName(framework);
                if (!string.IsNullOrEmpty(automationName))
                    AutomationProperties.SetName(framework, Translate(automationName));
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                Visit(VisualTreeHelper.GetChild(parent, i));
        }
        Visit(this);
        UpdateZoomSelector();
        // The arrange buttons are restyled after the walk, since the walk may have rewritten their
        // string content.
        if (FindArrangeCommandsPanel() is { } panel)
            foreach (var button in panel.Children.OfType<Button>()) ApplyArrangeButtonVisual(button);
    }

    /// <summary>
    /// Clones the selected objects in document order, not selection order, so the paste keeps the
    /// stacking order. Resetting pasteCount to 1 makes the first paste land one grid step away. If
    /// the system clipboard cannot be written, the exception is swallowed and the internal copy
    /// stays usable.
    /// </summary>
    void CopySelection()
    {
        clipboard.Clear();
        var selected = selection.ToHashSet();
        clipboard.AddRange(document.Objects.Where(selected.Contains).Select(static item => item.Clone()));
        if (clipboard.Count == 0) return;
        pasteCount = 1;
        try
        {
            Clipboard.SetData(StringTable.GetString416(), JsonSerializer.Serialize(clipboard));
        }
        catch (Exception exception) when (exception is System.Runtime.InteropServices.COMException or ArgumentException)
        {
            // The internal clipboard remains available even when another process owns the system clipboard.
        }
    }

    /// <summary>
    /// When the system clipboard no longer holds the designer format, the internal list is cleared
    /// too, so copying something in another program disables paste. Only when the clipboard itself
    /// cannot be queried does the internal list decide.
    /// </summary>
    bool HasPasteData()
    {
        try
        {
            if (Clipboard.ContainsData(StringTable.GetString416())) return true;
            clipboard.Clear();
            return false;
        }
        catch (Exception exception) when (exception is System.Runtime.InteropServices.COMException or ArgumentException)
        {
            return clipboard.Count > 0;
        }
    }

    /// <summary>
    /// A designer-format string on the system clipboard replaces the internal list. A missing
    /// format clears the list, and a non-string payload leaves the list as it was. Clipboard errors
    /// and malformed JSON also keep the current internal list.
    /// </summary>
    void PasteSelection()
    {
        try
        {
            if (!Clipboard.ContainsData(StringTable.GetString416()))
            {
                // A new external cut/copy must not expose stale internal designer objects.
                clipboard.Clear();
            }
            else if (Clipboard.GetData(StringTable.GetString416()) is string json)
            {
                clipboard.Clear();
                clipboard.AddRange(JsonSerializer.Deserialize<List<ReportObject>>(json) ?? []);
            }
        }
        catch (Exception exception) when (exception is System.Runtime.InteropServices.COMException or ArgumentException or JsonException) { }
        if (clipboard.Count == 0 || document.ObjectsLocked) return;
        history.Capture(document);
        selection.Clear();
        // The offset grows with each paste. With a 5 mm grid, the first paste after a copy shifts
        // by 5 mm and the second by 10 mm; a grid of 0 or less uses 1 mm steps instead.
        var offset = (document.GridMm > 0 ? document.GridMm : 1.0) * pasteCount;
        pasteCount++;
        foreach (var source in clipboard)
        {
            // Each paste gets a new identity. Its name is chosen against the current object names,
            // which already include items added earlier in this loop. It is positioned from the
            // clipboard copy, so repeated pastes cascade instead of stacking.
            var item = source.Clone(newIdentity: true);
            item.Name = PasteName(document.Objects.Select(static existing => existing.Name), item.Kind);
            item.X = source.X + offset;
            item.Y = source.Y + offset;
            document.Objects.Add(item);
            selection.Add(item);
        }
        // The last pasted object becomes the single selected item and the property target.
        selected = selection.LastOrDefault();
        if (selected is not null) propertyTarget = selected;
        dirty = true;
        Render();
    }

    /// <summary>
    /// Closing is refused while a save is running. The pending inspector edit is committed before
    /// the dirty check so it is included in what may be saved.
    /// </summary>
    void OnClosing(object? sender, CancelEventArgs e)
    {
        if (saving)
        {
            e.Cancel = true;
            return;
        }
        CommitPendingPropertyEdit();
        if (!dirty)
        {
            SaveUserSettings();
            return;
        }

        var result = MessageBox.Show(
            this,
            Localized(StringTable.GetString417(), StringTable.GetString418()),
            StringTable.GetString9(),
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);
        // Cancel keeps the window open. No closes without saving the document but still stores
        // window settings. Yes continues to the save below.
        if (result == MessageBoxResult.Cancel)
        {
            e.Cancel = true;
            return;
        }
        if (result != MessageBoxResult.Yes)
        {
            SaveUserSettings();
            return;
        }

        // Without a current path the user picks one; backing out of that dialog keeps the window
        // open.
        var target = path ?? ChooseSavePath();
        if (target is null)
        {
            e.Cancel = true;
            return;
        }
        // The save writes a cloned snapshot and blocks on the async save, because the Closing
        // handler must set Cancel before it returns. The window closes, and settings are stored,
        // only when the outcome is Saved.
        var snapshot = document.Clone();
        var saveResult = saveService.SaveAsync(target, candidate => WriteDefinitionAsync(snapshot, candidate)).GetAwaiter().GetResult();
        ApplySaveResult(saveResult, target);
        e.Cancel = saveResult.Outcome != DesignerSaveOutcome.Saved;
        if (!e.Cancel) SaveUserSettings();
    }

    /// <summary>
    /// Stored sizes are raised to the window and column minimums, then fitted to the screen and
    /// centred. Zoom is clamped to 0.25 to 4, so a stored 10 becomes 4. Maximizing comes last,
    /// after the normal bounds are set.
    /// </summary>
    void ApplyUserSettings()
    {
        Width = Math.Max(MinWidth, settings.WindowWidth);
        Height = Math.Max(MinHeight, settings.WindowHeight);
        ClampToWorkArea(recenter: true);
        ToolsColumn.Width = new GridLength(Math.Max(ToolsColumn.MinWidth, settings.ToolsWidth));
        PropertiesColumn.Width = new GridLength(Math.Max(PropertiesColumn.MinWidth, settings.PropertiesWidth));
        zoom = Math.Clamp(settings.Zoom, 0.25, 4);
        ApplyZoom();
        ApplyIconSize();
        UpdateLanguageChecks();
        ApplyUiLanguage();
        if (settings.IsMaximized) WindowState = WindowState.Maximized;
    }

    /// <summary>
    /// The upper limit is the larger of the minimum and the work area. This keeps Math.Clamp from
    /// throwing when the screen is smaller than the minimum size, and in that case the minimum
    /// wins. For example, a 900-wide window on a 1200-wide work area is placed 150 units from its
    /// left edge; a window wider than the area is pinned to the left edge.
    /// </summary>
    void ClampToWorkArea(bool recenter)
    {
        var area = SystemParameters.WorkArea;
        // Work area is already reported in WPF units, so it is used as is.
        var workWidth = area.Width;
        var workHeight = area.Height;
        Width = Math.Clamp(Width, MinWidth, Math.Max(MinWidth, workWidth));
        Height = Math.Clamp(Height, MinHeight, Math.Max(MinHeight, workHeight));
        if (recenter)
        {
            Left = area.Left + Math.Max(0, (workWidth - Width) / 2);
            Top = area.Top + Math.Max(0, (workHeight - Height) / 2);
        }
    }

    /// <summary>
    /// The page scales on both axes, while each ruler scales only along its own axis so its
    /// thickness stays fixed. The percentage is formatted with the invariant culture so it matches
    /// the selector item tags.
    /// </summary>
    void ApplyZoom()
    {
        Page.LayoutTransform = new ScaleTransform(zoom, zoom);
        HorizontalRuler.LayoutTransform = new ScaleTransform(zoom, 1);
        VerticalRuler.LayoutTransform = new ScaleTransform(1, zoom);
        ZoomText.Text = (zoom * 100).ToString(StringTable.GetString185(), System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString419();
        ScheduleCanvasRasterRefresh();
        UpdateZoomSelector();
    }

    /// <summary>
    /// The updatingZoomSelector flag stays raised while items and selection are rewritten, and
    /// finally clears it even if something throws. Items are labelled from their Tag keys. A fit
    /// mode selects its fixed key; otherwise the current percentage text is the key. If no item has
    /// that tag, SelectedItem becomes null and only the Text shows the value.
    /// </summary>
    void UpdateZoomSelector()
    {
        if (ZoomSelector is null) return;
        updatingZoomSelector = true;
        try
        {
            foreach (var item in ZoomSelector.Items.OfType<ComboBoxItem>())
            {
                if (item.Tag is not string key) continue;
                item.Content = Label(key);
            }
            string Label(string key)
            {
                if (key == StringTable.GetString349()) return Localized(StringTable.GetString394(), StringTable.GetString395());
                if (key == StringTable.GetString350()) return Localized(StringTable.GetString396(), StringTable.GetString397());
                if (key == StringTable.GetString351()) return Localized(StringTable.GetString398(), StringTable.GetString399());
                if (key == StringTable.GetString401()) return Localized(StringTable.GetString400(), StringTable.GetString401());
                return key;
            }
            var percent = (zoom * 100).ToString(StringTable.GetString185(), System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString419();
            var keyToSelect = zoomMode switch
            {
                DesignerZoomMode.FitAll => StringTable.GetString349(),
                DesignerZoomMode.FitWidth => StringTable.GetString350(),
                DesignerZoomMode.FitHeight => StringTable.GetString351(),
                _ => percent
            };
            ZoomSelector.SelectedItem = ZoomSelector.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => Equals(item.Tag, keyToSelect));
            ZoomSelector.Text = Label(keyToSelect);
            ZoomSelector.ToolTip = Localized(StringTable.GetString420(), StringTable.GetString421());
            AutomationProperties.SetName(ZoomSelector, Localized(StringTable.GetString422(), StringTable.GetString421()));
        }
        finally { updatingZoomSelector = false; }
    }

    /// <summary>
    /// Width and height are stored only in the Normal state, so maximized or minimized dimensions
    /// never replace the remembered normal size. Column widths come from the laid-out ActualWidth
    /// values.
    /// </summary>
    void SaveUserSettings()
    {
        settings.IsMaximized = WindowState == WindowState.Maximized;
        if (WindowState == WindowState.Normal)
        {
            settings.WindowWidth = Width;
            settings.WindowHeight = Height;
        }
        settings.ToolsWidth = ToolsColumn.ActualWidth;
        settings.PropertiesWidth = PropertiesColumn.ActualWidth;
        settings.Zoom = zoom;
        settings.Save();
    }

    /// <summary>
    /// Ranks a property name: 0 for two names; 1 for X, Y and three other names; 2 for three more;
    /// 10 for everything else. The literal X and Y are checked first.
    /// </summary>
    static int PropertyOrder(string name) => name switch
    {
        "X" or "Y" => 1,
        _ when name == StringTable.GetString251() || name == StringTable.GetString250() => 0,
        _ when name == StringTable.GetString252()
            || name == StringTable.GetString253()
            || name == StringTable.GetString222() => 1,
        _ when name == StringTable.GetString261()
            || name == StringTable.GetString262()
            || name == StringTable.GetString263() => 2,
        _ => 10
    };
}
