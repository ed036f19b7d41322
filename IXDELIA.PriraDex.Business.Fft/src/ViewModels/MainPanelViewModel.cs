/*
 * Fills the FFT model with the motor, a one-based axis number and the servo and motor names when
 * the panel loads; the other hooks are empty and closing is always allowed.
 */
using System.Linq;
using IXDELIA.PriraDex.Business.Fft.Models;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Fft.ViewModels
{
    /// <summary>
    /// FFT panel: the model the panel shows, with the motor and servo it was opened for.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        public MainPanelModel Model { get; } = new MainPanelModel();

        public int HashCode { get; set; }

        public void OnLoaded(Motor motor = null)
        {
            // A null motor falls back to the device's first motor, or to null if the device has
            // none.
            Model.Motor = motor ?? CurrentDevice.Motors.FirstOrDefault();
            // The displayed number is one-based: axis 0 shows as 1, and with no motor it is also
            // 1.
            Model.AxisNumber = (ushort) ((Model.Motor?.AxisNumber ?? 0) + 1);
            Model.ServoName = CurrentDevice.ServoName;
            Model.MotorName = Model.Motor?.Name;
        }

        public void OnRender()
        {
        }

        public bool PreviewClose()
        {
            return true;
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void Dispose()
        {
        }
    }
}
