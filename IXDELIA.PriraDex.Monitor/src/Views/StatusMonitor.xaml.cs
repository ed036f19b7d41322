/*
 * Code-behind for a status view that passes the group descriptions of its two CollectionViewSource
 * resources to the view model and filters monitor parameters into two lists. Numeric parameters
 * appear as top-level rows while monitored, and switch parameters appear as child rows only while
 * their parent is monitored. The descriptions are linked right after InitializeComponent, so the
 * view model must already be the DataContext set by the XAML. A mouse wheel handler scrolls a
 * ScrollViewer directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Monitor.ViewModels;

namespace IXDELIA.PriraDex.Monitor.Views
{
    /// <summary>
    /// StatusMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class StatusMonitor : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a StatusMonitorViewModel.
        /// </summary>
        private StatusMonitorViewModel _viewModel;

        public StatusMonitor()
        {
            InitializeComponent();

            // Read straight after InitializeComponent, because the XAML sets the DataContext.
            _viewModel = this.DataContext as StatusMonitorViewModel;

            #region 表格数据编辑状态控制相关
            //Resources--> 方便数据更新
            //{StaticResource DataItemsSource} 能正常取到相应的 CollectionViewSource实例

            LinkGroupDescriptions();

            #endregion
        }

        #region 分组标题的编辑状态设置
        /// <summary>
        /// 关联分组描述，在初始化之后使用
        /// </summary>
        private void LinkGroupDescriptions()
        {
            // FindResource throws when a key is absent, so the null-conditional calls below only
            // cover a resource of another type.
            var dataItemsSource = this.FindResource("DataItemsSource") as CollectionViewSource;
            var ioItemsSource = this.FindResource("IoItemsSource") as CollectionViewSource;
            _viewModel.SetIoItemsGroupDescriptions(ioItemsSource?.GroupDescriptions);
            _viewModel.SetDataItemsGroupDescriptions(dataItemsSource?.GroupDescriptions);
        }
        #endregion

        #region Event 数据处理

        /// <summary>
        /// 数据项筛选器，目的显示顶层数据
        /// 1. 目标列表的存储模式：顶层数据（父项和执行类型）不带属性SubNo，IO和伺服其他标记类型有SubNo；
        /// 2. 之前的代码显示，父项的类型Type也决定子项的显示，所以没有简单采用Level( SubNO)的判断方法，可以优化下
        /// 3. 分组的时候是通过Groupdescription分组，在EstunCodeViewer之类的地方没有MonitorParmaeter没有group project功能，所以可以直接使用Filter（?）
        /// 按简单方法，DataGrid 绑定Source之后不需要在使用ItemsSource ，但是如果绑定在Filter，Grid绑定ItemsSource
        /// </summary>
        private void DataItemsSource_OnFilter(object sender, FilterEventArgs e)
        {
            // Rejected by default, so anything failing a check below stays hidden, including
            // objects that are not MonitorParameter.
            e.Accepted = false;
            if (e.Item is MonitorParameter mp)
            {
                //过滤某些属性界面上不显示
                if (mp.IsInterfaceDisplay == false)
                {
                    return;
                }
                // Only a numeric parameter with no SubNo, meaning a top-level row, that is being
                // monitored is accepted; numeric children never show here.
                if (mp.Type == MonitorParameterType.数值型参数)
                {
                    //改为子项没有父项，也不显示
                    if (mp.SubNo == null)
                    {
                        if (mp.IsMonitoring)
                        {
                            e.Accepted = true;
                        }
                    }
                }
            }
        }

        private void IoItemsSource_OnFilter(object sender, FilterEventArgs e)
        {
            // Rejected by default, as in the data filter, so every failed check hides the item.
            e.Accepted = false;
            if (e.Item is MonitorParameter mp)
            {
                //过滤某些属性界面上不显示
                if (mp.IsInterfaceDisplay == false)
                {
                    return;
                }
                if (mp.Type == MonitorParameterType.开关量参数)
                {
                    if (mp.SubNo != null)
                    {
                        // A switch child shows only when its Parent is a MonitorParameter being
                        // monitored, so it follows the parent's flag rather than its own.
                        if (mp.Parent is MonitorParameter parent && parent.IsMonitoring)
                        {
                            e.Accepted = true;
                        }
                    }
                }
            }
        }

        #endregion



        #region Events

        private void UIElement_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollV = sender as ScrollViewer;
            double delta = e.Delta;
            if (scrollV != null)
            {
                double scrollHeight = scrollV.VerticalOffset;
                // For example, an offset of 300 and a delta of 120 from one notch rolled away from
                // the user gives 180, scrolling up.
                scrollV.ScrollToVerticalOffset(scrollHeight - delta);
            }
        }
        #endregion
    }
}
