/*
 * Handles the designer toolbar's tool, icon-size and arrange buttons, and builds the property list
 * used by the inspector. Arrange buttons pass their Tag to ExecuteArrange. It captures history
 * before changing anything, then edits the unlocked part of the current selection, either itself
 * or through ReportDocumentEditor. Afterwards it sets dirty, calls Render and refreshes the
 * inspector. The shared state is the document, selection, history and settings fields.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Pelrira.Reports.Maui.Engine.Core;
using Pelrira.Reports.Maui.Engine.Editing;
using Localization;

namespace Pelrira.Reports.Wpf.Designer;

public partial class MainWindow : Window, IComponentConnector
{
    private void OnTool(object sender, RoutedEventArgs e)
    {
        string tool = (string)((FrameworkElement)(Button)sender).Tag;
        // While ObjectsLocked is set, only the tool tagged with StringTable.GetString219() may be
        // chosen. Any other tool shows a notice and leaves the current tool unchanged.
        if (document.ObjectsLocked && tool != StringTable.GetString219())
        {
            MessageBox.Show(this, Localized(StringTable.GetString220(), StringTable.GetString221()), StringTable.GetString9(), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // The GetString222 tag turns on rotation mode. That tag and the GetString219 tag both
        // leave activeTool null. Any other tag must be a DesignerObjectTool name, or Enum.Parse
        // throws.
        rotationTool = tool == StringTable.GetString222();
        activeTool = tool == StringTable.GetString219() || tool == StringTable.GetString222() ? null : Enum.Parse<DesignerObjectTool>(tool);
        ((FrameworkElement)DesignCanvas).Cursor = rotationTool ? RotationCursor : activeTool == null ? ThemeArrow : ThemeCross;
    }

    private void OnIconSize(object sender, RoutedEventArgs e)
    {
        // Each click flips the setting, then the new size is applied at once.
        settings.LargeIcons = !settings.LargeIcons;
        ApplyIconSize();
    }

    private void ApplyIconSize()
    {
        double width = settings.LargeIcons ? 46 : 38;
        // Only buttons whose Style is the same object as the resource found by that key are
        // resized. Large icons give 46x42 buttons with font 21; small icons give 38x34 with font
        // 16.
        foreach (Button button in ((Panel)TopCommands).Children.OfType<Button>().Where(button => (object)((FrameworkElement)button).Style == FindResource(StringTable.GetString452())))
        {
            ((FrameworkElement)button).Width = width;
            ((FrameworkElement)button).Height = settings.LargeIcons ? 42 : 34;
            button.FontSize = settings.LargeIcons ? 21 : 16;
        }
    }

    private void OnArrange(object sender, RoutedEventArgs e)
    {
        string command = (string)((FrameworkElement)(Button)sender).Tag;
        ExecuteArrange(command);
    }

    private static void DistributeSelection(ReportObject[] items, bool horizontal)
    {
        // With fewer than three items, there is nothing between the two end items to move.
        if (items.Length < 3)
        {
            return;
        }
        // After sorting along the axis, the first and last items stay where they are and only the
        // middle ones move.
        ReportObject[] ordered = items.OrderBy(item => horizontal ? item.X : item.Y).ToArray();
        ReportObject first = ordered[0];
        ReportObject last = ordered[^1];
        // Free space is the span between the starts of the first and last items, minus the sizes
        // of every item except the last. For example, X=0 w=10, X=30 w=10 and X=100 w=20 give
        // 100-20=80, a gap of 40, and the middle item moves to 0+10+40=50.
        double available = (horizontal ? last.X - first.X : last.Y - first.Y)
            - ordered.Take(ordered.Length - 1).Sum(item => horizontal ? item.Width : item.Height);
        double gap = available / (ordered.Length - 1);
        double position = (horizontal ? first.X : first.Y) + (horizontal ? first.Width : first.Height) + gap;
        foreach (ReportObject item in ordered.Skip(1).Take(ordered.Length - 2))
        {
            if (horizontal)
            {
                // For zero or positive width, X becomes position. For a negative width, X is moved
                // forward by its magnitude.
                item.X = position - Math.Min(0, item.Width);
            }
            else
            {
                item.Y = position - Math.Min(0, item.Height);
            }
            position += (horizontal ? item.Width : item.Height) + gap;
        }
    }

    private void ExecuteArrange(string command)
    {
        if (command == StringTable.GetString96())
        {
            // The lock toggle still runs when the selection holds locked items. It does nothing on
            // an empty selection or while the whole document is locked.
            if (selection.Count == 0 || document.ObjectsLocked)
            {
                return;
            }
            history.Capture(document);
            // If any selected item is unlocked, all of them get locked. They are unlocked only
            // when every one was already locked.
            bool locked = selection.Any(item => !item.Locked);
            foreach (ReportObject item in selection)
            {
                item.Locked = locked;
            }
            dirty = true;
            Render();
            return;
        }
        // While ObjectsLocked is set, this list is empty, so every command below returns early.
        ReportObject[] selected = selection.Where(item => !item.Locked && !document.ObjectsLocked).ToArray();
        // This return comes before Capture, so commands that would do nothing add no history
        // entry.
        if (selected.Length == 0 || ((command == StringTable.GetString112() || command == StringTable.GetString114()) && selected.Length < 3))
        {
            return;
        }
        history.Capture(document);
        if (command == StringTable.GetString112())
        {
            DistributeSelection(selected, true);
        }
        else if (command == StringTable.GetString114())
        {
            DistributeSelection(selected, false);
        }
        else if (command == StringTable.GetString100())
        {
            ReportDocumentEditor.AlignLeft(selected);
        }
        else if (command == StringTable.GetString102())
        {
            ReportDocumentEditor.AlignCenter(selected);
        }
        else if (command == StringTable.GetString104())
        {
            ReportDocumentEditor.AlignRight(selected);
        }
        else if (command == StringTable.GetString106())
        {
            ReportDocumentEditor.AlignTop(selected);
        }
        else if (command == StringTable.GetString108())
        {
            ReportDocumentEditor.AlignMiddle(selected);
        }
        else if (command == StringTable.GetString110())
        {
            ReportDocumentEditor.AlignBottom(selected);
        }
        else if (command == StringTable.GetString116())
        {
            ReportDocumentEditor.MatchMaxWidth(selected);
        }
        else if (command == StringTable.GetString118())
        {
            ReportDocumentEditor.MatchMaxHeight(selected);
        }
        else if (command == StringTable.GetString88())
        {
            ReportDocumentEditor.MatchMinWidth(selected);
        }
        else if (command == StringTable.GetString90())
        {
            ReportDocumentEditor.MatchMinHeight(selected);
        }
        else if (command == StringTable.GetString92())
        {
            ReportDocumentEditor.MatchBiggestArea(selected);
        }
        else if (command == StringTable.GetString94())
        {
            ReportDocumentEditor.MatchSmallestArea(selected);
        }
        else if (command == StringTable.GetString120())
        {
            foreach (ReportObject item in selected)
            {
                // Each click adds a quarter turn, wrapping so that 270 becomes 0.
                item.Rotation = (item.Rotation + 90) % 360;
            }
        }
        else if (command == StringTable.GetString122())
        {
            foreach (ReportObject item in selected)
            {
                ReportDocumentEditor.BringFront(document, item);
            }
        }
        else if (command == StringTable.GetString124())
        {
            // Items are sent back from last to first, the reverse of the order used by the
            // bring-to-front loop.
            foreach (ReportObject item in selected.Reverse())
            {
                ReportDocumentEditor.SendBack(document, item);
            }
        }
        dirty = true;
        Render();
        RefreshInspectorAfterGeometryChange();
    }

    private static ICollectionView Properties(object item)
    {
        // Rows cover readable and writable, non-indexed public instance properties. Collection
        // types are left out, but string is kept even though it is IEnumerable. Rows are filtered
        // by IsPropertyVisible and sorted by PropertyOrder, then by ordinal name.
        ICollectionView view = CollectionViewSource.GetDefaultView(new ObservableCollection<PropertyRow>(item.GetType()
            .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            .Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
            .Where(property => property.PropertyType == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
            .Where(property => IsPropertyVisible(item, property.Name))
            .OrderBy(property => PropertyOrder(property.Name))
            .ThenBy(property => property.Name, StringComparer.Ordinal)
            .Select(property => new PropertyRow(property, FormatProperty(property.GetValue(item))))));
        // Rows are grouped by the PropertyRow member named by StringTable.GetString223().
        view.GroupDescriptions.Add(new PropertyGroupDescription(StringTable.GetString223()));
        return view;
    }
}
