namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using Models;
    using System.Windows;

    /// <summary>
    /// To provide an interface for the view to support to pass the motor parameter from IPanelViewModel.
    /// Attention: This interface string its own for the multiple-axis resolve.
    /// </summary>
    public interface IMultiAxisPanelView
    {
        /// <summary>
        /// The method to set motor to the UIElement.
        /// </summary>
        /// <param name="motor"></param>
        void SetMotor(Motor motor);
    }
}
