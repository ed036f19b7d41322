/*
 * Wizard-page view model for step 1 of the position-and-contact guide; it only supplies its own
 * model, and ViewModelBase reads that model's parameters on load and writes them on confirm.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 位置与接触控制指导界面步骤1
    /// </summary>
    internal class PositionControlContactInstructStep1ViewModel : ViewModelBase
    {
        public PositionControlContactInstructStep1ViewModel()
        {
            Model = new PositionControlContactInstructStep1Model();
        }

        public PositionControlContactInstructStep1Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
