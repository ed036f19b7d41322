/*
 * Ribbon-tab view model that turns alarm events into pop-up notices and keeps, per servo name,
 * whether such notices may be shown. EnableAlarmTipEvent writes that per-servo flag,
 * AlarmTipSettingsQueryEvent reads it back for other pages, and AlarmEvent is handled by
 * PopupAlarm. PopupAlarm raises a confirmation through InteractionRequest on the UI dispatcher.
 * Confirming a notice selects the servo that raised it and navigates ContentRegion to AlarmsView,
 * passing either the alarm event or the affected axis.
 */
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Events;
using IXDELIA.PriraDex.Models.Events;

namespace IXDELIA.PriraDex.Alarms.ViewModels
{
    public class AlarmsRibbonViewModel : RibbonTabItemViewModel
    {
        private readonly ILocalizationManager _localizationManager;

        public IInteractionRequest InteractionRequest => _interactionRequest;

        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        /// <summary>
        /// Keyed by servo name; a missing name means notices are allowed, so every servo starts
        /// with tips on.
        /// </summary>
        private Dictionary<string, bool> _allowShowAlarmTipRecord = new Dictionary<string, bool>();
        private Dictionary<IAxis, AlarmParameter> alarmKeyValuePairs = new Dictionary<IAxis, AlarmParameter>();

        public AlarmsRibbonViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();

            _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmEvent>().Subscribe(PopupAlarm);
            _containerProvider.Resolve<IEventAggregator>().GetEvent<EnableAlarmTipEvent>().Subscribe(SetAlarmMessageBoxVisibility);
            _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmTipSettingsQueryEvent>().Subscribe(QueryAlarmTipSettings);
        }

        /// <summary>
        /// Example: with no entry for a servo the answer is true; after an EnableAlarmTip of false
        /// for its name, it is false.
        /// </summary>
        private void QueryAlarmTipSettings(AlarmTipSettingsQueryEventArgs args) => args.ShowAlarmTip = !_allowShowAlarmTipRecord.ContainsKey(args.Servo.Name) || _allowShowAlarmTipRecord[args.Servo.Name];

        private string GetHexString(int val)
        {
            // Uppercase hex padded to at least two digits: 10 gives "0A", and 300 gives "12C" with
            // no truncation.
            var tmp = Convert.ToString(val, 16).ToUpper();
            return tmp.PadLeft(2, '0');
        }

        private async void PopupAlarm(AlarmEventArgs args)
        {
            var servo = args.Servo;
            // Notices are suppressed only when the servo in args has an explicit false entry; the
            // check uses the servo that raised the alarm, not the currently selected one.
            if (servo == null || _allowShowAlarmTipRecord.ContainsKey(servo.Name) && !_allowShowAlarmTipRecord[servo.Name]) return;
            // A single-axis servo produces at most one notice per event, and an AlarmID of 0
            // produces none.
            if (!servo.SupportMultiAxies)
            {
                try
                {
                    if (args.AlarmID != 0)
                    {
                        // Single throws when the ID matches no alarm or more than one, and the
                        // catch below then shows the "Alarms_NoSuchAlarm" notice instead.
                        var alarm = args.Servo.AlarmParameters.Single(p => p.Id == args.AlarmID);
                        var confirmation = new Confirmation
                        {
                            Title = $"{_localizationManager.GetString("Alarms")} - {args.Servo.Name}",
                            Content = $"A.{GetHexString(alarm.Id)} {_localizationManager.GetString(alarm.Name)}"
                        };

                        // The dialog is raised on the dispatcher thread; when there is no running
                        // Application, nothing is shown.
                        if (Application.Current != null) await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            _interactionRequest.Raise(confirmation, (callback) =>
                            {
                                new InteractionCallbackWrapper(() =>
                                {
                                    if (confirmation.Confirmed)
                                    {
                                        // IndexOf gives the servo's position in the container's
                                        // servo list, or -1 if the servo is not in that list.
                                        _eventAggregator.GetEvent<SelectedServoChangedEvent>().Publish(_containerProvider.Resolve<List<IServo>>().IndexOf(args.Servo));
                                        // The whole alarm event goes to AlarmsView under
                                        // "CurrentAlarm".
                                        var parameters = new NavigationParameters { { "CurrentAlarm", args } };
                                        _regionManager.RequestNavigate("ContentRegion", nameof(Views.AlarmsView), parameters);
                                    }
                                }, args.Servo).Execute(callback);
                            });
                        });
                    }
                }
                catch
                {
                    // Invoke runs synchronously, and any exception from the try block, not only a
                    // missing alarm, leads to this notice.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString("Alarms") + " - " + args.Servo.Name, Content = _localizationManager.GetString("Alarms_NoSuchAlarm") });
                    });
                }
                return;
            }

            // Walks the motors from the highest axis number down and raises a notice only for a
            // motor whose AxisInfo equals the alarm's. If several motors match, each gets its own
            // notice, awaited in turn.
            foreach (var axis in servo.Motors.OrderByDescending(s => s.AxisNumber))
            {
                try
                {
                    if (axis.AxisInfo == args.Axis.AxisInfo && args.AlarmID != 0)
                    {
                        var alarm = args.Servo.AlarmParameters.Single(p => p.Id == args.AlarmID);
                        var confirmation = new Confirmation
                        {
                            Title = $"{_localizationManager.GetString("Alarms")} - {args.Servo.Name}",
                            Content = $"#{args.Axis.AxisNumber + 1} - A.{GetHexString(alarm.Id)} {_localizationManager.GetString(alarm.Name)}"
                        };

                        if (Application.Current != null) await Application.Current.Dispatcher.InvokeAsync(() =>
                        {                            
                            _interactionRequest.Raise(confirmation, (callback) =>
                            {
                                new InteractionCallbackWrapper(() =>
                                {
                                    if (confirmation.Confirmed)
                                    {
                                        _eventAggregator.GetEvent<SelectedServoChangedEvent>().Publish(_containerProvider.Resolve<List<IServo>>().IndexOf(args.Servo));
                                        // Here AlarmsView receives only the affected axis under
                                        // "AxisInfo", not the alarm event.
                                        var parameters = new NavigationParameters { { "AxisInfo", args.Axis.AxisInfo } };
                                        _regionManager.RequestNavigate("ContentRegion", nameof(Views.AlarmsView), parameters);
                                    }
                                }, args.Servo).Execute(callback);
                            });
                        });
                    }
                }
                catch
                {
                    // Same fallback as in the single-axis case, raised for each motor whose pass
                    // through the try block throws.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString("Alarms") + " - " + args.Servo.Name, Content = _localizationManager.GetString("Alarms_NoSuchAlarm") });
                    });
                }
            }
        }

        private void SetAlarmMessageBoxVisibility(EnableAlarmTipEventArgs args)
        {
            // Adds the entry or overwrites it, so the latest event for a servo name wins.
            if (_allowShowAlarmTipRecord.Keys.Contains(args.ServoName))
            {
                _allowShowAlarmTipRecord[args.ServoName] = args.EnableAlarmTip;
                return;
            }
            _allowShowAlarmTipRecord.Add(args.ServoName, args.EnableAlarmTip);
        }
    }
}
