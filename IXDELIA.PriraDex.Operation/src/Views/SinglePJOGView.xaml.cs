/*
 * Code-behind for SinglePJOGView; after loading its XAML it clears all input bindings on the
 * forward and backward plots, so gestures do nothing on either plot.
 */
using System.Windows.Controls;
using IXDELIA.PriraDex.Operation.ViewModels;

namespace IXDELIA.PriraDex.Operation.Views
{
    /// <summary>
    /// SinglePJOGView.xaml 的交互逻辑
    /// </summary>
    public partial class SinglePJOGView:UserControl
    {
        public SinglePJOGView()
        {
            InitializeComponent();
            forwardPlot.ActualController.UnbindAll();  
            backwardPlot.ActualController.UnbindAll();           
        }
    }
}
