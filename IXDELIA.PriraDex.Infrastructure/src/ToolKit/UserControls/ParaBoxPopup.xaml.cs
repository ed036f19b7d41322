/*
 * Single-value popup whose OK button commits the up-down box's value and closes.
 */
using System.Windows;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    /// <summary>
    /// ParaBoxPopup.xaml 的交互逻辑
    /// </summary>
    public partial class ParaBoxPopup
    {
        public ParaBoxPopup()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The binding source is updated explicitly here, before Close, so the entered value
            // reaches it.
            this.inputBox.GetBindingExpression(Xceed.Wpf.Toolkit.Primitives.UpDownBase<int?>.ValueProperty).UpdateSource();
            Close();
        }
    }
}
