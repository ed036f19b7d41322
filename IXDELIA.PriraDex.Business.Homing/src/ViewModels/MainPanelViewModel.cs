/*
 * Stores the motor passed to OnLoaded on the model; the other hooks do nothing and closing is
 * always allowed.
 */
using IXDELIA.PriraDex.Business.Homing.Models;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Homing.ViewModels
{
    /// <summary>
    /// Homing panel: a wizard for the panel's motor.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        public MainPanelModel Model { get; } = new MainPanelModel();

        public int HashCode { get; set; }

        public void OnLoaded(Motor motor = null)
        {
            // No fallback here: a null motor is stored as null.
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
