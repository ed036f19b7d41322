/*
 * Code-behind of the parameter adjust view, whose constructor just builds the XAML-defined
 * content.
 */
namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParameterAdjust.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterAdjust
    {
        public ParameterAdjust()
        {
            InitializeComponent();
        }
    }
}
