/*
 * Code-behind for the side-by-side parameter comparison. Both grids filter out parameters marked
 * invisible. Once the view is loaded, the scroll viewers inside the two grids are found and
 * linked, so scrolling either grid moves the other to the same vertical and horizontal offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models.DataModels;
using Xceed.Wpf.AvalonDock.Controls;

namespace IXDELIA.PriraDex.Parameters.Views
{
    /// <summary>
    /// ParameterCompare.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterCompare
    {
        public ParameterCompare()
        {
            InitializeComponent();
            this.Loaded += ParameterCompare_Loaded;
        }

        /// <summary>
        /// Offsets closer than this count as equal, which ends the echo: a scroll on the left moves
        /// the right, and the right's event then finds matching offsets and makes no further call.
        /// </summary>
        private const double OffsetTolerance = 1e-13;
        ScrollViewer _leftScrollViewer;
        ScrollViewer _rightScrollViewer;

        void ParameterCompare_Loaded(object sender, RoutedEventArgs e)
        {
           // The view model loads the parameter list and reads the drive once, on the first load.
           (DataContext as ViewModels.ParameterCompareViewModel)?.OnLoadedCommand.Execute(null);
           // The lookup runs in Loaded because the grids' visual children, including their scroll
           // viewers, exist only after their templates have been applied.
           _leftScrollViewer = ScrollViewerFromFrameworkElement(ParametersDataGrid1);
           _rightScrollViewer = ScrollViewerFromFrameworkElement(ParametersDataGrid2);
           _rightScrollViewer.ScrollChanged += scrollViewer_RightScrollChanged;
           _leftScrollViewer.ScrollChanged += scrollViewer_LeftScrollChanged;
        }

        void scrollViewer_RightScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Example: with the left at 0 and the right scrolled to 120, the difference is 120, so
            // the left jumps to 120. The horizontal offset is checked separately, so only the axis
            // that differs is moved.
            if (Math.Abs(_leftScrollViewer.VerticalOffset - _rightScrollViewer.VerticalOffset) > OffsetTolerance)
            {
                _leftScrollViewer.ScrollToVerticalOffset(_rightScrollViewer.VerticalOffset);
            }
            if (Math.Abs(_leftScrollViewer.HorizontalOffset - _rightScrollViewer.HorizontalOffset) > OffsetTolerance)
            {
                _leftScrollViewer.ScrollToHorizontalOffset(_rightScrollViewer.HorizontalOffset);
            }
        }

        void scrollViewer_LeftScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (Math.Abs(_rightScrollViewer.VerticalOffset - _leftScrollViewer.VerticalOffset) > OffsetTolerance)
            {
                _rightScrollViewer.ScrollToVerticalOffset(_leftScrollViewer.VerticalOffset);
            }
            if (Math.Abs(_rightScrollViewer.HorizontalOffset - _leftScrollViewer.HorizontalOffset) > OffsetTolerance)
            {
                _rightScrollViewer.ScrollToHorizontalOffset(_leftScrollViewer.HorizontalOffset);
            }
        }

         /// <summary>
         /// Descends through only the first visual child at each level and returns the first
         /// ScrollViewer on that path. It returns null when the path ends or reaches a child that
         /// is not a FrameworkElement.
         /// </summary>
         private ScrollViewer ScrollViewerFromFrameworkElement(FrameworkElement frameworkElement)
        {
            if (VisualTreeHelper.GetChildrenCount(frameworkElement) == 0)
            {
                return null;
            }
            var child = VisualTreeHelper.GetChild(frameworkElement, 0) as FrameworkElement;
            if (child == null)
            {
                return null;
            }
            if (child is ScrollViewer)
            {
                return (ScrollViewer)child;
            }
            return ScrollViewerFromFrameworkElement(child);
        }

        /// <summary>
        /// 文本框成为了焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// 上下选择文本框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// 过滤器特性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParametersSource_OnFilter1(object sender, FilterEventArgs e)
        {
            // Only Parameter items whose IsVisible is true stay in view; the second grid's filter
            // applies the same rule.
            e.Accepted = e.Item is Parameter parameter && parameter.IsVisible;
        }

        /// <summary>
        /// 过滤器特性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParametersSource_OnFilter2(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is Parameter parameter && parameter.IsVisible;
        }
    }
}
