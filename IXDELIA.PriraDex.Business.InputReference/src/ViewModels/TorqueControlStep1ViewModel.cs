/*
 * Creates its TorqueControlStep1Model once, in the constructor, and exposes it as Model for
 * binding.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Models;

    /// <summary>
    /// 转矩控制向导界面步骤1
    /// </summary>
    public class TorqueControlStep1ViewModel : ViewModelBase
    {
        public TorqueControlStep1ViewModel()
        {
            Model = new TorqueControlStep1Model();
        }

        /// <summary>
        /// 转矩控制向导界面步骤1的数据模型
        /// </summary>
        public TorqueControlStep1Model Model { get; }

        /// <summary>
        /// Returns the same get-only instance, so base class and bindings share one model.
        /// </summary>
        protected override ModelBase ModelBase => Model;
    }
}
