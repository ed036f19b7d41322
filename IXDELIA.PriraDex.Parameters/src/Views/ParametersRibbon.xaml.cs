/*
 * Code-behind for the parameters ribbon; the constructor only loads its XAML content.
 */
using System.Windows;
using Fluent;
using Prism.Events;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParametersRibbon.xaml 的交互逻辑
    /// </summary>
    public partial class ParametersRibbon
    {
        public ParametersRibbon()
        {
            InitializeComponent();
        }
    }
}
