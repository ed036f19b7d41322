/*
 * Opens the search-phase-origin window only after the user confirms an info warning. On
 * confirmation it builds the view, takes the view model from DataContext, queues its OnLoaded at
 * Input priority and listens for the close-all-modal-windows event. On closing it disposes the
 * view model and removes that listener.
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

public partial class SearchPhaseOriginDialog: Window
{
  private readonly IViewModel _viewModel;

  public SearchPhaseOriginDialog()
  {
    if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Info,
    Properties.Resources.SearchPhaseOriginWarningDetail))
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
      // When declined, InitializeComponent never runs, so no view model is set and no event is
      // subscribed before Close.
      Close();
    }
  }

  private void Events_CloseAllModalWindowEvent(object sender, EventArgs e)
  {
    Close();
  }

  protected override void OnClosing(CancelEventArgs e)
  {
    // Also runs when the constructor's Close was reached, where the null view model makes this a
    // no-op.
    _viewModel?.Dispose();
    base.OnClosing(e);
    Events.CloseAllModalWindowEvent -= Events_CloseAllModalWindowEvent;
  }
}
