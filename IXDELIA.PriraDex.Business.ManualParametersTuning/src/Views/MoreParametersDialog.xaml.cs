/*
 * Code-behind for a dialog window whose lifetime is tied to an IWindowViewModel taken from its
 * DataContext. When the cast succeeds, the view model's OnLoaded is queued on the dispatcher and
 * its close request closes the window. Closing then disposes the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.Views
{
    /// <summary>
    /// Interaction logic for MoreParametersDialog.xaml
    /// </summary>
    public partial class MoreParametersDialog : Window
    {
        private readonly IWindowViewModel _viewModel;

        public MoreParametersDialog()
        {
            InitializeComponent();

            _viewModel = DataContext as IWindowViewModel;

            if (_viewModel != null)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    _viewModel.OnLoaded(null);
                }));

                _viewModel.RequestToCloseWindowEvent += ViewModel_RequestToCloseWindowEvent;
            }
        }

        private void ViewModel_RequestToCloseWindowEvent(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The view model is disposed before the base method raises the Closing event.
            _viewModel?.Dispose();
            base.OnClosing(e);
        }
    }
}
