/*
 * A docked panel that lists the connected servos and keeps the list in step with ConnectEvent. It
 * adds servos whose connection succeeded and removes those that report a broken connection.
 * SelectedIndex is both published and received through SelectedServoChangedEvent, and each change
 * also republishes the current page authority. RemoveCurrentServo asks for confirmation, runs the
 * disconnect composite command, and disposes the servo. It sets a flag so that the resulting
 * broken-connection report does not prompt the user. CultureName follows LocalizedEvent.
 */
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class DeviceViewModel : BindableBase, IAnchorableViewModel
    {
        #region Private Fields

        private readonly IContainerProvider _containerProvider;
        private readonly IEventAggregator _eventAggregator;
        private ILocalizationManager _localizationManager;

        /// <summary>
        /// Set by RemoveCurrentServo just before disconnecting. The next unsuccessful ConnectEvent
        /// for a listed servo reads it and resets it, whatever that servo's status is.
        /// </summary>
        bool _isUserDisconnectFromServo;

        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private InteractionRequest<INotification> _popupInteractionRequest = new InteractionRequest<INotification>();

        #endregion Private Fields

        private string _cultureName;
        /// <summary>
        /// -1 means no servo is selected.
        /// </summary>
        private int _selectedIndex = -1;

        #region Public Properties
        public int SelectedIndex

        {
            get { return _selectedIndex; }
            set
            {
                // Events are published only on a real change. Because this class also subscribes
                // to SelectedServoChangedEvent, receiving back the value it just published makes
                // SetProperty return false, which ends the echo.
                if (SetProperty(ref _selectedIndex, value))
                {
                    _eventAggregator.GetEvent<SelectedServoChangedEvent>().Publish(value);
                    // With a selection, both AuthenticatedForAdvanceEvent and AuthenticatedEvent
                    // carry the global authority. With no selection, only AuthenticatedEvent is
                    // published.
                    if (value >= 0)
                    {
                        _eventAggregator.GetEvent<AuthenticatedForAdvanceEvent>().Publish((int)GlobalVariables.CurrentPageAuthority);
                        _eventAggregator.GetEvent<AuthenticatedEvent>().Publish((int)GlobalVariables.CurrentPageAuthority);
                    }
                    else
                        _eventAggregator.GetEvent<AuthenticatedEvent>().Publish((int)GlobalVariables.CurrentPageAuthority);
                }
            }
        }

        public string CultureName
        {
            get => _cultureName;
            set => SetProperty(ref _cultureName, value);
        }

        public bool CanAutoHide { get; } = true;
        public ICommand RemoveCurrentServoCommand { get; }
        public ObservableCollection<IServo> Servos { get; private set; } = new ObservableCollection<IServo>();

        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;

        public string TitleKey { get; }
        public IInteractionRequest PopupInteractionRequest => _popupInteractionRequest;
        public bool CanHide { get; }
        public bool IsVisible { get; } = true;

        public event EventHandler OnToggleVisibleEvent;

        #endregion Public Properties

        #region DataGridInfo
        private string _structureNo;
        public string StructureNo
        {
            get => _structureNo;
            set => SetProperty(ref _structureNo, value);
        }


        private string _encoderType;
        public string EncoderType
        {
            get => _encoderType;
            set => SetProperty(ref _encoderType, value);
        }
        #endregion

        public DeviceViewModel(IContainerProvider containerProvider, IEventAggregator eventAggregator)
        {
            _containerProvider = containerProvider;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();

            RemoveCurrentServoCommand = new DelegateCommand<IServo>(RemoveCurrentServo);
            TitleKey = "Device";

            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(OnLocalized);

            // Index changes published elsewhere are mirrored into SelectedIndex and republished
            // only if they differ.
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(index =>
            {
                SelectedIndex = index;
            });
            CultureName = _localizationManager.CurrentLanguage;
        }

        private void OnLocalized(LocalizedEventArgs args)
        {
            CultureName = args.CultureName;
        }

        #region Private Methods

        /// <summary>
        /// Disconnects the given servo after the user confirms.
        /// </summary>
        /// <param name="servo">Servo.</param>
        private void RemoveCurrentServo(IServo servo)
        {
            try
            {
                // A servo that is sampling cannot be disconnected; the user is told and nothing
                // else happens.
                if (servo.IsSampling)
                {
                    _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("ServoIsSamplingWhenTryToDisconnect") });
                    return;
                }

                var confirmation = new Confirmation
                {
                    Content = string.Format(_localizationManager.GetString("AreYouSureToDisconnectFromServo"), servo.Name),
                    Title = _localizationManager.GetString(TitleKey)
                };
                // Confirmed is read straight after Raise, so the view has to answer the
                // confirmation before Raise returns.
                _interactionRequest.Raise(confirmation);
                if (!confirmation.Confirmed)
                {
                    return;
                }

                // Set before the disconnect command runs, so that a following unsuccessful
                // ConnectEvent for this servo is treated as user-initiated and shows no prompt.
                _isUserDisconnectFromServo = true;
                _containerProvider.Resolve<OnDisconnectingCompositeCommand>().Execute(servo);
                // The servo is disposed only after the disconnect command's handlers have run.
                servo.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void OnConnected(ConnectEventArgs args)
        {
            // List changes run on the UI dispatcher because Servos is a bound collection. Without
            // a current Application, the event is ignored.
            Application.Current?.Dispatcher.InvokeAsync(async () =>
            {
                // A servo is added only once, even if its success event arrives again.
                if (args.Successful && !Servos.Contains(args.ConnectedServo))
                {
                    Servos.Add(args.ConnectedServo);
                }
                else if (!args.Successful && Servos.Contains(args.ConnectedServo))
                {
                    var servoName = args.ConnectedServo.Name;
                    // Only a Broken status removes the servo; other unsuccessful reports leave it
                    // listed.
                    if (args.ConnectedServo.Status == ServoStatus.Broken)
                    {
                        Servos.Remove(args.ConnectedServo);
                        if (!_isUserDisconnectFromServo)
                        {
                            var confirmation = new Confirmation
                            {
                                Content = string.Format(_localizationManager.GetString("ConnectionBrokenTip"), servoName),
                                Title = _localizationManager.GetString(TitleKey)
                            };
                            _interactionRequest.Raise(confirmation);
                            if (confirmation.Confirmed)
                            {
                                // Confirming the broken-connection prompt raises the popup request
                                // with no notification, for the view to act on.
                                _popupInteractionRequest.Raise(null);
                            }
                        }
                    }
                    _isUserDisconnectFromServo = false;
                }
                // When exactly one servo is listed, it becomes selected. For example, adding the
                // first servo moves the index from -1 to 0. Other counts leave the index
                // unchanged.
                SelectedIndex = Servos.Count == 1 ? 0 : SelectedIndex;
            });
        }

        public void ToggleMonitorTask(bool shouldMonitor)
        {
        }

        public string TitleKeyParam { get; set; }
        #endregion Private Methods
    }
}
