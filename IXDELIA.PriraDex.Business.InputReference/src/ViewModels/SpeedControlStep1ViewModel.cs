/*
 * Creates its SpeedControlStep1Model once, in the constructor, and exposes it as Model for
 * binding.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Models;

    /// <summary>
    /// 速度控制向导界面步骤1
    /// </summary>
    public class SpeedControlStep1ViewModel : ViewModelBase
    {
        public SpeedControlStep1ViewModel()
        {
            Model = new SpeedControlStep1Model();
        }

        /// <summary>
        /// 速度控制向导界面步骤1的数据模型
        /// </summary>
        public SpeedControlStep1Model Model { get; }

        /// <summary>
        /// Returns the same get-only instance, so base class and bindings share one model.
        /// </summary>
        protected override ModelBase ModelBase => Model;
    }
}
