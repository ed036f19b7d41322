/*
 * Shows the current alarm, the last ten history alarms and the full alarm list for a servo, or for
 * one axis of a multi-axis servo. Alarm events, connect events, navigation and the two clear
 * commands all end in refreshes. Each refresh maps alarm ids read from the drive to entries of the
 * servo's alarm parameter list and fills the bound collections on the UI dispatcher. On multi-axis
 * servos, reads and writes go through MultiAxisProvider with CurAxis, which OnNavigatedTo takes
 * from the "AxisInfo" navigation parameter. OnClosing removes the event subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using Prism.Regions;
using IXDELIA.PriraDex.Models.DataModels;
using Prism.Ioc;
using System.Reflection;
using IXDELIA.PriraDex.Models.Connection;
using Prism.Mvvm;
using Prism.Events;
using Prism.Commands;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Models.Device;
using System.Timers;
using IXDELIA.Controls;

namespace IXDELIA.PriraDex.Alarms.ViewModels
{
    public class AlarmsViewModel : DocumentViewModel, INavigationAware
    {
        /// <summary>
        /// Holds at most one entry after each refresh: the parameter entry whose Id matches the
        /// current alarm id, or nothing if no entry matches.
        /// </summary>
        public ObservableCollection<AlarmParameter> CurrentAlarms { get; private set; } = new ObservableCollection<AlarmParameter>();
        /// <summary>
        /// Filled from ten alarm ids read from the drive; ids with no matching parameter entry are
        /// skipped.
        /// </summary>
        public ObservableCollection<AlarmParameter> AlarmsHistory { get; private set; } = new ObservableCollection<AlarmParameter>();
        /// <summary>
        /// Every alarm definition the servo knows; it is shown instead of the history when
        /// ToShowAllAlarms is true.
        /// </summary>
        public ObservableCollection<AlarmParameter> TotalAlarms { get; private set; } = new ObservableCollection<AlarmParameter>();

        public ICommand ClearCurrentCommand { get; }
        public ICommand ClearHistoryCommand { get; }

        private IServo _servo;
        private bool _toShowAllAlarms;
        /// <summary>
        /// Starts true, then OnNavigatedTo overwrites it with the answer to the tip-settings query.
        /// </summary>
        private bool _showAlarmWindow = true;
        private bool initAxisInfo = true;
        private Visibility _historyAlarmsVisibility;
        private Visibility _ifDebugVisibility;
        private string _clearCurAlarmTip;
        /// <summary>
        /// These tip texts are localized once in the constructor, so they keep the language that
        /// was active at that time.
        /// </summary>
        private readonly String _clearSuccessTip;
        private readonly String _clearFailedTip;
        private IAxis lastAxisInfo;
        private Visibility _allAlarmsVisibility = Visibility.Collapsed;
        public string ClearCurAlarmTip
        {
            get => _clearCurAlarmTip;
            set => SetProperty(ref _clearCurAlarmTip, value);
        }
        public bool ShowAlarmWindow
        {
            get => _showAlarmWindow;
            // The result of SetProperty is ignored, so every assignment publishes
            // EnableAlarmTipEvent with the servo name and the flag, even when the value is
            // unchanged.
            set
            {
                SetProperty(ref _showAlarmWindow, value);
                _containerProvider.Resolve<IEventAggregator>().GetEvent<EnableAlarmTipEvent>().Publish(new EnableAlarmTipEventArgs(_servo.Name, _showAlarmWindow));
            }
        }
        public bool ToShowAllAlarms
        {
            get => _toShowAllAlarms;
            set
            {
                SetProperty(ref _toShowAllAlarms, value);
                // Keeps the all-alarms and history panels mutually exclusive: after each set,
                // exactly one of the two is Visible.
                if (value)
                {
                    AllAlarmsVisibility = Visibility.Visible;
                    HistoryAlarmsVisibility = Visibility.Collapsed;
                }
                else
                {
                    HistoryAlarmsVisibility = Visibility.Visible;
                    AllAlarmsVisibility = Visibility.Collapsed;
                }
            }
        }
        public Visibility AllAlarmsVisibility
        {
            get => _allAlarmsVisibility;
            set => SetProperty(ref _allAlarmsVisibility, value);
        }

        public Visibility HistoryAlarmsVisibility
        {
            get => _historyAlarmsVisibility;
            set => SetProperty(ref _historyAlarmsVisibility, value);
        }
        public Visibility IfDebugVisibility
        {
            get => _ifDebugVisibility;
            set => SetProperty(ref _ifDebugVisibility, value);
        }

        public AlarmsViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmEvent>().Subscribe(UpdateCurrentAlarm);
            // The servo that is current at construction stays bound to this view model;
            // IsNavigationTarget rejects navigation once a different servo is current.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            TitleKey = "Alarms_Display";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.Alarms;
            ClearCurrentCommand = new DelegateCommand(ClearCurrent);
            ClearHistoryCommand = new DelegateCommand(ClearHistory);
            _clearSuccessTip = _localizationManager.GetString("Alarms_Display_ClearAlarmsSuccess");
            _clearFailedTip = _localizationManager.GetString("Alarms_Display_ClearAlarmsFailed");
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);



            IfDebugVisibility = Visibility.Collapsed;

        }

        private void OnConnect(ConnectEventArgs args)
        {
            // The match is made by Equals, and the reference is then replaced with the connected
            // instance, so later reads and writes use the object from the connect event.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }
        /// <summary>
        /// Writes 1 to address 4130, then reads the current alarm id back. A result of 0 shows the
        /// success tip and any other id shows the failed tip. Example: a read of 0 reports success
        /// and leaves CurrentAlarms holding an entry with Id 0 only if one exists.
        /// </summary>
        private async void ClearCurrent()
        {
            ClearCurAlarmTip = "";
            // Single-axis servos are addressed directly; multi-axis servos run the same write and
            // read through MultiAxisProvider for CurAxis.
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(4130, 1);
                var alarmID = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Alarm_CurrentAlarmCommand);
                ClearCurAlarmTip = (alarmID == 0) ? _clearSuccessTip : _clearFailedTip;
                RefreshCurrentAlarm(alarmID);
                // The tip stays visible for only 100 ms before it is blanked again.
                await Task.Delay(100);
                ClearCurAlarmTip = "";
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(4130, 1, CurAxis);
                var alarmID = await _servo.MultiAxisProvider.ReadAsync(_servo.ServoConfig.OldServoCommands.Alarm_CurrentAlarmCommand, CurAxis);
                ClearCurAlarmTip = (alarmID == 0) ? _clearSuccessTip : _clearFailedTip;
                RefreshCurrentAlarm(alarmID);
                await Task.Delay(100);
                ClearCurAlarmTip = "";
            }

            
        }


        /// <summary>
        /// Writes 1 to address 4129 on the servo or on CurAxis, then rereads the history after the
        /// awaited write completes.
        /// </summary>
        private async void ClearHistory()
        {
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteAsync(4129, 1);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(4129, 1, CurAxis);
            }
            
            RefreshHistoryAlarmsAsync();
        }
        private void RefreshAlarm(int alarmID, ObservableCollection<AlarmParameter> alarms)
        {
            // Alarm ids are looked up in the servo's parameter list; an id with no entry adds
            // nothing.
            AlarmParameter alarmParameter = _servo.AlarmParameters.Find((p) => p.Id == alarmID);
            if (alarmParameter != null)
            {
                // Time is set on the found entry itself before it is added: the servo's
                // AlarmDateTime as a long date and a long time in the current culture, joined by a
                // space.
                alarmParameter.Time = _servo.AlarmDateTime.ToLongDateString() + " " + _servo.AlarmDateTime.ToLongTimeString();
                alarms.Add(alarmParameter);
            }
        }
        private void RefreshCurrentAlarm(int alarmID)
        {
            // Collections bound to the view are changed through the UI dispatcher. If
            // Application.Current is null, nothing is queued, and the returned operation is never
            // awaited.
            _ = Application.Current?.Dispatcher.InvokeAsync(() =>
            {
                // Clearing first means each call replaces the shown alarm instead of adding to it.
                CurrentAlarms.Clear();
                RefreshAlarm(alarmID, CurrentAlarms);
            });
        }
        private void UpdateCurrentAlarm(AlarmEventArgs args)
        {
            // Single-axis servos take every alarm event of their own servo; multi-axis servos
            // refresh the current alarm only when the event's axis belongs to one of their motors.
            if (!_servo.SupportMultiAxies)
            {
                // The static Equals call means an event whose Servo is null or a different servo
                // is ignored.
                if (!Equals(args.Servo, _servo))
                    return;
                RefreshCurrentAlarm(args.AlarmID);
                RefreshHistoryAlarmsAsync();
                return;
            }
            // Each motor whose AxisInfo equals the event's axis triggers a refresh. The history is
            // reread after the loop whether or not any motor matched.
            foreach (IMotor item in _servo.Motors)
            {
                if (item.AxisInfo == args.Axis.AxisInfo)
                {
                    RefreshCurrentAlarm(args.AlarmID);
                }
            }
            RefreshHistoryAlarmsAsync();
        }
        private void RefreshHistoryAlarmsAsync()
        {
            // The list is cleared before the awaited read, so it stays empty while the read is
            // pending. The read always goes through MultiAxisProvider with CurAxis, for
            // single-axis servos too.
            _ = Application.Current?.Dispatcher.InvokeAsync(async () =>
            {
                AlarmsHistory.Clear();
                // Reads 10 consecutive values starting at the history start command and treats
                // each value as an alarm id.
                int[] array = (await _servo.MultiAxisProvider.ReadRangeAsync(_servo.ServoConfig.OldServoCommands.Alarm_HistoryAlarmsStartCommand, 10, CurAxis)).ToArray();
                foreach (int alarmID in array)
                {
                    RefreshAlarm(alarmID, AlarmsHistory);
                }
            });
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (!_servo.SupportMultiAxies)
            {
                // On a single-axis servo, the current alarm id comes from the servo object itself
                // rather than from a new drive read.
                RefreshCurrentAlarm(_servo.CurrentAlarmID);
                RefreshHistoryAlarmsAsync();
                RefreshTotalAlarmsAsync(TotalAlarms);
                // ShowAlarmTip is read back right after Publish, so a subscriber must fill it
                // during the publish call for the value to count. Assigning it to ShowAlarmWindow
                // then republishes the setting.
                AlarmTipSettingsQueryEventArgs eventArgs = new AlarmTipSettingsQueryEventArgs(_servo);
                _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmTipSettingsQueryEvent>().Publish(eventArgs);
                ShowAlarmWindow = eventArgs.ShowAlarmTip;
            }
            else
            {
                if (null != navigationContext)
                {
                    // MotorName is 1-based, so AxisNumber 0 gives "#1". First throws if no motor
                    // has that axis number. Without the parameter, the earlier CurAxis stays in
                    // use.
                    var curAxisInfo = navigationContext.Parameters.GetValue<IAxis>("AxisInfo");
                    if (null != curAxisInfo)
                    {
                        AxisNumber = curAxisInfo.AxisNumber;
                        MotorName = $"#{AxisNumber + 1}";
                        CurAxis = Servo.Motors.First(s => s.AxisNumber == curAxisInfo.AxisNumber).AxisInfo;
                    }
                }
                // Unlike the single-axis path, the current alarm id comes from CurAxis.
                RefreshCurrentAlarm(CurAxis.CurrentAlarmID);
                RefreshHistoryAlarmsAsync();
                RefreshTotalAlarmsAsync(TotalAlarms);
                AlarmTipSettingsQueryEventArgs eventArgs = new AlarmTipSettingsQueryEventArgs(_servo);
                _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmTipSettingsQueryEvent>().Publish(eventArgs);
                ShowAlarmWindow = eventArgs.ShowAlarmTip;
            }

        }

        /// <summary>
        /// Clears TotalAlarms, which every caller passes in, then copies in each entry of the
        /// servo's parameter list. It awaits nothing, so it finishes before it returns.
        /// </summary>
        private async void RefreshTotalAlarmsAsync(ObservableCollection<AlarmParameter> alarms)
        {
            TotalAlarms.Clear();
            foreach (AlarmParameter item in _servo.AlarmParameters)
            {
                alarms.Add(item);
            }
        }

        /// <summary>
        /// Decides whether this instance serves the navigation request. Example: a view model on
        /// axis 1 returns true for AxisInfo with AxisNumber 1 and false for AxisNumber 2. With no
        /// current servo it returns true; for a different servo it returns false.
        /// </summary>
        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var currentServo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            if (null == currentServo)
                return true;
            else if (!currentServo.Equals(_servo))
                return false;
            var curAxisInfo = navigationContext.Parameters.GetValue<IAxis>("AxisInfo");
            if (null != curAxisInfo)
            {
                if (curAxisInfo.AxisNumber == AxisNumber)
                    return true;
                else
                    return false;
            }
            else if (currentServo.Motors.Count() >= 2)
            {
                // Without a parameter, two or more motors need the selected motor to match, or
                // axis 0 if none is selected.
                if ((currentServo.Motors.FirstOrDefault(s => s.Selected)?.AxisNumber ?? 0u) == AxisNumber)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }

        public override bool OnClosing(IRegion region)
        {
            // Removes the alarm, connect and localization handlers so a closed view no longer
            // refreshes on those events.
            _eventAggregator.GetEvent<AlarmEvent>().Unsubscribe(UpdateCurrentAlarm);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
    }

}
