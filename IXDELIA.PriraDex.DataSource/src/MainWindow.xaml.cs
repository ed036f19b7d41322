using System.Windows;

namespace IXDELIA.PriraDex.DataSource
{
    /// <summary>
    /// The parameter update window: Excel parameter files to bin files and back, over
    /// MainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
