using System.Windows;

namespace Pelrira.Reports.Wpf.Designer;

public partial class App : Application
{
    /// <summary>Shows the designer and opens the design file given as the first argument, if any.</summary>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        var window = new MainWindow();
        window.Show();
        if (e.Args.Length > 0)
            await window.OpenStartupPathAsync(e.Args[0]);
    }
}
