/*
 * Creates its SpeedControlStep2Model once, in the constructor, and exposes it as Model for
 * binding.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Models;

    /// <summary>
    /// 速度控制向导界面步骤2
    /// </summary>
    public class SpeedControlStep2ViewModel : ViewModelBase
    {
        public SpeedControlStep2ViewModel()
        {
            Model = new SpeedControlStep2Model();
        }

        /// <summary>
        /// 速度控制向导界面步骤2的数据模型
        /// </summary>
        public SpeedControlStep2Model Model { get; }

        /// <summary>
        /// Returns the same get-only instance, so base class and bindings share one model.
        /// </summary>
        protected override ModelBase ModelBase => Model;
    }
}
