/*
 * Handles property edits for the report designer, whether they come from the property inspector or
 * from the property grid's rows. IsPropertyVisible picks which properties are shown for a document
 * or report object. The inspector's changing handler rejects bad values and takes one history
 * snapshot per edit session, and the changed handler fixes related values and re-renders. The
 * focus handlers share inspectorEditFingerprint and inspectorHistoryPrecaptured with those
 * handlers, so a session that leaves the document unchanged drops its snapshot. The grid handlers
 * turn text into typed values, capture history and write to every target from PropertyTargets.
 */
#pragma warning disable

using Localization;
using Microsoft.Win32;
using Pelrira.PropertyInspector.Wpf;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Data;
using Pelrira.Reports.Maui.Engine.Editing;
using Pelrira.Reports.Maui.Engine.Rendering;
using Pelrira.Reports.Wpf.Windows;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WpfFontWeights = System.Windows.FontWeights;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window
{
    /// <summary>
    /// A target that is neither a ReportObject nor a ReportDocument shows every property. A
    /// ReportDocument shows only names from a fixed list. A ReportObject never shows two excluded
    /// names, always shows X, Y and a shared set, and then adds names for its Kind. A Kind without
    /// its own arm shows everything.
    /// </summary>
    private static bool IsPropertyVisible(object target, string name) =>
        target is not ReportObject reportObject
            ? target is not ReportDocument
                ? true
                : name == StringTable.GetString225() || name == StringTable.GetString243() || name == StringTable.GetString224()
                    || name == StringTable.GetString226() || name == StringTable.GetString227() || name == StringTable.GetString228()
                    || name == StringTable.GetString230() || name == StringTable.GetString229() || name == StringTable.GetString232()
                    || name == StringTable.GetString231() || name == StringTable.GetString234() || name == StringTable.GetString233()
                    || name == StringTable.GetString236() || name == StringTable.GetString238() || name == StringTable.GetString235()
                    || name == StringTable.GetString240() || name == StringTable.GetString237() || name == StringTable.GetString241()
                    || name == StringTable.GetString239() || name == StringTable.GetString242() || name == StringTable.GetString244()
                    || name == StringTable.GetString246() || name == StringTable.GetString245() || name == StringTable.GetString248()
                    || name == StringTable.GetString247()
            : name != StringTable.GetString249() && name != StringTable.GetString250()
              && (name == "X" || name == "Y"
                || name == StringTable.GetString251() || name == StringTable.GetString253() || name == StringTable.GetString255()
                || name == StringTable.GetString257() || name == StringTable.GetString259() || name == StringTable.GetString260()
                || name == StringTable.GetString252() || name == StringTable.GetString254() || name == StringTable.GetString256()
                || name == StringTable.GetString258() || name == StringTable.GetString222()
                || reportObject.Kind switch
                {
                    ReportObjectKind.Text => name == StringTable.GetString261() || name == StringTable.GetString263() || name == StringTable.GetString265()
                                              || name == StringTable.GetString267() || name == StringTable.GetString269() || name == StringTable.GetString271()
                                              || name == StringTable.GetString273() || name == StringTable.GetString275() || name == StringTable.GetString277()
                                              || name == StringTable.GetString279() || name == StringTable.GetString281() || name == StringTable.GetString283()
                                              || name == StringTable.GetString285() || name == StringTable.GetString287() || name == StringTable.GetString289()
                                              || name == StringTable.GetString291() || name == StringTable.GetString293()
                                              || name == StringTable.GetString262() || name == StringTable.GetString264() || name == StringTable.GetString266()
                                              || name == StringTable.GetString268() || name == StringTable.GetString270() || name == StringTable.GetString272()
                                              || name == StringTable.GetString274() || name == StringTable.GetString276() || name == StringTable.GetString278()
                                              || name == StringTable.GetString280() || name == StringTable.GetString282() || name == StringTable.GetString284()
                                              || name == StringTable.GetString286() || name == StringTable.GetString288() || name == StringTable.GetString290()
                                              || name == StringTable.GetString292(),
                    ReportObjectKind.Barcode => name == StringTable.GetString261()
                                               || name.StartsWith(StringTable.GetString294(), System.StringComparison.Ordinal)
                                               || reportObject.BarcodeKind == BarcodeKind.QRCode && name.StartsWith(StringTable.GetString295(), System.StringComparison.Ordinal)
                                               || reportObject.BarcodeKind == BarcodeKind.Pdf417 && name.StartsWith(StringTable.GetString296(), System.StringComparison.Ordinal)
                                               || reportObject.BarcodeKind == BarcodeKind.DataMatrix && name.StartsWith(StringTable.GetString297(), System.StringComparison.Ordinal)
                                               || reportObject.BarcodeKind == BarcodeKind.PostalCustomer && name.StartsWith(StringTable.GetString298(), System.StringComparison.Ordinal),
                    ReportObjectKind.Image => name.StartsWith(StringTable.GetString299(), System.StringComparison.Ordinal)
                                              || name.StartsWith(StringTable.GetString300(), System.StringComparison.Ordinal)
                                              || name == StringTable.GetString291() || name == StringTable.GetString292()
                                              || name == StringTable.GetString293() || name == StringTable.GetString275(),
                    ReportObjectKind.ArtText => name == StringTable.GetString261() || name == StringTable.GetString271()
                                              || name == StringTable.GetString262() || name == StringTable.GetString263()
                                              || name == StringTable.GetString285() || name == StringTable.GetString284()
                                              || name == StringTable.GetString270()
                                              || name.StartsWith(StringTable.GetString301(), System.StringComparison.Ordinal),
                    ReportObjectKind.Ellipse => name.StartsWith(StringTable.GetString302(), System.StringComparison.Ordinal)
                                                  || name == StringTable.GetString303() || name == StringTable.GetString304(),
                    ReportObjectKind.Rectangle or ReportObjectKind.Line => name.StartsWith(StringTable.GetString302(), System.StringComparison.Ordinal)
                                                                     || reportObject.Kind == ReportObjectKind.Rectangle && name == StringTable.GetString304()
                                                                     || name.StartsWith(StringTable.GetString300(), System.StringComparison.Ordinal)
                                                                     || name == StringTable.GetString305() || name == StringTable.GetString306()
                                                                     || name == StringTable.GetString307() || name == StringTable.GetString308()
                                                                     || name == StringTable.GetString309(),
                    _ => true
                });

    private void OnInspectorPropertyValueChanging(object sender, PropertyValueChangeEventArgs e)
    {
        // Because && binds tighter than ||, this rejects a NaN or infinite value of either double
        // or float type.
        if (e.NewValue is double number
            && !double.IsFinite(number)
            || e.NewValue is float single
            && !float.IsFinite(single))
        {
            e.Cancel = true;
            // The cancelled edit would otherwise leave the rejected text in the editor, so the
            // inspector is reloaded from the unchanged targets.
            RestoreRejectedInspectorEdit();
            return;
        }
        // Two dash-pattern keys take free text, which must pass IsValidDashPatternInput before it
        // reaches the model.
        if ((e.Key == StringTable.GetString275() || e.Key == StringTable.GetString236())
            && e.NewValue as string is { } requestedPattern
            && !IsValidDashPatternInput(requestedPattern))
        {
            e.Cancel = true;
            RestoreRejectedInspectorEdit();
            return;
        }
        // A locked document blocks every key except one, and a single locked target blocks the
        // whole edit. No restore is queued on this path.
        if ((document.ObjectsLocked
                && e.Key != StringTable.GetString227())
            || e.Targets.OfType<ReportObject>().Any(item => item.Locked))
        {
            e.Cancel = true;
            return;
        }
        // Names must be non-blank and unique without regard to case among objects that are not
        // being edited. For example, renaming to "label1" is cancelled when another object is
        // named "Label1", but keeping a target's own name is allowed.
        if (e.Key == StringTable.GetString251()
            && e.NewValue is string objectName
            && (string.IsNullOrWhiteSpace(objectName)
                || document.Objects.Any(candidate => !e.Targets.Contains(candidate)
                                                     && string.Equals(candidate.Name, objectName, StringComparison.OrdinalIgnoreCase))))
        {
            e.Cancel = true;
            return;
        }
        // Lower bounds are object zoom of at least 0.1, page zoom of at least 1 and a margin above
        // zero. The same limits are checked again in OnPropertyEdit and ApplyPropertyValue.
        if ((e.Key == StringTable.GetString253() || e.Key == StringTable.GetString252())
            && e.NewValue is double requestedObjectZoom
            && requestedObjectZoom < 0.1
            || (e.Key == StringTable.GetString228() || e.Key == StringTable.GetString226())
            && e.NewValue is double requestedPageZoom
            && requestedPageZoom < 1
            || e.Key == StringTable.GetString229()
            && e.NewValue is double requestedMargin
            && requestedMargin <= 0)
        {
            e.Cancel = true;
            RestoreRejectedInspectorEdit();
            return;
        }
        // Only the first accepted change of a focus session captures history. The ??= also creates
        // a fingerprint when no focus-start event came first, so the end-of-session check still
        // has something to compare against.
        if (!inspectorHistoryPrecaptured)
        {
            inspectorEditFingerprint ??= JsonSerializer.Serialize(document);
            history.Capture(document);
            inspectorHistoryPrecaptured = true;
        }
    }

    /// <summary>
    /// Blank input is accepted. Any other input must split into at least one token, each a finite
    /// float above zero, parsed with the invariant culture. For example, "4, 2" and "4,,2" pass
    /// because empty entries are removed, while "4,0" fails on the zero and ",;," fails because it
    /// leaves no tokens.
    /// </summary>
    internal static bool IsValidDashPatternInput(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return true;
        var tokens = value.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries);
        return tokens.Length > 0 && tokens.All(token =>
            float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var length)
            && float.IsFinite(length)
            && length > 0f);
    }

    private void RestoreRejectedInspectorEdit()
    {
        // Queued at DataBind priority so it runs after the current change event finishes. Clearing
        // and then restoring both the selection list and the primary object makes the inspector
        // reload its values.
        Dispatcher.BeginInvoke(() =>
        {
            var selected = PropertyInspector.SelectedObjects;
            var primary = PropertyInspector.SelectedObject;
            PropertyInspector.SelectedObjects = null;
            PropertyInspector.SelectedObject = null;
            // The list is restored before the primary object so the primary is set against the
            // restored selection.
            PropertyInspector.SelectedObjects = selected;
            PropertyInspector.SelectedObject = primary;
        }, System.Windows.Threading.DispatcherPriority.DataBind);
    }

    private void OnInspectorPropertyValueChanged(object sender, PropertyValueChangeEventArgs e)
    {
        var relatedValuesChanged = false;
        // Two flag pairs are kept mutually exclusive. Depending on which key of a pair changed,
        // the other member is cleared, or zeroed for the character and byte limits, only when both
        // are currently set.
        foreach (var reportObject in e.Targets.OfType<ReportObject>())
        {
            if (e.Key == StringTable.GetString277() && reportObject.Elastic && reportObject.Justify)
            {
                reportObject.Justify = false;
                relatedValuesChanged = true;
            }
            else if (e.Key == StringTable.GetString278() && reportObject.Justify && reportObject.Elastic)
            {
                reportObject.Elastic = false;
                relatedValuesChanged = true;
            }
            else if (e.Key == StringTable.GetString282() && reportObject.ElasticOverCharacters > 0 && reportObject.ElasticOverBytes != 0)
            {
                reportObject.ElasticOverBytes = 0;
                relatedValuesChanged = true;
            }
            else if (e.Key == StringTable.GetString283() && reportObject.ElasticOverBytes > 0 && reportObject.ElasticOverCharacters != 0)
            {
                reportObject.ElasticOverCharacters = 0;
                relatedValuesChanged = true;
            }
        }
        if (e.Key == StringTable.GetString310())
        {
            // OldValues is read by index alongside Targets. A missing old value counts as null, so
            // the defaults are still applied, while a kind that did not change keeps its other
            // settings.
            for (var index = 0; index < e.Targets.Count; index++)
            {
                if (e.Targets[index] is not ReportObject reportObject)
                    continue;
                var oldKind = index < e.OldValues.Count ? e.OldValues[index] : null;
                if (Equals(oldKind, reportObject.BarcodeKind))
                    continue;
                DesignerBarcodeKindDefaults.Apply(reportObject, reportObject.BarcodeKind);
                relatedValuesChanged = true;
            }
        }
        // Every target is normalized, and |= keeps an earlier true even when a later target needs
        // no change.
        foreach (var target in e.Targets)
            relatedValuesChanged |= PropertyChangeNotifier.NormalizeRelatedProperties(target, e.Key);
        // The design scale percent drives the canvas zoom directly. For example, 150 gives 1.5,
        // 500 is clamped to 4.0 and 10 is raised to 0.25.
        if (e.Key == StringTable.GetString233())
        {
            zoomMode = DesignerZoomMode.Custom;
            zoom = Math.Clamp(document.DesignScalePercent / 100.0, 0.25, 4.0);
            ApplyZoom();
        }
        dirty = true;
        Render();
        // The inspector is refreshed only when this handler changed values beyond the edited one,
        // and it is deferred so the current edit finishes first.
        if (relatedValuesChanged)
        {
            Dispatcher.BeginInvoke(
                PropertyInspector.RefreshInspector,
                System.Windows.Threading.DispatcherPriority.Background);
        }
    }

    private void OnInspectorEditFocusStarted(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Programmatic UI updates, suppressed capture and an already open session all keep the
        // existing fingerprint, so nested focus moves inside one editor do not restart the
        // session.
        if (updatingUi
            || suppressInspectorHistoryCapture
            || inspectorEditFingerprint != null)
        {
            return;
        }
        inspectorEditFingerprint = JsonSerializer.Serialize(document);
        inspectorHistoryPrecaptured = false;
    }

    private void OnInspectorEditFocusEnded(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Background priority lets dispatcher work already queued at higher priority run first,
        // such as the DataBind restore, before the session is judged.
        Dispatcher.BeginInvoke(() =>
        {
            if (inspectorEditFingerprint is null)
                return;
            // Matching JSON means the session ended with no net change, so the snapshot taken in
            // the changing handler is removed instead of leaving an empty undo step.
            if (inspectorHistoryPrecaptured
                && JsonSerializer.Serialize(document) == inspectorEditFingerprint)
            {
                history.DiscardLastCapture();
            }
            inspectorEditFingerprint = null;
            inspectorHistoryPrecaptured = false;
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void OnPropertyEdit(object? sender, DataGridCellEditEndingEventArgs e)
    {
        // Only committed text edits on PropertyRow items are handled. Cancelled edits and other
        // editor types are ignored.
        if (e.EditAction != DataGridEditAction.Commit ||
            e.Row.Item is not PropertyRow row || e.EditingElement is not TextBox box)
        {
            return;
        }

        // A value that converts but breaks a zoom or margin limit is handled as a failed
        // conversion and ends in the warning below.
        var converted = TryConvert(box.Text, row.Property.PropertyType, out var value);
        if (converted
            && (row.Property.Name == StringTable.GetString253() || row.Property.Name == StringTable.GetString252())
            && value is double objectZoom && objectZoom < 0.1)
        {
            converted = false;
        }
        if (converted && (row.Property.Name == StringTable.GetString226() || row.Property.Name == StringTable.GetString228()) && value is double pageZoom && pageZoom < 1)
            converted = false;
        if (converted && row.Property.Name == StringTable.GetString229() && value is double margin && margin <= 0)
            converted = false;
        if (converted)
        {
            var targets = PropertyTargets().ToArray();
            // With nothing selected, an informational message is shown and no history is captured.
            if (targets.Length == 0)
            {
                MessageBox.Show(this, Localized(StringTable.GetString311(), StringTable.GetString312()), StringTable.GetString9(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // One snapshot covers the write to all targets, so a single undo reverts the whole
            // multi-selection edit.
            history.Capture(document);
            foreach (var target in targets)
            {
                row.Property.SetValue(target, value);
            }
        }
        if (converted)
        {
            dirty = true;
            // Rendering is queued on the dispatcher instead of running inside the cell-edit-ending
            // event.
            Dispatcher.BeginInvoke((Action)Render);
        }
        else
            MessageBox.Show(this, StringTable.GetString313(), StringTable.GetString314(), MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private void OnPropertyTextLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is TextBox { DataContext: PropertyRow row } box)
        {
            ApplyPropertyValue(row, box.Text);
        }
    }

    private void OnBooleanPropertyClick(object sender, RoutedEventArgs e)
    {
        // An indeterminate checkbox (IsChecked null) is ignored. Checked and unchecked map to two
        // strings that TryConvert turns into the boolean.
        if (sender is CheckBox { DataContext: PropertyRow row } checkBox
            && checkBox.IsChecked is { } isChecked)
        {
            ApplyPropertyValue(row, isChecked ? StringTable.GetString316() : StringTable.GetString315());
        }
    }

    private void OnChoicePropertyChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes made while updatingUi is set are programmatic. Re-choosing the current
        // value would only add a useless history entry.
        if (updatingUi
            || sender is not ComboBox { DataContext: PropertyRow row } box
            || box.SelectedItem is not string value
            || value == row.Value)
        {
            return;
        }
        ApplyPropertyValue(row, value);
    }

    private void OnPropertyGridDoubleClick(object sender, MouseButtonEventArgs e) { }

    private void ApplyPropertyValue(PropertyRow row, string text)
    {
        if (!TryConvert(text, row.Property.PropertyType, out var value))
        {
            MessageBox.Show(this, StringTable.GetString317(), StringTable.GetString314(), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // This path rejects an object zoom below 0.1, a page zoom below 1 and a margin not above
        // zero with the same warning as a failed conversion.
        if ((row.Property.Name == StringTable.GetString253() || row.Property.Name == StringTable.GetString252()) && value is double objectZoom && objectZoom < 0.1
            || (row.Property.Name == StringTable.GetString226() || row.Property.Name == StringTable.GetString228()) && value is double pageZoom && pageZoom < 1
            || row.Property.Name == StringTable.GetString229() && value is double margin && margin <= 0)
        {
            MessageBox.Show(this, StringTable.GetString317(), StringTable.GetString314(), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Unlike the inspector path, having no targets here returns without any message.
        var targets = PropertyTargets().ToArray();
        if (targets.Length == 0)
            return;
        history.Capture(document);
        foreach (var target in targets)
        {
            row.Property.SetValue(target, value);
            // Each target is normalized right after its own write, so related values stay
            // consistent even though no inspector event fires on this path.
            PropertyChangeNotifier.NormalizeRelatedProperties(target, row.Property.Name);
        }
        // The row shows the formatted converted value rather than the raw text, so input such as "
        // 5 " is displayed in canonical form.
        row.Value = FormatProperty(value);
        dirty = true;
        Render();
    }
}
