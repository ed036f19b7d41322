/*
 * Loads the current servo's motor and encoder parameters from the device and writes them back in
 * two groups. Each Parameter property carries a ParameterTypeAttribute and is named Pn followed by
 * its parameter number. Reflection over this class's properties uses the name to find the
 * parameter and the attribute to pick the group. InitialParamters fills the properties once.
 * LoadParameters refreshes their values on each navigation to the page, and the two apply commands
 * download one group each. Index 1 shows the encoder settings view in a region whose name belongs
 * to this instance alone.
 */
using IXDELIA.PriraDex.Functions.Attributes;
using IXDELIA.PriraDex.Infrastructure.Attributes;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    // Models.DataModels below means the Models part's, not Functions.Models.
    using Models = IXDELIA.PriraDex.Models;

    public class LowVoltageGuideViewModel : DocumentViewModel
    {
        /// <summary>
        /// _servo is resolved first because InitialParamters reads it as soon as it is called; the
        /// servo's Name is kept separately in _servoName.
        /// </summary>
        public LowVoltageGuideViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            TitleKey = "Functions_Guide";
            Icon = (Controls.XamlIcon.XamlEnum)28;

            // OnConnected stays subscribed until OnClosing removes it.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);

            NavigateToSelectCommand = new DelegateCommand<object>(NavigateToSelect);
            ApplyMotorParameterCommand = new DelegateCommand(ApplyMotorParameterAsync);
            ApplyEncoderParameterCommand = new DelegateCommand(ApplyEncoderParameterAsync);
            // InitialParamters is async void, so the constructor resumes at its first await. The
            // Pn properties may still be null while the lists below are built, and its failures
            // are only logged.
            InitialParamters();
            // Order follows the MotorType values noted on that property: index 0 is IxdeliaMotor,
            // 1 is Other.
            MotorTypes = new ObservableCollection<string>()
            {
                "IxdeliaMotor",
                "OtherMotor"
            };
            // These are plain string lists for the view; nothing in this class maps their
            // positions to parameter values.
            EncoderTypes = new ObservableCollection<string>()
            {
                "Reserved",
                "Encoder_Tamakawa",
                "Encoder_Nikon",
                "Encoder_Endat",
                "Encoder_Biss-C",
            };
            EncoderFunctionTypes = new ObservableCollection<string>()
            {
                "Incremental",
                "Absolute",
            };

            var multiServo = _containerProvider.Resolve<List<IServo>>();
            // A new GUID gives each instance its own region name, so several guides can host
            // EncoderSettings in one region manager; OnClosing removes the region by this name.
            _encoderRegionName = $"EnCoderSettings_{Guid.NewGuid().ToString()}";
            // With two or more motors the selected motor's name is appended, and First throws
            // InvalidOperationException if no motor has Selected set.
            if (_servo.Motors.Count() >= 2)
                _encoderRegionName += _servo.Motors.First(s => s.Selected).Name;
        }

        /// <summary>
        /// async void so it can back a DelegateCommand; download errors are caught and logged
        /// inside ApplyParameter.
        /// </summary>
        async void ApplyMotorParameterAsync()
        {
            await ApplyParameter(Infrastructure.Attributes.ParameterType.MotorType);
        }

        async void ApplyEncoderParameterAsync()
        {
            await ApplyParameter(Infrastructure.Attributes.ParameterType.EncoderType);
        }

        /// <summary>
        /// Finds each public property of type Parameter whose ParameterTypeAttribute matches type,
        /// then downloads its PrimaryNo and its Value, cast to int, for CurAxis. Downloads are
        /// awaited one at a time. A failed download is logged and the loop goes on with the next
        /// property. MotorType and SelectedIndex are passed over because they aren't of type
        /// Parameter.
        /// </summary>
        async Task ApplyParameter(Infrastructure.Attributes.ParameterType type)
        {
            foreach (var x in GetType().GetProperties())
            {
                if (x.PropertyType == typeof(Models.DataModels.Parameter))
                {
                    var posParam = x.GetCustomAttribute<ParameterTypeAttribute>();
                    if (posParam != null && posParam.Type == type)
                    {
                        var para = x.GetValue(this) as Models.DataModels.Parameter;
                        try
                        {
                            await _servo.MultiAxisProvider.Download(para.PrimaryNo, (int)para.Value, CurAxis);
                        }
                        catch (Exception e)
                        {
                            if (para != null)
                                _logger.Error($"failed to write parameter {para?.PrimaryNo}" + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the connected servo equals the held one; the held reference is then
        /// replaced by the event's instance before SetSonEnabled gets the event.
        /// </summary>
        void OnConnected(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
            }
        }

        public ObservableCollection<string> MotorTypes { get; private set; }

        #region Pn895

        /// <summary>
        /// Tagged MotorType, so ApplyMotorParameterCommand writes it; the name Pn895 tells the
        /// loaders to match parameter number 895.
        /// </summary>
        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn895
        {
            get { return _pn895; }
            set { SetProperty(ref _pn895, value); }
        }

        /// <summary>
        /// 0-IxdeliaMotor,1-Other
        /// </summary>
        public uint MotorType
        {
            get
            {
                uint motorType = 0;
                // Reads part of Pn895's value through Methods.GetNumberBit with the arguments 3
                // and 2; the setter passes the same pair, so a value it writes reads back here.
                // Pn895 and its Value must already be set, or this throws.
                motorType = Methods.GetNumberBit((uint)Pn895.Value.Value, 3, 2);
                return motorType;
            }
            set
            {
                var temp = (uint)Pn895.Value.Value;
                // Changes only Pn895.Value in memory; nothing reaches the device until
                // ApplyMotorParameterCommand runs, and MotorType itself raises no change
                // notification here.
                Methods.SetNumberBit(ref temp, 3, value, 2);
                Pn895.Value = (long)temp;
            }
        }

        private Models.DataModels.Parameter _pn895;

        #endregion Pn895

        #region Pn807

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn807
        {
            get { return _pn807; }
            set { SetProperty(ref _pn807, value); }
        }

        private Models.DataModels.Parameter _pn807;
        /// <summary>
        /// Backs SelectedIndex, which NavigateToSelectCommand sets.
        /// </summary>
        private int _selectedIndex;

        #endregion Pn807

        #region Pn810

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn810
        {
            get { return _pn810; }
            set { SetProperty(ref _pn810, value); }
        }

        private Models.DataModels.Parameter _pn810;

        #endregion Pn810

        #region Pn811

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn811
        {
            get { return _pn811; }
            set { SetProperty(ref _pn811, value); }
        }

        private Models.DataModels.Parameter _pn811;

        #endregion Pn811

        #region Pn812

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn812
        {
            get { return _pn812; }
            set { SetProperty(ref _pn812, value); }
        }

        private Models.DataModels.Parameter _pn812;

        #endregion Pn812

        #region Pn813

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn813
        {
            get { return _pn813; }
            set { SetProperty(ref _pn813, value); }
        }

        private Models.DataModels.Parameter _pn813;

        #endregion Pn813

        #region Pn814

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn814
        {
            get { return _pn814; }
            set { SetProperty(ref _pn814, value); }
        }

        private Models.DataModels.Parameter _pn814;

        #endregion Pn814

        #region Pn815

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn815
        {
            get { return _pn815; }
            set { SetProperty(ref _pn815, value); }
        }

        private Models.DataModels.Parameter _pn815;

        #endregion Pn815

        #region Pn817

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn817
        {
            get { return _pn817; }
            set { SetProperty(ref _pn817, value); }
        }

        private Models.DataModels.Parameter _pn817;

        #endregion Pn817

        #region Pn822

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn822
        {
            get { return _pn822; }
            set { SetProperty(ref _pn822, value); }
        }

        private Models.DataModels.Parameter _pn822;

        #endregion Pn822

        #region Pn827

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn827
        {
            get { return _pn827; }
            set { SetProperty(ref _pn827, value); }
        }

        private Models.DataModels.Parameter _pn827;

        #endregion Pn827

        #region Pn828

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn828
        {
            get { return _pn828; }
            set { SetProperty(ref _pn828, value); }
        }

        private Models.DataModels.Parameter _pn828;

        #endregion Pn828

        #region Pn829

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn829
        {
            get { return _pn829; }
            set { SetProperty(ref _pn829, value); }
        }

        private Models.DataModels.Parameter _pn829;

        #endregion Pn829

        #region Pn830

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn830
        {
            get { return _pn830; }
            set { SetProperty(ref _pn830, value); }
        }

        private Models.DataModels.Parameter _pn830;

        #endregion Pn830

        #region Pn831

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn831
        {
            get { return _pn831; }
            set { SetProperty(ref _pn831, value); }
        }

        private Models.DataModels.Parameter _pn831;

        #endregion Pn831

        #region Pn832

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn832
        {
            get { return _pn832; }
            set { SetProperty(ref _pn832, value); }
        }

        private Models.DataModels.Parameter _pn832;

        #endregion Pn832

        #region Pn833

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn833
        {
            get { return _pn833; }
            set { SetProperty(ref _pn833, value); }
        }

        private Models.DataModels.Parameter _pn833;

        #endregion Pn833

        #region Pn834

        [ParameterType(Infrastructure.Attributes.ParameterType.MotorType)]
        public Models.DataModels.Parameter Pn834
        {
            get { return _pn834; }
            set { SetProperty(ref _pn834, value); }
        }

        private Models.DataModels.Parameter _pn834;

        #endregion Pn834

        #region Pn877
        /// <summary>
        /// Tagged EncoderType, so only ApplyEncoderParameterCommand writes it, not the motor
        /// command.
        /// </summary>
        [ParameterType(Infrastructure.Attributes.ParameterType.EncoderType)]
        public Models.DataModels.Parameter Pn877
        {
            get { return _pn877; }
            set { SetProperty(ref _pn877, value); }
        }

        private Models.DataModels.Parameter _pn877;
        #endregion

        #region Pn878
        [ParameterType(Infrastructure.Attributes.ParameterType.EncoderType)]
        public Models.DataModels.Parameter Pn878
        {
            get { return _pn878; }
            set { SetProperty(ref _pn878, value); }
        }

        private Models.DataModels.Parameter _pn878;
        #endregion

        #region Pn879
        [ParameterType(Infrastructure.Attributes.ParameterType.EncoderType)]
        public Models.DataModels.Parameter Pn879
        {
            get { return _pn879; }
            set { SetProperty(ref _pn879, value); }
        }

        private Models.DataModels.Parameter _pn879;
        #endregion

        #region Pn880
        [ParameterType(Infrastructure.Attributes.ParameterType.EncoderType)]
        public Models.DataModels.Parameter Pn880
        {
            get { return _pn880; }
            set { SetProperty(ref _pn880, value); }
        }

        private Models.DataModels.Parameter _pn880;
        #endregion

        #region Pn881
        [ParameterType(Infrastructure.Attributes.ParameterType.EncoderType)]
        public Models.DataModels.Parameter Pn881
        {
            get { return _pn881; }
            set { SetProperty(ref _pn881, value); }
        }

        private Models.DataModels.Parameter _pn881;
        #endregion

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetProperty(ref _selectedIndex, value); }
        }

        public ICommand NavigateToSelectCommand { get; private set; }

        private void NavigateToSelect(object index)
        {
            // The command parameter arrives as an object, so it goes through ToString and
            // int.Parse: "1" gives 1, and a non-numeric value throws.
            SelectedIndex = int.Parse(index.ToString());
            // Only index 1 navigates; any other value just updates SelectedIndex.
            if (SelectedIndex == 1)
            {
                var navigateParam = new NavigationParameter
                {
                    RegionName = EncoderRegionName,
                    TargetType = typeof(Views.EncoderSettings),
                };

                Navigate(navigateParam);
            }
        }

        private void Navigate(NavigationParameter naviParam)
        {
            var regionName = naviParam.RegionName;
            var targetType = naviParam.TargetType;
            var parameters = naviParam.Parameters;

            // Prism navigates by view name here, so the type's Name, EncoderSettings, must match
            // the name the view is registered under.
            var viewName = targetType.Name;

            _containerProvider.Resolve<IRegionManager>().RequestNavigate(regionName, viewName, parameters);
        }

        /// <summary>
        /// Runs once, from the constructor. The parameter objects come from the data source, keyed
        /// by the servo number as a string. LinkParentAndChildren runs before any property is
        /// assigned.
        /// </summary>
        private async void InitialParamters()
        {
            try
            {
                // The user password write is awaited before anything is fetched or read.
                await _servo.WriteAsync(_servo.Address.Device_UserPwdAddress, 2008);
                var parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(_servo.ServoNumber.ToString(), _servo);
                parameters.LinkParentAndChildren();
                foreach (var x in GetType().GetProperties())
                {
                    if (x.GetCustomAttribute<ParameterTypeAttribute>() != null)
                    {
                        if (x.PropertyType == typeof(Parameter))
                        {
                            // The number comes from the property name without its first two
                            // characters: Pn895 gives "895", then 895. A name not shaped as Pn
                            // plus digits makes int.Parse throw. The catch below logs that and
                            // skips the properties still left.
                            int pn = int.Parse(new string(x.Name.Skip(2).ToArray()));
                            // If no parameter has that number, the property is set to null and no
                            // upload happens for it.
                            x.SetValue(this, parameters.FirstOrDefault(s => s.PrimaryNo == pn));
                            var para = x.GetValue(this) as Parameter;
                            if (para != null)
                            {
                                // The device value for CurAxis replaces the value that came from
                                // the data source.
                                int value = await _servo.MultiAxisProvider.Upload(para, CurAxis);
                                para.Value = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to initialize paramters: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on each navigation to the page. Unlike InitialParamters, it keeps the existing
        /// property objects and overwrites only their Value, so bound objects stay the same. It
        /// filters by property type alone, with no attribute check, so every Parameter property
        /// here must follow the Pn naming.
        /// </summary>
        private async void LoadParameters()
        {
            try
            {
                var parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(_servo.ServoNumber.ToString(), _servo);
                foreach (var x in GetType().GetProperties())
                {
                    if (x.PropertyType == typeof(Parameter))
                    {
                        int pn = int.Parse(new string(x.Name.Skip(2).ToArray()));
                        var para = parameters.Where(s => s.PrimaryNo == pn).FirstOrDefault();
                        if (para != null)
                        {
                            Parameter dest = x.GetValue(this) as Parameter;
                            // The upload reads through the data source's object, and the result
                            // goes into the object the property already holds.
                            int value = await _servo.MultiAxisProvider.Upload(para, CurAxis);
                            dest.Value = value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to initialize paramters: " + ex.Message);
            }
        }

        /// <summary>
        /// Undoes the constructor's subscription and removes this instance's encoder region before
        /// the base class handles closing.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);

            _containerProvider.Resolve<IRegionManager>().Regions.Remove(EncoderRegionName);
            return base.OnClosing(region);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // LoadParameters is async void, so this returns before the refreshed values arrive.
            LoadParameters();
        }

        #region Encoder

        public ICommand ApplyMotorParameterCommand { get; private set; }
        public ICommand ApplyEncoderParameterCommand { get; private set; }

        /// <summary>
        /// Set once in the constructor; NavigateToSelect navigates into this region and OnClosing
        /// removes it by the same name.
        /// </summary>
        public string EncoderRegionName
        {
            get { return _encoderRegionName; }
            set { SetProperty(ref _encoderRegionName, value); }
        }

        public ObservableCollection<string> EncoderTypes { get; private set; }

        public ObservableCollection<string> EncoderFunctionTypes { get; private set; }

        private string _encoderRegionName;

        #endregion Encoder
    }
}
