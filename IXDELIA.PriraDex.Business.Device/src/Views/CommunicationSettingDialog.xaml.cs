/*
 * Code-behind for the communication settings dialog that links its radio buttons to the view
 * model's communication type and closes the window when the view model asks. The constructor takes
 * the view model from the DataContext, subscribes to its close request, queues its OnLoaded call,
 * and checks the radio button that matches the stored type. Each radio click writes its type back
 * into the model. On closing, the handler is detached and the view model disposed, and OnClosed
 * then stops any search.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Device.Enumerations;
using IXDELIA.PriraDex.Business.Device.ViewModels;

namespace IXDELIA.PriraDex.Business.Device.Views
{
    /// <summary>
    ///     CommunicationSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicationSettingDialog
    {
        #region Field

        private readonly CommunicationSettingViewModel _viewModel;

        #endregion

        #region  Constructor

        public CommunicationSettingDialog()
        {
            InitializeComponent();

            // The view model comes from the DataContext set in XAML, so this must follow
            // InitializeComponent; if it is absent or of another type, no handler or radio
            // selection is set up.
            _viewModel = DataContext as CommunicationSettingViewModel;
            if (_viewModel != null)
            {
                _viewModel.RequestToCloseWindowEvent += ViewModel_RequestToCloseWindowEvent;

                // Queued at Input priority so OnLoaded runs after the constructor has returned
                // rather than during construction; null is passed as its argument.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { _viewModel?.OnLoaded(null); }));

                // Mock leaves every radio button unchecked; a value outside the enumeration throws
                // from the constructor.
                switch (_viewModel.Model.CommunicationType)
                {
                    case CommunicationType.Mock:
                        break;
                    case CommunicationType.Serial:
                        SerialRadioButton.IsChecked = true;
                        break;
                    case CommunicationType.Usb:
                        UsbRadioButton.IsChecked = true;
                        break;
                    case CommunicationType.EtherCat:
                        EtherCatRadioButton.IsChecked = true;
                        break;
                    case CommunicationType.Offline:
                        OfflineRadioButton.IsChecked = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            Loaded += CommunicationSettingDialog_Loaded;
        }

        #endregion

        #region Overrides of Window

        protected override void OnClosed(EventArgs e)
        {
            // WPF raises OnClosing before OnClosed, so this runs after the view model's Dispose;
            // this method's name is passed as the argument.
            _viewModel.StopSearching($"{nameof(OnClosed)}");
            base.OnClosed(e);
        }

        #endregion

        #region Event Handler

        //for draw layout
        private void CommunicationSettingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces a redraw and a synchronous layout pass once the window has loaded.
            InvalidateVisual();
            UpdateLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_viewModel != null)
            {
                // Unsubscribing before Dispose stops the view model from calling back into this
                // window once it is disposed.
                _viewModel.RequestToCloseWindowEvent -= ViewModel_RequestToCloseWindowEvent;
                _viewModel.Dispose();
            }

            base.OnClosing(e);
        }

        private void EtherCatRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so it is compared with true; only a click that leaves
            // the button checked changes the type.
            if (EtherCatRadioButton.IsChecked == true)
            {
                _viewModel.Model.CommunicationType = CommunicationType.EtherCat;
            }
        }

        private void OfflineRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (OfflineRadioButton.IsChecked == true)
            {
                _viewModel.Model.CommunicationType = CommunicationType.Offline;
            }
        }

        private void Row_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row runs the connect command with the mouse event arguments as its
            // parameter.
            _viewModel.ConnectCommand.Execute(e);
        }

        private void SerialRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SerialRadioButton.IsChecked == true)
            {
                _viewModel.Model.CommunicationType = CommunicationType.Serial;
            }
        }

        private void UsbRadioButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (UsbRadioButton.IsChecked == true)
            {
                _viewModel.Model.CommunicationType = CommunicationType.Usb;
            }
        }

        private void ViewModel_RequestToCloseWindowEvent(object sender, EventArgs e)
        {
            // Hiding first removes the window from view before Close runs OnClosing and OnClosed.
            Hide();
            Close();
        }

        #endregion
    }
}
