using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Overload curve: the drive's internal one, or a custom one fitted to given points.
    /// </summary>
    public partial class OverloadProtection : UserControl
    {
        public OverloadProtection()
        {
            InitializeComponent();
        }
    }
}
