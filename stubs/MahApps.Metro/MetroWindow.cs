// Stand-in for MahApps.Metro 1.x (not the real library): MetroWindow is a plain Window that keeps
// the Metro chrome settings the program sets.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowMinButton { get; set; } = true;
        public bool ShowMaxRestoreButton { get; set; } = true;
        public bool ShowSystemMenuOnRightClick { get; set; } = true;
        public CharacterCasing TitleCharacterCasing { get; set; } = CharacterCasing.Normal;
        public Brush GlowBrush { get; set; }
    }
}
