/*
 * Code-behind that only loads the view's XAML component and has no handlers of its own.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// Pcp.xaml 的交互逻辑
    /// </summary>
    public partial class Pcp : UserControl
    {

        public Pcp()
        {
            InitializeComponent();
        }
 
    }
}
