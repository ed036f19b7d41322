using System.Reflection;
using System.Windows;
using IXDELIA.PriraDex.Global.Shared;

namespace IXDELIA.PriraDex.Business.Software.Views
{
    /// <summary>
    /// Shows the program's version and, with a drive connected, its DSP and CPLD versions.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            SoftwareVersionTextBlock.Text = $"{Properties.Resources.SoftwareVersion}: {(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version}";
            Loaded += AboutDialog_Loaded;
        }

        private async void AboutDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (Instances.Adapter?.IsOpen != true)
            {
                return;
            }
            DspVersionTextBlock.Text = $"{Properties.Resources.DspVersion}: {await Methods.GetFormattedDspVersionAsync()}";
            CpldVersionTextBlock.Text = $"{Properties.Resources.CpldVersion}: {await Methods.GetFormattedCpldVersionAsync()}";
        }
    }
}
