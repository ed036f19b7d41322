/*
 * Sets up the output terminal signal allocation page: passes IoConfigType.Output to
 * SignalAllocationViewModel and sets the page's title resource key and icon.
 */
using Prism.Ioc;

using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    /// <summary>
    /// 输出端子信号分配页面
    /// </summary>
    public class OutputSignalAllocationViewModel : SignalAllocationViewModel
    {
        public OutputSignalAllocationViewModel(IContainerProvider containerProvider) 
            : base(containerProvider, IoConfigType.Output)
        {
            TitleKey = "Functions_SignalAllocation_OutputSignalAllocation";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.OutputSignalAllocation;
        }
    }
}
