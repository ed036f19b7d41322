/*
 * Wizard-page view model for step 2 of the position-and-contact guide; it only supplies its own
 * model, and ViewModelBase reads that model's parameters on load and writes them on confirm.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 位置与接触控制指导界面步骤2
    /// </summary>
    internal class PositionControlContactInstructStep2ViewModel : ViewModelBase
    {
        public PositionControlContactInstructStep2ViewModel()
        {
            Model = new PositionControlContactInstructStep2Model();
        }

        public PositionControlContactInstructStep2Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
