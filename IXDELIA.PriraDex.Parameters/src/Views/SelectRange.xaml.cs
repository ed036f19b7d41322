/*
 * Code-behind for the SelectRange user control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    ///     SelectRange.xaml 的交互逻辑
    /// </summary>
    public partial class SelectRange : UserControl
    {
        public SelectRange()
        {
            this.InitializeComponent();
        }
    }
}
