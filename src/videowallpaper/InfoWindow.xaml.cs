/*
 * Shows a window labelled with the executing assembly's version, closed by its button handler.
 */
using System.Windows;

namespace VideoWallpaper;

public partial class InfoWindow : Window
{
    public InfoWindow()
    {
        InitializeComponent();

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        VersionText.Text = version != null ? $"Version {version.Major}.{version.Minor}.{version.Build}" : "Version";
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
