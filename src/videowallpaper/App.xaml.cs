using System.Windows;

namespace VideoWallpaper;

public partial class App : Application
{
}
