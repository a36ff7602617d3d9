/*
 * Modal dialog that edits one property value as a string. The text box holds the result, and any
 * extra editor writes into it. The constructor builds the layout in code and then adds one extra
 * editor. That editor is chosen first by property type and then by property name. OK sets
 * DialogResult to true and closes the window. The IsCancel button closes it with a false result.
 * Callers read Value afterwards, and it returns the box text whatever the outcome was.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Localization;
using Microsoft.Win32;
using Pelrira.Reports.Maui.Engine.Core;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// Dialog zum Bearbeiten einer String-Property eines ReportObject.
/// Enthaelt eine freie TextBox plus ggf. spezialisierten Editor (Farbe, Bool, Enum, Font, Bild).
/// </summary>
internal sealed class PropertyEditorWindow : Window
{
    /// <summary>
    /// Single holder of the edited value; every special editor writes here instead of keeping its
    /// own state.
    /// </summary>
    private readonly TextBox valueBox;

    public string Value => valueBox.Text;

    public PropertyEditorWindow(PropertyInfo property, string value)
    {
        valueBox = new TextBox { MinWidth = 300, Margin = new Thickness(0, 8, 0, 12) };

        Title = property.Name + " - PELRIRA-Designer";
        Width = 440;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        valueBox.Text = value;

        var panel = new StackPanel { Margin = new Thickness(18) };
        panel.Children.Add(new TextBlock
        {
            Text = property.Name,
            FontSize = 16,
            FontWeight = FontWeights.SemiBold
        });
        panel.Children.Add(valueBox);
        // Added after the text box so the extra editor appears below it and before the buttons.
        AddSpecialEditor(panel, property);

        // OK / Abbrechen
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 14, 0, 0)
        };
        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 86, Margin = new Thickness(0, 0, 8, 0) };
        ok.Click += (_, _) => { DialogResult = true; Close(); };
        var cancel = new Button { Content = "Abbrechen", IsCancel = true, MinWidth = 86 };
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        panel.Children.Add(buttons);

        Content = panel;
    }

    /// <summary>
    /// Each branch returns after adding its editor, so at most one editor is added. The type checks
    /// compare PropertyType directly, so unlike PropertyRow a bool? or nullable enum property is
    /// not matched there. It falls through to the name checks and may end up with only the text
    /// box.
    /// </summary>
    private void AddSpecialEditor(Panel panel, PropertyInfo property)
    {
        if (property.PropertyType == typeof(bool))
        {
            // IsChecked is set in the initializer before the handlers are attached, so building
            // the box does not rewrite the text; later toggles write "True" or "False".
            var cb = new CheckBox { Content = "Aktiv", IsChecked = bool.TryParse(valueBox.Text, out var b) && b };
            cb.Checked += (_, _) => valueBox.Text = bool.TrueString;
            cb.Unchecked += (_, _) => valueBox.Text = bool.FalseString;
            panel.Children.Add(cb);
            return;
        }
        if (property.PropertyType.IsEnum)
        {
            AddChoices(panel, Enum.GetNames(property.PropertyType));
            return;
        }
        if (property.Name == nameof(ReportObject.FontFamily))
        {
            // The query is lazy and is run by the combo box when it reads ItemsSource; names are
            // sorted by the current culture.
            AddChoices(panel, global::System.Windows.Media.Fonts.SystemFontFamilies
                .Select(font => font.Source)
                .OrderBy(name => name, StringComparer.CurrentCulture));
            return;
        }
        // Ordinal suffix match, so "ForeColor" gets the palette but "forecolor" does not.
        if (property.Name.EndsWith("Color", StringComparison.Ordinal))
        {
            var colors = new WrapPanel();
            string[] palette =
            [
                StringTable.GetString457(), StringTable.GetString458(), StringTable.GetString459(),
                StringTable.GetString460(), StringTable.GetString461(), StringTable.GetString462(),
                StringTable.GetString463(), StringTable.GetString464(), StringTable.GetString465(),
                StringTable.GetString466(), StringTable.GetString467()
            ];
            // The foreach variable is fresh per pass, so each button's handler writes its own
            // palette string.
            foreach (string color in palette)
            {
                var button = new Button
                {
                    Width = 28,
                    Height = 28,
                    Margin = new Thickness(2),
                    ToolTip = color,
                    Background = ParseBrush(color)
                };
                button.Click += (_, _) => valueBox.Text = color;
                colors.Children.Add(button);
            }
            panel.Children.Add(colors);
            return;
        }
        if (property.Name == nameof(ReportObject.ImagePath))
        {
            var browse = new Button { Content = "Bild wählen...", HorizontalAlignment = HorizontalAlignment.Left };
            browse.Click += (_, _) =>
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "PNG (*.png)|*.png|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Alle Dateien|*.*",
                };
                // ShowDialog returns a nullable bool; only an explicit true copies the chosen full
                // path, and cancelling leaves the text unchanged.
                if (dialog.ShowDialog(this) == true)
                {
                    valueBox.Text = dialog.FileName;
                }
            };
            panel.Children.Add(browse);
            return;
        }

        // Fallback for string-typed properties: a fixed choice list is picked by name, and when no
        // name matches, only the text box is shown.
        string name = property.Name;
        string[]? choices = null;
        if (name == StringTable.GetString273())
        {
            choices = [StringTable.GetString473(), StringTable.GetString403(), StringTable.GetString474()];
        }
        else if (name == StringTable.GetString274())
        {
            choices = [StringTable.GetString475(), StringTable.GetString403(), StringTable.GetString476()];
        }
        else if (name == StringTable.GetString293())
        {
            choices =
            [
                StringTable.GetString205(), StringTable.GetString477(), StringTable.GetString478(),
                StringTable.GetString479(), StringTable.GetString480(), StringTable.GetString401()
            ];
        }
        else if (name == StringTable.GetString470())
        {
            choices = [StringTable.GetString205(), StringTable.GetString481()];
        }
        else if (name == StringTable.GetString471())
        {
            choices = [StringTable.GetString393(), StringTable.GetString482(), StringTable.GetString201()];
        }
        else if (name == StringTable.GetString472())
        {
            choices =
            [
                StringTable.GetString483(), StringTable.GetString403(), StringTable.GetString484(),
                StringTable.GetString485(), StringTable.GetString486()
            ];
        }
        if (choices is not null)
        {
            AddChoices(panel, choices);
        }
    }

    /// <summary>
    /// The combo box is editable and starts with the current text. Picking an item copies it at
    /// once. Typed text is copied only when the combo loses keyboard focus, so text typed there
    /// before pressing Enter for OK is not copied.
    /// </summary>
    private void AddChoices(Panel panel, IEnumerable<string> choices)
    {
        var combo = new ComboBox
        {
            ItemsSource = choices,
            IsEditable = true,
            Text = valueBox.Text,
            MaxDropDownHeight = 300
        };
        combo.SelectionChanged += (_, _) =>
        {
            if (combo.SelectedItem is string value)
            {
                valueBox.Text = value;
            }
        };
        combo.LostKeyboardFocus += (_, _) => valueBox.Text = combo.Text;
        panel.Children.Add(combo);
    }

    /// <summary>
    /// Used only for swatch backgrounds. "#FF0000" gives a red brush, while an unrecognised string
    /// makes ConvertFromString throw. The catch then returns Transparent, so a bad entry shows as
    /// an invisible swatch instead of breaking the dialog.
    /// </summary>
    private static Brush ParseBrush(string value)
    {
        try
        {
            return new global::System.Windows.Media.SolidColorBrush(
                (global::System.Windows.Media.Color)global::System.Windows.Media.ColorConverter.ConvertFromString(value)!);
        }
        catch
        {
            return global::System.Windows.Media.Brushes.Transparent;
        }
    }
}
