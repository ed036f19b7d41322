using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Advance.ViewModels;

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// The page adjusting the zero offsets of the torque and velocity references.
    /// </summary>
    public partial class OffsetAdjustment : UserControl
    {
        public OffsetAdjustment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the current offsets from the drive when the page shows.
        /// </summary>
        private void OffsetAdjustment_OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as OffsetAdjustmentViewModel)?.OnLoadedCommand.Execute(null);
        }
    }
}
