/*
 * Wizard-page view model for step 3 of the position-and-contact guide; it only supplies its own
 * model, and ViewModelBase reads that model's parameters on load and writes them on confirm.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 位置与接触控制指导界面步骤3
    /// </summary>
    internal class PositionControlContactInstructStep3ViewModel : ViewModelBase
    {
        public PositionControlContactInstructStep3ViewModel()
        {
            Model = new PositionControlContactInstructStep3Model();
        }

        public PositionControlContactInstructStep3Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
