/*
 * Code-behind for the motor parameter view, whose collection filter passes only parameters flagged
 * visible.
 */
using System.Windows.Controls;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.DataModels;


namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// MotorParaManager.xaml 的交互逻辑
    /// </summary>
    public partial class MotorParaManager : UserControl
    {
        public MotorParaManager()
        {
            InitializeComponent();
      

        }

        private void ShowableParameters_OnFilter(object sender, FilterEventArgs e)
        {
            // Every item is cast to Parameter, so the filtered source may hold only Parameter
            // objects, and items with IsVisible false are hidden.
            Parameter para = (Parameter)e.Item;
            e.Accepted = para.IsVisible;
        }
    }
}
