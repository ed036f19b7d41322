/*
 * Wizard-page view model for the single speed-control-parameter guide page; it only supplies its
 * own model, and ViewModelBase reads and writes that model's parameters.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 速度控制参数指导界面步骤1
    /// </summary>
    internal class SpeedControlParameterInstructStep1ViewModel : ViewModelBase
    {
        public SpeedControlParameterInstructStep1ViewModel()
        {
            Model = new SpeedControlParameterInstructStep1Model();
        }

        public SpeedControlParameterInstructStep1Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
