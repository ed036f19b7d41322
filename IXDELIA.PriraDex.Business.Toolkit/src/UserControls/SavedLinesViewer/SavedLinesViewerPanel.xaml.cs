/*
 * Code-behind for a panel that shows saved curves on an OxyPlot view next to a property grid. It
 * takes its view model from the DataContext set in XAML, queues the view model's OnLoaded on the
 * dispatcher, and refreshes the property grid whenever the model reports new properties. Check box
 * handlers switch the plot controller between tooltip, ruler and drag behaviour and toggle point
 * markers. Two buttons export the plot as a PNG file or to the clipboard, and both do so only when
 * some line series has points. Enter and Tab in the property grid move focus between rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;

using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Extensions.OxyPlot;
using IXDELIA.PriraDex.Global.Shared.UserControls.Base;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer
{
  /// <summary>
  /// 已保存曲线查看器面板
  /// </summary>
  public partial class SavedLinesViewerPanel
  {
    /// <summary>
    /// 视图类
    /// </summary>
    private readonly SavedLinesViewerViewModel _viewModel;


    /// <summary>
    /// 构造函数
    /// </summary>
    public SavedLinesViewerPanel()
    {
      InitializeComponent();
      // If the DataContext is not a SavedLinesViewerViewModel, _viewModel is null; the
      // constructor's own steps guard against that.
      _viewModel = DataContext as SavedLinesViewerViewModel;
      // Queued at Input priority, so OnLoaded runs after the constructor returns, not inside it.
      Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { _viewModel?.OnLoaded(null); }));

      Plot.ActualController.Modify();
      if (_viewModel != null) _viewModel.Model.PropertyGridPropertiesChanged += ModelOnPropertyGridPropertiesChanged;
      
      // Called with null arguments to make the tooltip binding match the check box's initial
      // state.
      ShowTooltipCheckBox_OnClick(null,null);
    }

    /// <summary>
    /// 第一次加载数据后，属性不为空
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eventArgs"></param>
    private void ModelOnPropertyGridPropertiesChanged(object sender, EventArgs eventArgs)
    {
      // Forces the grid to re-read its property list after the model has replaced it.
      PropertyGrid.UpdateProperties();
    }

    /// <summary>
    /// 是否显示数据提示
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ShowTooltipCheckBox_OnClick(object sender, RoutedEventArgs e)
    {
      // IsChecked is nullable; an indeterminate state counts as unchecked.
      if (ShowTooltipCheckBox.IsChecked == true)
        Plot.ActualController.BindMouseEnterEvent();
      else
        Plot.ActualController.UnbindMouseEnterEvent();
    }

    /// <summary>
    /// 导出图像
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SaveSnapshotButton_OnClick(object sender, RoutedEventArgs e)
    {
      // Comparing with true treats a null anywhere in the chain as no data; export needs at least
      // one line series with at least one point.
      if (_viewModel.Model?.PlotModel?.Series?.Any(a => a is LineSeries l && l.Points.Any()) == true)
      {
        // The fallback prefix is used for any saved-lines type other than the two matched below.
        var prefix = "Untitled";
        var motorNames = _viewModel.Model.SavedLines.MotorNames;
        var servoName = _viewModel.Model.SavedLines.ServoName;
        if (_viewModel.Model.SavedLines.Type == SavedLinesType.OscilloscopeSample)
        {
          // A title containing the Chinese oscilloscope text picks the Chinese image prefix; any
          // other title picks the English one.
          prefix = _viewModel.Model.SavedLines.Title.Contains(Properties.Settings.Default.OscilloscopeZh)
            ? Properties.Settings.Default.OscilloscopeZhImg
            : Properties.Settings.Default.OscilloscopeEnImg;
        }
        else if (_viewModel.Model.SavedLines.Type == SavedLinesType.ManualParametersTuning)
        {
          prefix = _viewModel.Model.SavedLines.Title.Contains(Properties.Settings.Default.ManualParametersTuningZh)
            ? Properties.Settings.Default.ManualParametersTuningZhImg
            : Properties.Settings.Default.ManualParametersTuningEnImg;
        }

        var saveDialog = new SaveFileDialog
        {
          FileName = Methods.GenerateDefaultDataFileName(prefix, motorNames, servoName),
          Filter = "Image Files|*.png|All Files|*.*"
        };
        // ShowDialog returns a nullable bool; cancelling gives false and nothing is saved.
        if (saveDialog.ShowDialog() == true)
        {
          Plot.SaveBitmap(saveDialog.FileName);
          // After writing the image, the folder that holds it is opened.
          Methods.OpenContainingFolder(saveDialog.FileName);
        }
      }
      else
      {
        MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Properties.Resources.NoImageToBeSaved,
          Properties.Resources.OfflineData);
      }
    }

    /// <summary>
    /// 过滤属性显示
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ParametersSource_OnFilter(object sender, FilterEventArgs e)
    {
      // Items that are not EsProperty are rejected, as are invisible ones.
      e.Accepted = (e.Item as EsProperty)?.IsVisible ?? false;
    }

    /// <summary>
    /// 是否启用标尺
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EnableRuler_OnClick(object sender, RoutedEventArgs e)
    {
      if (sender is CheckBox cb && cb.IsChecked == true)
      {
        RulerChannelComboBox.Visibility = Visibility.Visible;
        // Ruler mode shows the channel selector and routes left clicks to the ruler using the
        // model.
        Plot.ActualController.BindLeftMouseDownEventToRuler(_viewModel.Model);
      }
      else
      {
        RulerChannelComboBox.Visibility = Visibility.Collapsed;
        Plot.ActualController.BindLeftMouseDownEventToDrag();
        // Leaving ruler mode clears every annotation on the plot model, then redraws.
        Plot.ActualModel.Annotations.Clear();
        Plot.InvalidatePlot(true);
      }
    }

    /// <summary>
    /// 展示数据点
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ShowDataPoint_OnClick(object sender, RoutedEventArgs e)
    {
      if (sender is CheckBox cb && cb.IsChecked == true)
      {
        foreach (var series in Plot.Model.Series)
          if (series is LineSeries l)
          {
            l.MarkerType = MarkerType.Plus;
            // The marker fill copies the line colour at the moment of checking; a later colour
            // change is not reflected until markers are toggled again.
            l.MarkerFill = l.Color;
          }
      }
      else
      {
        foreach (var series in Plot.Model.Series)
          if (series is LineSeries l)
            l.MarkerType = MarkerType.None;
      }

      // A single redraw follows the update of all series.
      Plot.InvalidatePlot(true);
    }

    /// <summary>
    /// 导出图像到剪切板
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SaveSnapshotToClipboard_OnClick(object sender, RoutedEventArgs e)
    {
      if (_viewModel.Model?.PlotModel?.Series?.Any(a => a is LineSeries l && l.Points.Any()) == true)
      {
        // Uses the same has-points check as the file export.
        Clipboard.SetImage(Plot.ToBitmap());
      }
      else
      {
        MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Properties.Resources.NoImageToBeSaved,
          Properties.Resources.OfflineData);
      }
    }
    
    /// <summary>
    /// 输入回车自动切换焦点到下一行数据
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PropertyGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return || e.Key == Key.Tab)
      {
        // Only Shift alone moves back; Shift combined with another modifier moves forward.
        if (Keyboard.Modifiers == ModifierKeys.Shift)
        {
          var tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
          (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
          // Marking the key handled stops the default Enter or Tab handling, so focus moves only
          // once.
          e.Handled = true;
        }
        else
        {
          var tRequest = new TraversalRequest(FocusNavigationDirection.Next);
          (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
          e.Handled = true;
        }
      }
    }
  }
}
