/*
 * Creates its PositionControlStep4Model once, in the constructor, and exposes it as Model for
 * binding.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Models;

    /// <summary>
    /// 位置控制向导界面步骤4
    /// </summary>
    public class PositionControlStep4ViewModel : ViewModelBase
    {
        public PositionControlStep4ViewModel()
        {
            Model = new PositionControlStep4Model();
        }

        /// <summary>
        /// 位置控制向导界面步骤4的数据模型
        /// </summary>
        public PositionControlStep4Model Model { get; }

        /// <summary>
        /// Returns the same get-only instance, so the base class and the bindings share one model.
        /// </summary>
        protected override ModelBase ModelBase => Model;
    }
}
