using System.Windows;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// The non-modal readout of the double-cursor mode. DoubleCursorState opens it over the main
    /// window, fills its rows and saves its bounds when the mode ends.
    /// </summary>
    public partial class DoubleCursorInfoWindow : Window
    {
        public DoubleCursorInfoWindow()
        {
            InitializeComponent();
            DataContext = new DoubleCursorInfoWindowViewModel();
        }
    }
}
