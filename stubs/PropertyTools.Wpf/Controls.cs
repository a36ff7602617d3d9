// Stand-ins for PropertyTools.Wpf's SpinControl, ColorPicker and FilePicker (PropertyTools is not served here):
// only the members 003 sets, binds and calls, in plain WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace PropertyTools.Wpf;

/// <summary>A numeric text box; its limits and step are kept for the caller.</summary>
public class SpinControl : TextBox
{
    /// <summary>
    /// None of these three values is read anywhere, so this stub neither clamps nor steps the text
    /// and has no spin buttons, unlike PropertyTools' SpinControl, which limits its value to the
    /// range and steps it by SmallChange.
    /// </summary>
    public double Minimum { get; set; } = double.MinValue;
    public double Maximum { get; set; } = double.MaxValue;
    public double SmallChange { get; set; } = 1;
}

/// <summary>A colour editor: the colour as text in a text box.</summary>
public class ColorPicker : ContentControl
{
    public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
        nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public ColorPicker()
    {
        // The colour is edited only as text, through the binding's Color conversion, unlike
        // PropertyTools' ColorPicker, which opens a drop-down palette.
        var text = new TextBox();
        text.SetBinding(TextBox.TextProperty, new Binding(nameof(SelectedColor)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        Content = text;
    }

    public Color? SelectedColor
    {
        get => (Color?)GetValue(SelectedColorProperty);
        set => SetValue(SelectedColorProperty, value);
    }
}

/// <summary>A path text box with a browse button that opens a file dialog.</summary>
public class FilePicker : ContentControl
{
    public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(
        nameof(FilePath), typeof(string), typeof(FilePicker),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public FilePicker()
    {
        BrowseCommand = new BrowseFileCommand(this);
        var panel = new DockPanel();
        var browse = new Button { Content = "...", Command = BrowseCommand, Padding = new Thickness(4, 0, 4, 0) };
        DockPanel.SetDock(browse, Dock.Right);
        panel.Children.Add(browse);
        var text = new TextBox();
        text.SetBinding(TextBox.TextProperty, new Binding(nameof(FilePath)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
        panel.Children.Add(text);
        Content = panel;
    }

    public string? FilePath
    {
        get => (string?)GetValue(FilePathProperty);
        set => SetValue(FilePathProperty, value);
    }

    public string? Filter { get; set; }

    public bool UseOpenDialog { get; set; }

    public ICommand BrowseCommand { get; }

    private sealed class BrowseFileCommand(FilePicker owner) : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            Microsoft.Win32.FileDialog dialog = owner.UseOpenDialog ? new Microsoft.Win32.OpenFileDialog() : new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = owner.Filter ?? string.Empty;
            dialog.FileName = owner.FilePath ?? string.Empty;
            if (dialog.ShowDialog() == true)
                owner.FilePath = dialog.FileName;
        }
    }
}
