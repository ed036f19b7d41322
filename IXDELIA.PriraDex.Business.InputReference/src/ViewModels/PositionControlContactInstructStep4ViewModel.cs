/*
 * Wizard-page view model for step 4 of the position-and-contact guide; it only supplies its own
 * model, and ViewModelBase reads that model's parameters on load and writes them on confirm.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 位置与接触控制指导界面步骤4
    /// </summary>
    internal class PositionControlContactInstructStep4ViewModel : ViewModelBase
    {
        public PositionControlContactInstructStep4ViewModel()
        {
            Model = new PositionControlContactInstructStep4Model();
        }

        public PositionControlContactInstructStep4Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
