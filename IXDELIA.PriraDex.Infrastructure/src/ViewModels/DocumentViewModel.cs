/*
 * Base for document panels bound to one servo. The constructor resolves services from the
 * container and takes the current servo; with several motors it also remembers the selected
 * motor's axis. Prism then calls IsNavigationTarget, which compares that captured servo and axis
 * with the current selection to decide whether this instance can be reused. Derived panels load
 * parameter lists through GetItemAsync. They can call SetSonEnabled or SetNoneSonEnabled from
 * connection events to switch Enabled.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Models.Device;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using System.Collections.Generic;
using IXDELIA.PriraDex.Models.Interfaces;
using System.Linq;

namespace IXDELIA.PriraDex.Infrastructure.ViewModels
{
    public abstract class DocumentViewModel : BindableBase, IDocumentViewModel, IDocumentCloseAware, INavigationAware
    {
        protected IServo _servo;

        /// <summary>
        /// 当前语言。
        /// </summary>
        protected string _cultureName;

        /// <summary>
        /// 电机。
        /// </summary>
        protected string _motorName;

        /// <summary>
        /// 轴号。
        /// </summary>
        protected uint _axisNumber;

        protected string _servoName;

        public string TitleKey { get; protected set; }
        public string Tooltip { get; protected set; }
        public IXDELIA.Controls.XamlIcon.XamlEnum Icon { get; protected set; }

        /// <summary>
        /// 当前选中轴的IAxis
        /// </summary>
        public IAxis CurAxis { get; set; }

        /// <summary>
        /// 伺服。
        /// </summary>
        public IServo Servo
        {
            get { return _servo; }
            set { SetProperty(ref _servo, value); }
        }

        /// <summary>
        /// Starts true, so the motor display is shown unless a derived panel turns it off.
        /// </summary>
        private bool _NeedDisplayMotor = true;

        public bool NeedDisplayMotor
        {
            get { return _NeedDisplayMotor; }
            set { SetProperty(ref _NeedDisplayMotor, value); }
        }


        /// <summary>
        /// 当前语言。
        /// </summary>
        public string CultureName
        {
            get { return _cultureName; }
            set { SetProperty(ref _cultureName, value); }
        }

        /// <summary>
        /// 电机。
        /// </summary>
        public string MotorName
        {
            get { return _motorName; }
            protected set { SetProperty(ref _motorName, value); }
        }

        /// <summary>
        /// 轴号。
        /// </summary>
        public uint AxisNumber
        {
            get { return _axisNumber; }
            protected set { SetProperty(ref _axisNumber, value); }
        }

        public string ServoName
        {
            get { return _servoName; }
            protected set { SetProperty(ref _servoName, value); }
        }
        protected readonly IContainerProvider _containerProvider;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly ILocalizationManager _localizationManager;
        protected readonly NLog.Logger _logger;
        protected bool _loaded;

        protected bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        public DocumentViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _eventAggregator = _containerProvider.Resolve<IEventAggregator>();

            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(OnLocalized);

            _logger = _containerProvider.Resolve<NLog.Logger>();

            var servoProvider = _containerProvider.Resolve<ServoProvider>();
            Servo = servoProvider.GetCurrentServo();
            // With more than one motor, the axis number and a one-based display name come from the
            // selected motor, so axis 0 gives MotorName "#1". With exactly one motor only CurAxis
            // is set, and MotorName stays null while AxisNumber stays 0. With no servo, no motors
            // or no selected motor, none of these are set.
            if (Servo != null && Servo.Motors.Count() > 1)
            {
                var fistMotor = Servo.Motors.FirstOrDefault(s => s.Selected);
                if (fistMotor != null)
                {
                    AxisNumber = fistMotor.AxisNumber;

                    this.MotorName = $"#{AxisNumber + 1}";
                    CurAxis = fistMotor.AxisInfo;
                }
            }
            else if (Servo != null && Servo.Motors.Count() == 1)
            {
                CurAxis = Servo.Motors.First().AxisInfo;
            }

        }

        /// <summary>
        /// Runs on each LocalizedEvent; overrides should call the base so CultureName stays
        /// current.
        /// </summary>
        protected virtual void OnLocalized(LocalizedEventArgs args)
        {
            CultureName = args.CultureName;
        }

        /// <summary>
        /// Enabled is true only when the event's servo is neither disconnected nor connecting and
        /// equals the servo currently held by ServoProvider. The current servo is read again here
        /// rather than taken from Servo.
        /// </summary>
        protected virtual void SetNoneSonEnabled(ConnectEventArgs args)
        {
            var currentServo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            Enabled = args.ConnectedServo.Status != IXDELIA.PriraDex.Models.Enums.ServoStatus.DisConnect 
                        && args.ConnectedServo.Status != IXDELIA.PriraDex.Models.Enums.ServoStatus.Connecting 
                        && currentServo != null 
                        && args.ConnectedServo.Equals(currentServo);
        }
        /// <summary>
        /// Unlike SetNoneSonEnabled, this uses the connect attempt's Successful flag instead of the
        /// servo status. It keeps the same check that the event's servo is the current one.
        /// </summary>
        protected virtual void SetSonEnabled(ConnectEventArgs args)
        {
            var currentServo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            Enabled = args.Successful && currentServo != null && args.ConnectedServo.Equals(currentServo);
        }

        /// <summary>
        /// The base lets the document close; derived panels may override this to refuse.
        /// </summary>
        public virtual bool OnClosing(IRegion region)
        {
            return true;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        /// <summary>
        /// Prism reuses this instance only when this returns true. With no current servo, any
        /// instance is accepted. Otherwise the current servo must equal the one captured in the
        /// constructor.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            if (servo == null)//为空时可以切换Panel
            {
                return true;
            }
            if (!servo.Equals(_servo))
            {
                return false;
            }
            // For two or more motors, the selected axis must match AxisNumber. A missing selection
            // counts as axis 0, so it matches a panel built for axis 0 or for a single-motor
            // servo.
            if (servo.Motors.Count() >= 2 && (servo.Motors.FirstOrDefault(s => s.Selected)?.AxisNumber ?? 0u) != this.AxisNumber)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads items of type T for Servo's ServoNumber from DataService, filtered by match. The
        /// callback passed to DataService runs each IParameterProcess&lt;T&gt; registered in the
        /// container over the list, in list order, giving it Servo. Servo must be non-null, because
        /// ServoNumber is read before the call.
        /// </summary>
        protected async Task<List<T>> GetItemAsync<T>(System.Func<T, bool> match)
        {
            var processers = _containerProvider.Resolve<List<IParameterProcess<T>>>();

            System.Action<List<T>> loadInvokedActionAfter = (parameter) =>
            {
                foreach (var p in processers)
                {
                    p.Process(parameter, Servo);
                }
            };

            return await DataService.GetItemsAsync<T>(Servo.ServoNumber.ToString(), match, loadInvokedActionAfter);
        }

        /// <summary>
        /// 伺服参数数据读取后的后期处理方法
        /// </summary>
        protected async Task<List<T>> GetItemAsync<T>()
        {
            // Same as the filtered overload, but DataService gets no predicate.
            var processers = _containerProvider.Resolve<List<IParameterProcess<T>>>();

            System.Action<List<T>> loadInvokedActionAfter = (parameter) =>
            {
                foreach (var p in processers)
                {
                    p.Process(parameter, Servo);
                }
            };

            return await DataService.GetItemsAsync<T>(Servo.ServoNumber.ToString(), loadInvokedActionAfter);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }
    }
}
