using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Home.ViewModels;

namespace IXDELIA.PriraDex.Home.Views
{
    /// <summary>
    /// Document page listing the release notes; they are read each time the page is shown.
    /// </summary>
    public partial class ReleaseNotesWindow : UserControl
    {
        public ReleaseNotesWindow()
        {
            InitializeComponent();
        }

        private void ReleaseNotesWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ReleaseNotesWindowViewModel)?.ReleaseNoteLoadedCommand.Execute();
        }
    }
}
