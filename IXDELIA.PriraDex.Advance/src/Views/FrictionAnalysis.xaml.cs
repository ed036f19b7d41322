/*
 * Code-behind for the FrictionAnalysis view. It takes its view model from the DataContext,
 * refreshes the property grid and resets the plot axes when the view model raises events, and
 * passes the servo-on permission check through to the toggle switch. It makes Enter and Tab move
 * focus inside the property grid. It also saves a snapshot of the plot container either to a PNG
 * file or to the clipboard.
 */
#region using List

using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot;
using IXDELIA.PriraDex.Models;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Models.Interfaces;
using OxyPlot;
using UIElement = System.Windows.UIElement;
using OxyPlot.Series;
#endregion

namespace IXDELIA.PriraDex.Advance.Views
{
    /// <summary>
    /// Interaction logic for FrictionAnalysis.xaml
    /// </summary>
    public partial class FrictionAnalysis
    {
        //Simplify viewModel code
        private readonly FrictionAnalysisViewModel _viewModel;

        #region Constructors and destructors

        public FrictionAnalysis()
        {
            InitializeComponent();

            // This is read after InitializeComponent so the XAML-set DataContext exists. The two
            // subscriptions below have no null check, so the view relies on a
            // FrictionAnalysisViewModel being present.
            _viewModel = this.DataContext as FrictionAnalysisViewModel;
            //属性视图更新
            _viewModel.UpdateProGridEvent += _viewModel_UpdateProGridEvent;
            _viewModel.CenterPlotEvent += OnCenterPlotEvent;
            Plot.ActualController.BindRightMouseDownEvent(null);
        }

        private void OnCenterPlotEvent(object sender, EventArgs e)
        {
            // Returns every axis to its automatic range, undoing any zoom or pan.
            Plot.ResetAllAxes();
        }

        #endregion Constructors and destructors

        private void _viewModel_UpdateProGridEvent(object sender, EventArgs e)
        {
            PropertyGrid.UpdateProperties();
        }

        /// <summary>
        /// 服务器控制鼠标卡住状态
        /// </summary>
        /// <returns></returns>
        private bool? ServoRunCtrl_OnToggleSwitchMouseDownProxyEvent()
        {
            // Yields null when the DataContext does not implement INeedServoON; otherwise it
            // returns the view model's answer.
            return ((DataContext as INeedServoON)?.CanToggleServoONStatus());
        }

        /// <summary>
        /// 参数列表(PropertyGrid)编辑框需要响应回车键和tab键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is treated the same as Tab, so confirming a value also moves to the next
            // editor.
            if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                // Only Shift alone matches; Shift with Ctrl fails this test and moves focus
                // forward.
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    TraversalRequest traversal =
                        new TraversalRequest(FocusNavigationDirection.Previous);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(traversal);

                    // Marking the key handled stops it routing further, so the editor does not
                    // also act on it.
                    e.Handled = true;
                    return;
                }

                TraversalRequest next =
                    new TraversalRequest(FocusNavigationDirection.Next);
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(next);

                e.Handled = true;
            }
        }
        private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The save is abandoned only when the sender is a Button whose Tag is not a
            // ScatterSeries or holds zero points. Any other sender goes straight to the dialog.
            if (sender is Button button)
            {
                if (!(button.Tag is ScatterSeries series) || series.Points.Count == 0)
                {
                    return;
                }
            }

            // Either name may be null; both only feed the suggested default file name.
            string motorName = (this.DataContext as FrictionAnalysisViewModel)?.FrictionAnalysisModel.MotorName;
            string servoName = (this.DataContext as FrictionAnalysisViewModel)?.FrictionAnalysisModel.ServoName;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = $"Image Files|*.png|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName("FrictionAnalysisImage", motorName, servoName)
            };

            // ShowDialog returns bool?, so a cancel (false) and a null result both skip saving.
            if (saveFileDialog.ShowDialog()==true)
            {
                // The whole PlotContainer is captured, not only the Plot, so everything inside the
                // container appears in the image.
                MethodsToolkit.SaveControlSnapShotToImage(PlotContainer, saveFileDialog.FileName);
            }
        }


        private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // This is the same guard as the file save: a Button with no ScatterSeries Tag, or
                // an empty one, copies nothing.
                if (button.Tag is not ScatterSeries series || series.Points.Count == 0)
                {
                    return;
                }
            }

            // The container is rendered to a bitmap, which replaces the clipboard's current
            // contents.
            Clipboard.SetImage(MethodsToolkit.GetRenderTargetBitmap(PlotContainer));
        }





    }
}
