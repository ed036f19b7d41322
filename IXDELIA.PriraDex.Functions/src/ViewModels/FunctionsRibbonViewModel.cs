/*
 * When a SelectedServoChangedEvent delivers a drive index, the view model looks that drive up in
 * the container's drive list and derives four visibility flags from its multi-axis support,
 * series, sub-series and motor type. It then maps the drive's number to a guide key and looks up
 * the guide view type in a table filled in the constructor. A new NavigationParameter carries that
 * type as its target. Any exception during a change is caught and ignored, so the flags keep
 * whatever values were set before the failure.
 */
using IXDELIA.PriraDex.Functions.Views;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    /// <summary>
    /// Shows or hides ribbon functions for the selected drive and picks the setup guide page for
    /// it.
    /// </summary>
    public class FunctionsRibbonViewModel : RibbonTabItemViewModel
    {
        private Type _guideView;
        /// <summary>
        /// Maps guide keys to view types. TryAdd ignores a duplicate key, so the first registration
        /// of a key is the one used.
        /// </summary>
        private readonly ConcurrentDictionary<string, Type> _guideViewMappings = new();
        private NavigationParameter _param;

        public NavigationParameter NavigationParameter
        {
            get { return _param; }
            set { SetProperty(ref _param, value); }
        }

        public FunctionsRibbonViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // The table is filled before the subscription, so a change event that arrives right
            // after subscribing already finds both keys.
            ConfigureMappings();
            _eventAggregator.GetEvent<IXDELIA.PriraDex.Models.Events.SelectedServoChangedEvent>().Subscribe(OnServoChange);
        }


        private void ConfigureMappings()
        {
            _guideViewMappings.TryAdd("LowVoltageGuide", typeof(LowVoltageGuide));
            _guideViewMappings.TryAdd("Guide", typeof(IXDELIA.PriraDex.Functions.Views.Guide));
        }

        /// <summary>
        /// Only the two listed drive numbers get the low-voltage guide; every other drive gets the
        /// general one. Both keys must exist in ConfigureMappings.
        /// </summary>
        private string GetGuideViewKey(IServo servo)
        {
            // The match is made on the string form of ServoNumber, so it depends on how that type
            // renders itself. Any other text falls through to "Guide".
            var versionStr = servo.ServoNumber.ToString();

            if (versionStr == "12_1_1" || versionStr == "12_2_1")
            {
                return "LowVoltageGuide";
            }

            return "Guide";
        }


        private Visibility _single;
        public Visibility SingleProperty
        {
            get { return _single; }
            set { SetProperty(ref _single, value); }

        }

        public Visibility _multi = Visibility.Collapsed;
        public Visibility MultiProperty
        {
            get { return _multi; }
            set { SetProperty(ref _multi, value); }

        }

        /// <summary>
        /// Starts collapsed, and OnServoChange makes it visible only for ES210N drives with
        /// sub-series 4.
        /// </summary>
        private Visibility _isPnServo = Visibility.Collapsed;
        public Visibility IsPnServo
        {
            get { return _isPnServo; }
            set { SetProperty(ref _isPnServo, value); }

        }
        private Visibility _isLinerServo = Visibility.Collapsed;
        public Visibility IsLinerServo
        {
            get { return _isLinerServo; }
            set { SetProperty(ref _isLinerServo, value); }

        }


        private void OnServoChange(int index)
        {
            try
            {
                // An index of -1 means no drive is selected.
                if (index == -1)
                {
                    return;
                }
                // The index goes straight into the container's drive list. An index past the end
                // throws, and the catch below ignores the error, so the flags stay as they were.
                var newServo = _containerProvider.Resolve<List<IServo>>()[index];
                if (newServo == null)
                    return;

                // The multi-axis layout replaces the single-axis one only when the drive also has
                // sub-series 2.
                SingleProperty = System.Windows.Visibility.Visible;
                MultiProperty = System.Windows.Visibility.Collapsed;
                if (newServo.SupportMultiAxies)
                {
                    if (newServo.ServoNumber.SubSeries == 2)
                    {
                        SingleProperty = System.Windows.Visibility.Collapsed;
                        MultiProperty = System.Windows.Visibility.Visible;
                    }
                }
                // Both flags are reset before the checks, so a value set for the previous drive
                // does not carry over.
                IsPnServo = System.Windows.Visibility.Collapsed;
                IsLinerServo = System.Windows.Visibility.Collapsed;
                if (newServo.ServoNumber.Series == ServoSeries.ES210N)
                {
                    if (newServo.ServoNumber.SubSeries == 4)
                    {
                        IsPnServo = System.Windows.Visibility.Visible;
                    }

                }

                // This check does not depend on the series, so one drive can show both IsPnServo
                // and IsLinerServo.
                if (IServoExtension.IsLinearMotorType(newServo))
                {
                    IsLinerServo = System.Windows.Visibility.Visible;
                }

                // The navigation target is rebuilt on every drive change, so the guide button
                // always opens the page for the drive just selected.
                _guideViewMappings.TryGetValue(GetGuideViewKey(newServo), out _guideView);
                // GetGuideViewKey returns only the two registered keys, so the lookup finds a
                // type. If a key were missing, TryGetValue would set _guideView to null.
                NavigationParameter = new NavigationParameter { TargetType = _guideView };
            }
            catch { }
        }
    }

}
