/*
 * Code-behind for a panel that shows MonitorParameter items in two grouped, filtered grids, one
 * for Data values and one for IO. The constructor takes the view model from DataContext, registers
 * InitialMainPanelView as its servo-connected handler, and also runs it once at once. Each run
 * clears the group descriptions of the two CollectionViewSource resources, lets the view model
 * refill them, then calls OnLoaded. The filter handlers decide which items each grid shows, and
 * the size handlers split column widths in fixed proportions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using IXDELIA.PriraDex.Business.Monitor.ViewModels;
using IXDELIA.PriraDex.Business.Monitor.Models;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Monitor.Views
{
	/// <summary>
	/// MainPanel.xaml 的交互逻辑
	/// </summary>
	public partial class MainPanel : UserControl
	{
		private MainPanelViewModel _viewModel;
		public MainPanel()
		{
			this.InitializeComponent();

			// DataContext has to be set during InitializeComponent for this to work; if it is not
			// a MainPanelViewModel, _viewModel stays null and every later view-model call is
			// skipped through the null-conditional.
			this._viewModel = this.DataContext as MainPanelViewModel;
			this._viewModel?.SetServoConnectedEventHandler(InitialMainPanelView);
			this.InitialMainPanelView(null, null);
			this.DataMonitorDataGrid.SizeChanged+= DataMonitorDataGrid_SizeChanged;
            this.IoMonitorDataGrid.SizeChanged += IoMonitorDataGrid_SizeChanged;
		}

		private void InitialMainPanelView(object sender, EventArgs e)
		{
			CollectionViewSource data = FindResource("DataItemsSource") as CollectionViewSource;
			CollectionViewSource io = FindResource("IoItemsSource") as CollectionViewSource;
			// Clearing first keeps groups from piling up, since this handler runs again on each
			// servo-connected event.
			data?.GroupDescriptions.Clear();
			io?.GroupDescriptions.Clear();
			this._viewModel?.SetDataItemsGroupDescriptions(data?.GroupDescriptions);
			this._viewModel?.SetIoItemsGroupDescriptions(io?.GroupDescriptions);
			this._viewModel?.OnLoaded(null);
		}

        private void IoMonitorDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var actualWidth = IoMonitorDataGrid.ActualWidth;
            // Name gets two thirds and value one third; for example, a width of 600 gives 400 and
            // 200.
            IoMonitorNameColumn.Width = actualWidth / 3 * 2;
            IoMonitorValueColumn.Width = actualWidth / 3;
        }
        //表格大小变化事件方法
        private void DataMonitorDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			//获取DataGrid的实际宽度
			var actualWidth = DataMonitorDataGrid.ActualWidth;
			// Half goes to the name and a quarter each to value and unit; for example, a width of
			// 800 gives 400, 200 and 200.
			DataMonitorNameColumn.Width = actualWidth / 2;
			DataMonitorValueColumn.Width = actualWidth / 4;
            DataMonitorUnitColumn.Width = actualWidth / 4;
        }
		private void DataItemsSource_OnFilter(object sender, FilterEventArgs e)
		{
			// Items are rejected by default and pass only if they are top-level Data parameters
			// (SubNo null) with IsMonitoring set.
			e.Accepted = false;
			var model = e.Item as MonitorParameter;
			if (model != null && model.Type == MonitorParameterType.Data)
			{
				if (model.SubNo == null)
				{
					if (model.IsMonitoring)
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
			// Only IO sub-items (SubNo set) pass, and only while their parent MonitorParameter is
			// monitoring, so the parent's flag controls whether its children are visible.
			if (model != null && model.Type == MonitorParameterType.IO)
			{
				if (model.SubNo != null)
				{
					var parent = model.Parent as MonitorParameter;
					if (parent != null && parent.IsMonitoring)
					{
						e.Accepted = true;
					}
				}
			}
		}
		private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			ScrollViewer scrollViewer = sender as ScrollViewer;
			double wheelDelta = e.Delta ;
			if (scrollViewer != null)
			{
				double preOffset = scrollViewer.VerticalOffset;
				// A positive Delta (wheel away from the user) lowers the offset and scrolls up;
				// for example, a Delta of 120 moves the offset 120 units toward the top.
				scrollViewer.ScrollToVerticalOffset(preOffset - wheelDelta);
			}

		}
	}
}
