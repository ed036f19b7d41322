/*
 * Document page listing every alarm definition of the servo that was current when the page was
 * built. The constructor captures that servo and subscribes to ConnectEvent. Each navigation to
 * the page picks the axis on multi-axis servos, reloads TotalAlarms and publishes an
 * AlarmTipSettingsQueryEvent. IsNavigationTarget lets Prism reuse a page only for the same servo
 * and axis, and OnClosing drops the subscriptions.
 */
using System.Collections.ObjectModel;
using System.Linq;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using IXDELIA.PriraDex.Alarms.Properties;
using IXDELIA.Controls.XamlIcon;

namespace IXDELIA.PriraDex.Alarms.ViewModels
{
    public class AlarmKnowledgeBaseViewModel : DocumentViewModel, INavigationAware
    {
        private string _version;
        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        IAxis lastAxisInfo;

        public ObservableCollection<AlarmParameter> TotalAlarms { get; private set; } = new ObservableCollection<AlarmParameter>();

        public AlarmKnowledgeBaseViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            TitleKey = "Alarms_KnowledgeBase";
            Icon = XamlEnum.Result;

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            Version = Settings.Default.Version;
        }

        private void OnConnect(ConnectEventArgs args)
        {
            // Only a connect event for this page's servo (by Equals) is handled, and the field
            // then takes the instance carried by the event.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        bool initAxisInfo = true;

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_servo.SupportMultiAxies)
            {
                if (navigationContext != null)
                {
                    var axisInfo = navigationContext.Parameters.GetValue<IAxis>("AxisInfo");
                    if (axisInfo != null)
                    {
                        AxisNumber = axisInfo.AxisNumber;
                        // Axis numbers are zero-based but the shown name is one-based: axis 0
                        // becomes "#1".
                        MotorName = $"#{AxisNumber + 1}";
                        // First throws if no motor of Servo has this axis number.
                        CurAxis = Servo.Motors.First(s => s.AxisNumber == axisInfo.AxisNumber).AxisInfo;
                    }
                }
            }
            RefreshTotalAlarmsAsync(TotalAlarms);
            // Subscribers fill in the query; AlarmsRibbonViewModel sets ShowAlarmTip, true unless
            // tips were switched off for this servo's name.
            var query = new AlarmTipSettingsQueryEventArgs(_servo);
            _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmTipSettingsQueryEvent>().Publish(query);
        }

        private async void RefreshTotalAlarmsAsync(ObservableCollection<AlarmParameter> alarms)
        {
            // Clears TotalAlarms but fills the passed collection; the only caller passes
            // TotalAlarms itself, so the list is replaced by the servo's AlarmParameters. There is
            // no await, so it finishes before returning.
            TotalAlarms.Clear();

            foreach (var alarm in _servo.AlarmParameters) alarms.Add(alarm);
        }

        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            // With no current servo an existing page is reused; a different servo gets its own
            // page.
            if (servo == null) return true;
            if (!servo.Equals(_servo)) return false;
            var targetAxisInfo = navigationContext.Parameters.GetValue<IAxis>("AxisInfo");
            if (targetAxisInfo != null)
            {
                // Example: a page built for axis 1 is reused only when the request names axis 1.
                return targetAxisInfo.AxisNumber == AxisNumber;
            }
            // With no axis given, the document rule applies: with two or more motors the page for
            // the selected motor is reused, or the page for axis 0 if no motor is selected.
            return base.IsNavigationTarget(navigationContext);
        }

        public override bool OnClosing(IRegion region)
        {
            // Unsubscribing keeps a closed page from reacting to later connect and localization
            // events.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
    }
}
