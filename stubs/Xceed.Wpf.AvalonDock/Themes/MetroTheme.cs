// Stand-in for Xceed AvalonDock (not the real library): MetroTheme names the theme dictionary of
// this assembly.
using System;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public class MetroTheme
    {
        public Uri GetResourceUri() => new Uri("/Xceed.Wpf.AvalonDock;component/Themes/Metro.xaml", UriKind.Relative);
    }
}
