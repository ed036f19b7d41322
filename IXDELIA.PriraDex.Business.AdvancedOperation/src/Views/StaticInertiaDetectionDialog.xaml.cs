/*
 * Opens the static inertia detection window only after the user confirms a warning, whose text
 * depends on whether the servo number marks a linear device. On confirmation it builds the view,
 * queues the view model's OnLoaded at Input priority and listens for the close-all-modal-windows
 * event. On closing it first asks StaticInertiaDetectionViewModel.PreviewClose. If that returns
 * false, which happens when a detection is busy and the user declines to leave, closing is
 * cancelled. Otherwise it disposes the view model and unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.AdvancedOperation.Properties;
using IXDELIA.PriraDex.Business.AdvancedOperation.ViewModels;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.AdvancedOperation.Views;

public partial class StaticInertiaDetectionDialog: Window
{
  private readonly IViewModel _viewModel;

  public StaticInertiaDetectionDialog()
  {
    bool isOpen = true;

    // This uses the same "1_1001_" test as the view model's OnLoaded, so the warning matches the
    // linear or rotary wording later shown in tips.
    if (CurrentDevice.ServoNumber.ToString().Contains("1_1001_"))
    {
      if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Info,
      Properties.Resources.LStaticInertiaDetectionWarningDetail))
      {
        isOpen = false;
      }
    }
    else
    {
      if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Info,
      Properties.Resources.StaticInertiaDetectionWarningDetail))
      {
        isOpen = false;
      }
    }
    if (isOpen)
    {
      InitializeComponent();
      _viewModel = DataContext as IViewModel;
      Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
      {
        _viewModel?.OnLoaded();
      });
      Events.CloseAllModalWindowEvent += Events_CloseAllModalWindowEvent;
    }
    else
    {
      Close();
    }
  }

  private void Events_CloseAllModalWindowEvent(object sender, EventArgs e)
  {
    Close();
  }

  protected override void OnClosing(CancelEventArgs e)
  {
    // This is null when the view model is missing or is another type, and in that case closing
    // goes ahead without asking.
    bool? isClose=(_viewModel as StaticInertiaDetectionViewModel)?.PreviewClose();

    if (isClose.HasValue)
    {
      if (!(bool)isClose)
      {
        // Cancelling keeps the window open, and returns before disposal, so the run and the event
        // subscription stay active.
        e.Cancel = true;
        return;
      }
    }

    _viewModel?.Dispose();
    base.OnClosing(e);
    Events.CloseAllModalWindowEvent -= Events_CloseAllModalWindowEvent;
  }
}
