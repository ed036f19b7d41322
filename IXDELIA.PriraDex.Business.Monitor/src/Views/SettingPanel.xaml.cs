/*
 * Code-behind for a settings panel that lists top-level MonitorParameter items in two grouped
 * views, one for Data and one for IO. The constructor takes SettingPanelViewModel from
 * DataContext, registers InitialSettingPanelView for servo-connected events and runs it once at
 * once. Each run clears both group description collections before the view model refills them, and
 * then calls OnLoaded.
 */
using IXDELIA.PriraDex.Business.Monitor.Models;
using IXDELIA.PriraDex.Business.Monitor.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace IXDELIA.PriraDex.Business.Monitor.Views
{
	/// <summary>
	/// SettingPanel.xaml 的交互逻辑
	/// </summary>
	public partial class SettingPanel : UserControl
	{
		private SettingPanelViewModel _viewModel;
		public SettingPanel()
		{
			this.InitializeComponent();
			this._viewModel = this.DataContext as SettingPanelViewModel;
			this._viewModel?.SetServoConnectedEventHandler(InitialSettingPanelView);
			this.InitialSettingPanelView(null, null);
		}

		private void InitialSettingPanelView(object sender, EventArgs e)
		{
			CollectionViewSource io = FindResource("IoItemsSource") as CollectionViewSource;
			CollectionViewSource data = FindResource("DataItemsSource") as CollectionViewSource;
			data?.GroupDescriptions.Clear();
			io?.GroupDescriptions.Clear();
			this._viewModel?.SetDataItemsGroupDescriptions(data?.GroupDescriptions);
			this._viewModel?.SetIoItemsGroupDescriptions(io?.GroupDescriptions);
			this._viewModel?.OnLoaded(null);
		}

		private void DataItemsSource_OnFilter(object sender, FilterEventArgs e)
		{
			// Every top-level Data item passes whatever its IsMonitoring value, so items that are
			// not being monitored still appear here.
			e.Accepted = false;
			var model = e.Item as MonitorParameter;
			if (model != null)
			{
				if (model.SubNo == null)
				{
					if(model.Type == MonitorParameterType.Data)
					{
						e.Accepted = true;
					}
				}
			}
		}
		private void IoItemsSource_OnFilter(object sender, FilterEventArgs e)
		{
			e.Accepted = false;
			var model = e.Item as MonitorParameter;
			if (model != null)
			{
				// Only top-level IO entries pass; their sub-items, which carry a SubNo, are left
				// out of this view.
				if (model.SubNo == null)
				{
					if (model.Type == MonitorParameterType.IO)
					{
						e.Accepted = true;
					}
				}
			}
		}
	}
}
