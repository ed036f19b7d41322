/*
 * Code-behind for an FFT plot view with a property grid. The constructor takes the view model from
 * the DataContext that the XAML creates and hooks its events: property changes refresh the grid,
 * and a centre request resets every plot axis. When the view loads, each axis gets a bold 13-point
 * font, solid axis lines and dark major gridlines. Two buttons export the plot container, one to a
 * PNG picked in a save dialog and one to the clipboard, and both stop with a localized notice when
 * the button's Tag has no points. A checkbox switches mouse-enter handling on the plot controller,
 * and Enter or Tab moves focus out of the property grid.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using Xceed.Wpf.Toolkit.PropertyGrid;
using IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures;
using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using OxyPlot;
using UIElement = System.Windows.UIElement;
using OxyPlot.Axes;
namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// FFT.xaml 的交互逻辑
    /// </summary>
    public partial class FFT : UserControl
    {
        private IMotor _motor;
        private bool _isCompenentReady;
        private bool _isMotorReady;
        private FFTViewModel _viewModel;
        protected readonly ILocalizationManager _localizationManager;
        public FFT(IContainerProvider containerProvider)
        {
            InitializeComponent();
            Plot.ActualController.Modify();
            // Runs the checkbox handler once with null arguments so that the plot controller
            // matches the checkbox's initial XAML state before any click.
            OnShowTooltipCheckChanged(null, null);
            // InitializeComponent must already have set an FFTViewModel as DataContext, because
            // the subscriptions below dereference it.
            _viewModel = DataContext as FFTViewModel;
            _viewModel.FFTModel.PropertyGridChanged += Model_PropertyGridChanged;
            _viewModel.FFTModel.CenterPlotEvent += OnCenterPlotEvent;
            _viewModel.UpdateProGridEvent += _viewModel_UpdateProGridEvent1;
            _isCompenentReady = true;
            //注册页面Loaded事件
            Loaded += MainPanel_Loaded;
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
        } 

        private void _viewModel_UpdateProGridEvent1(object sender, EventArgs e)
        {
            // This handler and Model_PropertyGridChanged both re-read the grid, so values changed
            // in code appear without the user re-selecting the object.
            PropertyGrid.UpdateProperties();
        }

        private void OnCenterPlotEvent()
        {
            Plot.ResetAllAxes();
        }

        private void Model_PropertyGridChanged()
        {
            //刷新UI
            PropertyGrid.UpdateProperties();
        }

        /// <summary>
        /// 界面加载事件发生时, 去修改Plot的若干样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPanel_Loaded(object sender, RoutedEventArgs e)
        {
            //设置坐标字体大小和样式
            Plot.Axes.ForEach(a =>
            {
                // Weight 800 on the OpenType scale is extra-bold, and it is reapplied to every
                // axis each time Loaded fires.
                a.FontWeight = a.TitleFontWeight = a.TitleFontWeight = FontWeight.FromOpenTypeWeight(800);
                a.FontSize = a.TitleFontSize = 13;
                a.AxislineStyle = LineStyle.Solid;
                a.MajorGridlineColor = System.Windows.Media.Color.FromRgb(40, 40, 40);
            });

            // Redraws the plot with the new axis styles, then invalidates and re-lays out the
            // control so that the changed font sizes are measured.
            Plot.InvalidatePlot(true);
            this.InvalidateVisual();
            this.UpdateLayout();


        }

        private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            //检查图表内容是否存在内容
            var btn = sender as Button;
            if (btn != null)
            {
                var currentPoints = btn.Tag as ObservableCollection<DataPoint>;

                // Only a Button sender is checked, and its Tag must carry the plotted points; null
                // or empty points raise the notice instead of a dialog. A sender that is not a
                // Button skips the check and goes straight to saving.
                if (currentPoints == null || currentPoints.Count == 0)
                {
                    (this._viewModel.InteractionRequest as InteractionRequest<INotification>)?.Raise(
                        new Notification { Title = _localizationManager.GetString("Advance_FFTAnalysis"), Content = _localizationManager.GetString("NoImageToBeSaved") });
                    return;
                }
            }
            // Motor and servo names join the localized image label in the suggested file name;
            // both are null if the DataContext is not an FFTViewModel.
            string motorName = (DataContext as FFTViewModel)?.FFTModel.MotorName;
            string servoName = (DataContext as FFTViewModel)?.FFTModel.ServoName;
            var savefile = new SaveFileDialog
            {
                Filter = "Image Files|*.png|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(
                    _localizationManager.GetString("Advance_FFT_FFTImage"),
                    motorName,
                    servoName)
            };

            if (savefile.ShowDialog() == true)
            {
                // Saves the whole plot container, not just the plot; a cancelled dialog saves
                // nothing.
                this.PlotContainer.SaveControlSnapShotToImage(savefile.FileName);
            }
        }

        private void OnShowTooltipCheckChanged(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate box (false or null) unbinds mouse-enter handling.
            if (ShowTooltipCheckBox.IsChecked == true)
            {
                Plot.ActualController.BindMouseEnterEvent();
            }
            else
            {
                Plot.ActualController.UnbindMouseEnterEvent();
            }

    
        }


        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the key handled stops the grid editor from using Enter or Tab itself, so
            // focus always leaves the editor.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // Only Shift on its own moves focus back; Shift with Ctrl falls through and moves
                // forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    e.Handled = true;
                    return;
                }

                var tRequest1 = new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest1);

                e.Handled = true;
            }
        }

        private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            //检查图表内容是否存在内容
            var btn = sender as Button;
            if (btn != null)
            {
                var currentPoints = btn.Tag as ObservableCollection<DataPoint>;

                if (currentPoints == null || currentPoints.Count == 0)
                {
                    (this._viewModel.InteractionRequest as InteractionRequest<INotification>)?.Raise(
                        new Notification { Title = _localizationManager.GetString("Advance_FFTAnalysis"), Content = _localizationManager.GetString("NoImageToBeSaved") });
                    return;
                }
            }
            // Uses the same emptiness check as the file save, then puts the rendered container
            // bitmap on the clipboard in place of its contents.
            Clipboard.SetImage(this.PlotContainer.GetRenderTargetBitmap());
        }
    }
}
