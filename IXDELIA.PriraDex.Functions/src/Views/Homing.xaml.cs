using System.Windows.Controls;

namespace IXDELIA.PriraDex.Functions.Views
{
    /// <summary>
    /// Homing method, its parameters, servo on and homing start and stop.
    /// </summary>
    public partial class Homing : UserControl
    {
        public Homing()
        {
            InitializeComponent();
        }
    }
}
