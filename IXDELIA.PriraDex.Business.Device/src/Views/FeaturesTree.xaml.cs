/*
 * Builds the FeaturesTree view; the constructor only loads its XAML-defined content.
 */
namespace IXDELIA.PriraDex.Business.Device.Views
{
    /// <summary>
    ///     FeaturesTree.xaml 的交互逻辑
    /// </summary>
    public partial class FeaturesTree
    {
        public FeaturesTree()
        {
            InitializeComponent();
        }
    }
}
