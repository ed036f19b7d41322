/*
 * Wizard-page view model for step 1 of position control; it only supplies its own model, and
 * ViewModelBase reads that model's parameters on load and writes them on confirm.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Interfaces;
    using Models;

    /// <summary>
    /// 位置控制向导界面步骤1
    /// </summary>
    public class PositionControlStep1ViewModel : ViewModelBase
    {
        public PositionControlStep1ViewModel()
        {
            Model = new PositionControlStep1Model();
        }

        /// <summary>
        /// 位置控制向导界面步骤1的数据模型
        /// </summary>
        public PositionControlStep1Model Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
