/*
 * Configures signal allocation for inputs: IoConfigType.Input goes to the shared
 * SignalAllocationViewModel base, and only the page's title key and icon are set here.
 */
using IXDELIA.PriraDex.Functions.Services;
using IXDELIA.PriraDex.Functions.Views;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
	public class InputSignalAllocationViewModel : SignalAllocationViewModel
	{
		#region 构造函数
		public InputSignalAllocationViewModel(IContainerProvider containerProvider) :
			base(containerProvider, IoConfigType.Input)
		{
			// Localization key for the page title, shown with the SignalInput icon.
			TitleKey = "Functions_SignalAllocation_InputSignalAllocation";
			Icon = IXDELIA.Controls.XamlIcon.XamlEnum.SignalInput;
		}
		#endregion 构造函数

	}
}
