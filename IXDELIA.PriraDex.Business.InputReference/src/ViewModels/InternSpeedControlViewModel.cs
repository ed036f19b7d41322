/*
 * Wizard-page view model that creates its own InternSpeedControlModel and exposes it through
 * ModelBase, so the parameter reading on load and writing on confirm in ViewModelBase act on that
 * model.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using Global.Shared.Enumerations;
    using static Global.Shared.Instances;
    using Global.Shared.Interfaces;
    using Global.Shared.Models;
    using Logic.Database.Providers;
    using Models;

    /// <summary>
    /// 内部速度控制向导界面的视图模型
    /// </summary>
    public class InternSpeedControlViewModel : ViewModelBase
    {
        public InternSpeedControlViewModel()
        {
            Model = new InternSpeedControlModel();
        }

        /// <summary>
        /// 内部速度控制向导界面的数据模型
        /// </summary>
        public InternSpeedControlModel Model { get; }

        protected override ModelBase ModelBase => Model;
    }
}
