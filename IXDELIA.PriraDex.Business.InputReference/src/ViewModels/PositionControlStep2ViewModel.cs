/*
 * Creates its PositionControlStep2Model once, in the constructor, and exposes it as Model for
 * binding.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Models;

    /// <summary>
    /// 位置控制向导界面步骤2
    /// </summary>
    public class PositionControlStep2ViewModel : ViewModelBase
    {
        public PositionControlStep2ViewModel()
        {
            Model = new PositionControlStep2Model();
        }

        /// <summary>
        /// 位置控制向导界面步骤2的数据模型
        /// </summary>
        public PositionControlStep2Model Model { get; }

        /// <summary>
        /// Returns the same get-only instance, so the base class and the bindings share one model.
        /// </summary>
        protected override ModelBase ModelBase => Model;
    }
}
