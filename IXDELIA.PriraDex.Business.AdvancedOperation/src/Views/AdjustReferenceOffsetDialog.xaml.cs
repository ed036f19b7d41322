/*
 * Hosts a window whose view model comes from the XAML DataContext. The view model's OnLoaded is
 * queued on the dispatcher at Input priority, so it runs after construction has finished. The
 * window closes itself when the shared close-all-modal-windows event fires. On closing it disposes
 * the view model and unsubscribes from that event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.AdvancedOperation.Views;

public partial class AdjustReferenceOffsetDialog: Window
{
  private readonly IViewModel _viewModel;

  public AdjustReferenceOffsetDialog()
  {
    InitializeComponent();
    // If the DataContext does not implement IViewModel, this stays null, and the null-conditional
    // calls then skip loading and disposal.
    _viewModel = DataContext as IViewModel;
    Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
    {
      _viewModel?.OnLoaded();
    });
    Events.CloseAllModalWindowEvent += Events_CloseAllModalWindowEvent;
  }

  private void Events_CloseAllModalWindowEvent(object sender, EventArgs e)
  {
    Close();
  }

  protected override void OnClosing(CancelEventArgs e)
  {
    _viewModel?.Dispose();
    base.OnClosing(e);
    Events.CloseAllModalWindowEvent -= Events_CloseAllModalWindowEvent;
  }
}
