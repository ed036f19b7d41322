/*
 * Gives the mechanical features panel its model and passes the motor it is loaded with into that
 * model; the other panel hooks do nothing, and PreviewClose never refuses to close.
 */
using IXDELIA.PriraDex.Business.MechanicalFeatures.Models;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.MechanicalFeatures.ViewModels
{
    /// <summary>
    /// Mechanical features panel of the motor it is opened for.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        public MainPanelModel Model { get; } = new MainPanelModel();

        public int HashCode { get; set; }

        public void OnLoaded(Motor motor = null)
        {
            // A null motor is stored as is, so Model.Motor then reads as a fresh default Motor.
            Model.Motor = motor;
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
