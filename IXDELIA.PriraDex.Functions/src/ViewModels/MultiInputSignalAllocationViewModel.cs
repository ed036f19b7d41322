/*
 * Sets up the shared signal allocation base for inputs by passing IoConfigType.Input, then sets
 * the title key and icon and turns off NeedDisplayMotor.
 */
using IXDELIA.PriraDex.Models.Enums;
using Prism.Ioc;
using System.Windows;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public class MultiInputSignalAllocationViewModel : MultiSignalAllocationViewModel
    {
        public MultiInputSignalAllocationViewModel(IContainerProvider containerProvider) : base(containerProvider, IoConfigType.Input)
        {
            TitleKey = "Functions_SignalAllocation_InputSignalAllocation";
            Icon = (Controls.XamlIcon.XamlEnum)31;
            NeedDisplayMotor = false;
        }
    }
}
