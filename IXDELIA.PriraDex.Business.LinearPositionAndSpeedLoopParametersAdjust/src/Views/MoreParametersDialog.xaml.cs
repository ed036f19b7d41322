/*
 * Code-behind for a dialog whose DataContext is an IWindowViewModel. It runs the view model's
 * OnLoaded once the dispatcher reaches Input priority, and closes itself when the view model
 * raises RequestToCloseWindowEvent. It disposes the view model as the window closes.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using System;
using System.Windows;
using System.Windows.Threading;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Views
{
    public partial class MoreParametersDialog
    {
        private readonly IWindowViewModel _viewModel;

        public MoreParametersDialog()
        {
            InitializeComponent();

            _viewModel = DataContext as IWindowViewModel;
            // If the DataContext is some other type, OnLoaded is not queued and the close event is
            // not subscribed.
            if (_viewModel is not null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => _viewModel.OnLoaded(null)));
                _viewModel.RequestToCloseWindowEvent += ViewModel_RequestToCloseWindowEvent;
            }
        }

        private void ViewModel_RequestToCloseWindowEvent(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The view model is disposed before base.OnClosing raises the Closing event.
            _viewModel?.Dispose();
            base.OnClosing(e);
        }
    }
}
