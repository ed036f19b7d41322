/*
 * Backs a tuning ribbon tab whose three commands either publish a request event or run a checked
 * flow that opens the tuningless or auto-parameter window through its own interaction request.
 * Event subscriptions made in the constructor keep _servo, _authority, CultureName and
 * LoadInertiaID current as servos connect, are selected or the user is authenticated. Both window
 * flows first consult the mutex container, then re-read the current servo and show a description.
 * They may then read device registers and offer to write a tuning mode before opening. GetCurAxis
 * picks the axis that multi-axis servos are read and written through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using Prism.Commands;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Tune.Views;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Infrastructure.Extensions;

namespace IXDELIA.PriraDex.Tune.ViewModels
{
    public class TuneRibbonViewModel : RibbonTabItemViewModel
    {
        /// <summary>
        /// Servo the handlers and flows act on. Connection, selection and each window command
        /// replace it, and it stays null until one of these sets it.
        /// </summary>
        private IServo _servo;
        /// <summary>
        /// Starts true, so the tuningless command is enabled until something clears
        /// CanOpenTuneLess.
        /// </summary>
        private bool _canOpenTuneLess = true;
        private string _CultureName;
        private Authority _authority;
        /// <summary>
        /// Key string that defaults to the non-linear variant and switches to the _Liner variant
        /// whenever a handler sees a linear motor type.
        /// </summary>
        private string _loadInertiaID = "Advance_LoadInertiaID";

        public string LoadInertiaID
        {
            get { return this._loadInertiaID; }
            set { this.SetProperty(ref this._loadInertiaID, value); }
        }

        public bool CanOpenTuneLess
        {
            get { return _canOpenTuneLess; }
            // OpenTuninglessCommand observes this property, so each change makes that command
            // re-evaluate whether it can execute.
            set { SetProperty(ref _canOpenTuneLess, value); }
        }
        /// <summary>
        /// Each command raises its own request with a null notification to open its window. These
        /// are separate from the base _interactionRequest, which carries the messages and
        /// confirmations.
        /// </summary>
        public IInteractionRequest InteractionRequestTuningless => _interactionRequestTuningless;
        public IInteractionRequest InteractionRequestAutoPara => _interactionRequestAutoPara;

        public string CultureName
        {
            get { return _CultureName; }
            set { SetProperty(ref _CultureName, value); }
        }

        private InteractionRequest<INotification> _interactionRequestTuningless = new InteractionRequest<INotification>();
        private InteractionRequest<INotification> _interactionRequestAutoPara = new InteractionRequest<INotification>();

        public TuneRibbonViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            OpenTuninglessCommand = new DelegateCommand(OpenTuninglessWindow).ObservesCanExecute(() => CanOpenTuneLess);
            OpenAutoParaCommand = new DelegateCommand(OpenAutoParaWindow);
            OpenLoadInertiaIDCommand = new DelegateCommand(OpenLoadInertiaIDWindow);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(OnAuthority);
            // Besides storing the authority, this recomputes LoadInertiaID from whatever _servo
            // holds at the time the event arrives.
            _eventAggregator.GetEvent<AuthenticatedForAdvanceEvent>().Subscribe(param =>
            {
                _authority = (Authority)param;
                LoadInertiaID = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner" : "Advance_LoadInertiaID";
            });
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(OnSelectedServoChanged);
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(s => CultureName = s.CultureName);
        }

        /// <summary>
        /// The argument indexes the container's List&lt;IServo&gt;. Negative values are ignored and
        /// leave _servo and LoadInertiaID unchanged. For example, 2 picks the third servo and
        /// updates LoadInertiaID for its motor type.
        /// </summary>
        private void OnSelectedServoChanged(int obj)
        {
            if (obj < 0)
            {
                return;
            }
            _servo = _containerProvider.Resolve<List<IServo>>()[obj];
            var no = _servo.ServoNumber;
            LoadInertiaID = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner" : "Advance_LoadInertiaID";
        }


        /// <summary>
        /// Casts the raw integer to Authority with no range check.
        /// </summary>
        private void OnAuthority(int value)
        {
            _authority = (Authority)value;
        }

        /// <summary>
        /// Adopts the connected servo only when it equals the current one or when no servo is held
        /// yet, so a connection of a different servo is ignored. When the servo is adopted,
        /// LoadInertiaID is refreshed.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo) || _servo == null)
            {
                _servo = args.ConnectedServo;
                LoadInertiaID = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner" : "Advance_LoadInertiaID";
            }

        }

        public ICommand OpenTuninglessCommand { get; }
        public ICommand OpenAutoParaCommand { get; }
        public ICommand OpenLoadInertiaIDCommand { get; }

        /// <summary>
        /// Last axis found by GetCurAxis. The multi-axis register reads and writes pass it as their
        /// target.
        /// </summary>
        public IAxis CurAxis { get; set; }

        /// <summary>
        /// With more than one motor it takes the first motor marked Selected, and with exactly one
        /// it takes that motor. With no servo, no motors or no selected motor, CurAxis keeps its
        /// previous value, which may be null. Count() enumerates Motors on each call.
        /// </summary>
        private IAxis GetCurAxis()
        {
            if (_servo != null && _servo.Motors.Count() > 1)
            {
                var motor = _servo.Motors.FirstOrDefault(s => s.Selected);
                if (motor != null)
                {
                    CurAxis = motor.AxisInfo;
                }
            }
            else if (_servo != null && _servo.Motors.Count() == 1)
            {
                CurAxis = _servo.Motors.First().AxisInfo;
            }
            return CurAxis;
        }
        /// <summary>
        /// Only publishes a request for whichever subscriber handles it; no servo or mutex check
        /// happens here.
        /// </summary>
        private void OpenLoadInertiaIDWindow()
        {
            _eventAggregator.GetEvent<RequestLoadInertiaEvent>().Publish();
        }

        /// <summary>
        /// Async void command handler, so the outer catch is where its exceptions end up. They are
        /// logged and not rethrown.
        /// </summary>
        private async void OpenAutoParaWindow()
        {

            try
            {
                // When Item1 is false, MutexPopup shows Item2's entries as localized names and the
                // flow stops before touching the servo.
                var mutexResult = Utility.Mutex.MutexContainer.CanRaise(typeof(AutoPara));
                if (!mutexResult.Item1)
                {
                    MutexPopup(mutexResult);
                    return;
                }

                // Re-reads the current servo on each run rather than relying on the
                // event-maintained field, and overwrites that field.
                _servo =
                           _containerProvider.Resolve<ServoProvider>().GetCurrentServo();

                // The description is raised before any device check, so it appears even when a
                // later check stops the flow.
                _interactionRequest.Raise(new Notification
                {

                    Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title"),
                    Content = _localizationManager.GetString("Tuning_OnlinePara_Auto_Description")
                });

                // With no servo, or with status NONE or 走时, every register check is skipped and
                // the window opens directly.
                if (_servo != null && _servo.Status != ServoStatus.NONE && _servo.Status != ServoStatus.走时)
                {
                    if (!_servo.SupportMultiAxies)
                    {
                        // An odd value in register 5138 stops the flow with Notice1. For example,
                        // 4 passes and 5 stops.
                        if (await _servo.ReadAsync(5138u) % 2 != 0)
                        {
                            _interactionRequest.Raise(new Notification
                            {

                                Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title"),
                                Content = _localizationManager.GetString("Tuning_OnlinePara_Auto_Notice1")
                            });
                            return;
                        }
                        // Only mode 2 or 3 passes. Any other value asks for confirmation and
                        // writes 3 if confirmed, then returns without opening the window either
                        // way, so the command has to be run again.
                        var tuneMode = await _servo.ReadAsync(5149u);
                        if (tuneMode != 2 && tuneMode != 3)
                        {
                            var confirmation = new Confirmation
                            {
                                Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title"),
                                Content = _localizationManager.GetString("Tuning_OnlinePara_Auto_Notice2")
                            };
                            _interactionRequest.Raise(confirmation);
                            // Confirmed is read right after Raise, so the write happens only if
                            // the request's handler set it before Raise returned.
                            if (confirmation.Confirmed)
                            {
                                await _servo.WriteAsync(5149u, 3);
                            }

                            return;
                        }
                    }

                    else
                    {
                        // Refreshes CurAxis so the axis-scoped read and write below target the
                        // selected motor's axis. If none is found, the previous axis, or null, is
                        // passed.
                        GetCurAxis();
                        if (await _servo.MultiAxisProvider.ReadAsync(5138u, CurAxis) % 2 != 0)
                        {
                            _interactionRequest.Raise(new Notification
                            {

                                Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title"),
                                Content = _localizationManager.GetString("Tuning_OnlinePara_Auto_Notice1")
                            });
                            return;
                        }
                        var tuneMode = await _servo.MultiAxisProvider.ReadAsync(5149u, CurAxis);
                        if (tuneMode != 2 && tuneMode != 3)
                        {
                            var confirmation = new Confirmation
                            {
                                Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title"),
                                Content = _localizationManager.GetString("Tuning_OnlinePara_Auto_Notice2")
                            };
                            _interactionRequest.Raise(confirmation);
                            if (confirmation.Confirmed)
                            {
                                await _servo.MultiAxisProvider.WriteAsync(5149u, 3, CurAxis);
                            }

                            return;
                        }
                    }
                }

                // Reached only after the checks pass or are skipped. It publishes
                // CloseOnlineManualParaEvent before raising the auto-parameter request.
                _eventAggregator.GetEvent<CloseOnlineManualParaEvent>().Publish();
                _interactionRequestAutoPara.Raise(null);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed on navigate to OnlinePara_Auto.");
            }
        }

        /// <summary>
        /// Same shape as OpenAutoParaWindow, but the register 5138 check runs before the status
        /// check and the accepted mode is 1. Exceptions are logged by the outer catch.
        /// </summary>
        private async void OpenTuninglessWindow()
        {
            try
            {
                var mutexResult = Utility.Mutex.MutexContainer.CanRaise(typeof(Tuningless));
                if (!mutexResult.Item1)
                {
                    MutexPopup(mutexResult);
                    return;
                }

                _servo =
                           _containerProvider.Resolve<ServoProvider>().GetCurrentServo();

                _interactionRequest.Raise(new Notification
                {

                    Title = _localizationManager.GetString("Tuning_Tuningless"),
                    Content = _localizationManager.GetString("Tuning_Tuningless_Description")
                });
                // Computed before the 5138 read because the multi-axis branch passes CurAxis to
                // it, and the later mode check reuses it.
                CurAxis = GetCurAxis();
            
                if (!_servo.SupportMultiAxies)
                {
                    // An odd 5138 value stops the flow with Notice2 whatever the servo status is,
                    // because this check comes before the status test.
                    if (await _servo.ReadAsync(5138u) % 2 != 0)
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString("Tuning_Tuningless"),
                            Content = _localizationManager.GetString("Tuning_Tuningless_Notice2")
                        });
                        return;
                    }

                }
                else
                {
                    if (await _servo.MultiAxisProvider.ReadAsync(5138u, CurAxis) % 2 != 0)
                    {
                        _interactionRequest.Raise(new Notification
                        {

                            Title = _localizationManager.GetString("Tuning_Tuningless"),
                            Content = _localizationManager.GetString("Tuning_Tuningless_Notice2")
                        });
                        return;
                    }
                }
                
                // The mode is checked only when the servo has a status other than NONE and 走时;
                // otherwise the window opens directly.
                if (_servo != null && _servo.Status != ServoStatus.NONE && _servo.Status != ServoStatus.走时)
                {
                    // Any mode other than 1 asks to switch. Confirming writes 1 and declining just
                    // returns, and neither path opens the window in this run.
                    if (!await CheckIfCurrentTuningModeIsTuningLess())
                    {
                        var confirmation = new Confirmation
                        {

                            Title = _localizationManager.GetString("Tuning_Tuningless"),
                            Content = _localizationManager.GetString("Tuning_Tuningless_Notice3")
                        };
                        _interactionRequest.Raise(confirmation);
                        if (confirmation.Confirmed)
                        {
                            
                            // Write failures are caught here, so the user sees Notice4 and the
                            // error is logged under its own message rather than the generic
                            // navigation one.
                            try
                            {
                                if (!_servo.SupportMultiAxies)
                                {
                                    await _servo.WriteAsync(5149u, 1);
                                    return;
                                }
                                else
                                {
                                    await _servo.MultiAxisProvider.WriteAsync(5149u, 1, CurAxis);
                                    return;
                                }
                             

                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, "Enter tuningless mode failed.");
                                _interactionRequest.Raise(new Notification
                                {

                                    Title = _localizationManager.GetString("Tuning_Tuningless"),
                                    Content = _localizationManager.GetString("Tuning_Tuningless_Notice4")
                                });
                                return;
                            }
                        }
                        return;
                    }
                }

                _eventAggregator.GetEvent<CloseOnlineManualParaEvent>().Publish();
                _interactionRequestTuningless.Raise(null);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed on navigate to Tuningless.");
            }
        }

        /// <summary>
        /// Reads register 5149 through CurAxis on multi-axis servos, so callers set CurAxis first.
        /// It returns true only for the value 1.
        /// </summary>
        private async Task<bool> CheckIfCurrentTuningModeIsTuningLess()
        {
            int localTuningMode;
            if (_servo.SupportMultiAxies)
            {
                localTuningMode = await _servo.MultiAxisProvider.ReadAsync(5149u, CurAxis);
            }
            else
            {
                localTuningMode = await _servo.ReadAsync(5149u);
            }
            return localTuningMode == 1;
        }

        /// <summary>
        /// Joins the localized names of Item2's keys with 、 and then appends the single or multi
        /// warning, chosen by the list count. For example, keys A and B give the localized A, 、,
        /// the localized B, and then the Mutex_Multi_Warning text.
        /// </summary>
        private void MutexPopup(Tuple<bool, List<string>> mutexResult)
        {
            var builder = new StringBuilder();
            mutexResult.Item2.ForEach(s => builder.Append(_localizationManager.GetString(s) + "、"));
            // Drops the separator that was appended after the last name.
            builder.Remove(builder.ToString().LastIndexOf('、'), 1);
            if (mutexResult.Item2.Count == 1)
            {
                builder.Append(_localizationManager.GetString("Mutex_Single_Warning"));
            }
            else
            {
                builder.Append(_localizationManager.GetString("Mutex_Multi_Warning"));
            }

            _interactionRequest.Raise(new Notification
            {
                Title = _localizationManager.GetString("Warning"),
                Content = builder.ToString()
            });
        }
    }
}
