/*
 * Builds the DeviceInfo view; the constructor only loads its XAML-defined content.
 */
namespace IXDELIA.PriraDex.Business.Device.Views
{
    /// <summary>
    ///     DeviceInfo.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceInfo
    {
        public DeviceInfo()
        {
            InitializeComponent();
        }
    }
}
