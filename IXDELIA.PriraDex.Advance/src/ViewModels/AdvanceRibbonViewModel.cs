/*
 * Backs a ribbon tab of advanced servo tools: its commands start external programs from the
 * working directory, open a modal window, navigate to a page, or raise interaction requests for
 * dialogs, and its properties decide which entries are visible or usable. Constructor
 * subscriptions keep the state current: authentication events set Authority and
 * CanUseLinerAdvanced, while selection and connect events set PcpVisibility, LoadInertiaID and
 * CanUseLinerAdvanced from the servo involved. The field _servo is shared and is overwritten by
 * the selection handler, the OnlineUpdateVisibility getter and both dialog openers. Before opening
 * their dialogs, the load inertia and phase calibration paths read driver status registers and may
 * show a notice and stop instead.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public partial class AdvanceRibbonViewModel : RibbonTabItemViewModel
    {
        /// <summary>
        /// The servo that the linear-motor and register checks use; it stays null until a selection
        /// event, a read of OnlineUpdateVisibility or one of the dialog openers assigns it, and
        /// onConnect treats null as matching any connected servo.
        /// </summary>
        IServo _servo;

        /// <summary>
        /// 驱动器状态地址
        /// </summary>
        private const uint DisplayDriverStatusAddress = 3841;
        /// <summary>
        /// 运行状态监视地址
        /// </summary>
        private const uint RunningStatusMonitorAddress = 3845;
        /// <summary>
        /// 伺服使能状态
        /// </summary>
        private const int ServoOnState = 3;

        #region 属性
        /// <summary>
        /// Recomputed on both authentication events, on selection change and on connect: true for
        /// any non-linear motor, and for a linear motor only when Authority is EquipmentManager.
        /// </summary>
        private bool _canUseLinerAdvanced;
        public bool CanUseLinerAdvanced
        {
            get => _canUseLinerAdvanced;
            set => SetProperty(ref _canUseLinerAdvanced, value);
        }
        /// <summary>
        /// 当前语言环境
        /// </summary>
        string _CultureName;
        public string CultureName
        {
            get => _CultureName;
            set => SetProperty(ref _CultureName, value);
        }

        /// <summary>
        /// 界面显示用的ID
        /// </summary>
        private string _loadInertiaID = "Advance_LoadInertiaID";
        /// <summary>
        /// Holds a localization key rather than display text; it switches between
        /// "Advance_LoadInertiaID" and its "_Liner" variant depending on whether the servo is a
        /// linear motor.
        /// </summary>
        public string LoadInertiaID
        {
            get => _loadInertiaID;
            set => SetProperty(ref _loadInertiaID, value);
        }

        /// <summary>
        /// OpenPhaseCalibrationWindow raises this with a null notification, and only after the
        /// servo-on check has passed.
        /// </summary>
        InteractionRequest<INotification> _interactionRequestPhaseCalibration = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequestPhaseCalibration { get => _interactionRequestPhaseCalibration; }

        /// <summary>
        /// Set from FrictionAnalysisEvent; it raises no change notification and is only read by
        /// OpenLoadInertiaIDWindow, which refuses to proceed while it is true.
        /// </summary>
        public bool IsFrictionAnalysing { get; set; } = false;
        InteractionRequest<INotification> _interactionRequestLoadInertiaID = new InteractionRequest<INotification>();
        public IInteractionRequest InteractionRequestLoadInertiaID { get => _interactionRequestLoadInertiaID; }
        private Authority _authority;
        public Authority Authority
        {
            get { return _authority; }
            // The visibility properties below are computed with no backing fields, so the setter
            // must raise their change notifications itself or bound views would keep stale
            // visibility; it raises none for Authority itself.
            set
            {
                _authority = value;
                RaisePropertyChanged(nameof(PhaseCalibrationVisibility));
                RaisePropertyChanged(nameof(OffsetAdjustmentVisibility));
                RaisePropertyChanged(nameof(MotorParaImportVisibility));
                RaisePropertyChanged(nameof(BlackBoxVisibility));
                RaisePropertyChanged(nameof(MotorParaExportVisibility));
                RaisePropertyChanged(nameof(OnlineUpdateVisibility));
            }
        }
        private Visibility _PcpVisibility = Visibility.Collapsed;
        public Visibility PcpVisibility
        {
            get { return _PcpVisibility; }
            set { SetProperty(ref _PcpVisibility, value); }
        }

        /// <summary>
        /// Tests the lowest bit of the Authority value: any value with that bit set gives Visible,
        /// e.g. 1 or 3, while 2 or 4 give Collapsed; the next three properties use the same test.
        /// </summary>
        public Visibility PhaseCalibrationVisibility => ((int)Authority & 0b0001) > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility OffsetAdjustmentVisibility => ((int)Authority & 0b0001) > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility MotorParaImportVisibility => ((int)Authority & 0b0001) > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility BlackBoxVisibility => Visibility.Collapsed;

        public Visibility MotorParaExportVisibility => ((int)Authority & 0b0001) > 0 ? Visibility.Visible : Visibility.Collapsed;

        public Visibility OnlineUpdateVisibility
        {
            get
            {
                // Each read resolves the current servo and overwrites _servo, so evaluating this
                // binding also changes what later handlers see; it is Visible only for
                // EquipmentManager or Adminstrator while that servo is an OfflineServo.
                _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
                if ((Authority == Authority.EquipmentManager || (Authority == Authority.Adminstrator)) && _servo is OfflineServo)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        #endregion

        #region 指令
        public ICommand UpgradeFirmwareOnlineCommand { get; set; }
        public ICommand MotorProgramCommand { get; set; }
        public ICommand OpenPhaseCalibrationCommand { get; }
        /// <summary>
        /// This command, PcpCommand, UpgradeFirmwareOnlineCommand and MotorProgramCommand are
        /// enabled only while HasServo is true; ObservesProperty makes Prism re-query that
        /// condition whenever HasServo raises a change.
        /// </summary>
        public ICommand OpenLoadInertiaIDCommand { get; }
        public ICommand PcpCommand { get; }
        public ICommand OpenParameterUpdateCommand { get; }
        public ICommand OpenECToolCommand { get; }

        #endregion
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="containerProvider"></param>
        public AdvanceRibbonViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            //关联指令与回调
            //参数更新入口
            OpenParameterUpdateCommand = new DelegateCommand(OpenParameterUpdateWindow);
            //EC TOOL 入口
            OpenECToolCommand = new DelegateCommand(OpenECToolWindow);
            //同期调整入口
            OpenPhaseCalibrationCommand = new DelegateCommand(OpenPhaseCalibrationWindow);
            //惯量辨识入口
            OpenLoadInertiaIDCommand = new DelegateCommand(OpenLoadInertiaIDWindow, () => HasServo).ObservesProperty(() => HasServo);
            //精度补偿参数入口
            PcpCommand = new DelegateCommand(OpenPcpWindow, () => HasServo).ObservesProperty(() => HasServo);
            //订阅权限修改事件，切换界面菜单可见性
            _eventAggregator.GetEvent<AuthenticatedEvent>()
                .Subscribe((param) =>
                {
                    // The cast assumes the event payload is a value of the Authority enum; the
                    // linear-motor check that follows reads _servo, not the servo in any event.
                    this.Authority = (Authority)param;
                    //线机屏蔽未授权用户
                    this.CanUseLinerAdvanced = !_servo.IsLinearMotorType() || (_servo.IsLinearMotorType() && this.Authority == Authority.EquipmentManager);
                });
            //订阅权限修改事件，切换界面菜单可见性
            _eventAggregator.GetEvent<AuthenticatedForAdvanceEvent>()
                .Subscribe((param) =>
                {
                    // Same handling as the AuthenticatedEvent handler, so either event leaves
                    // Authority and CanUseLinerAdvanced in the same state.
                    this.Authority = (Authority)param;
                    //线机屏蔽未授权用户
                    this.CanUseLinerAdvanced = !_servo.IsLinearMotorType() || (_servo.IsLinearMotorType() && this.Authority == Authority.EquipmentManager);
                });
            //订阅在线升级
            UpgradeFirmwareOnlineCommand = new DelegateCommand(UpgradeFirmwareOnlineFuncCallback, () => HasServo).ObservesProperty(() => HasServo);
            //订阅电机程序
            MotorProgramCommand = new DelegateCommand(MotorProgramCommandFuncCallback, () => HasServo).ObservesProperty(() => HasServo);

            //订阅请求惯量辨识事件，实现从自动增益进行惯量辨识
            _eventAggregator.GetEvent<RequestLoadInertiaEvent>()
                .Subscribe(() =>
                {
                    // Lets another part of the program request load inertia identification, going
                    // through the same friction and servo-on checks as the ribbon button.
                    OpenLoadInertiaIDWindow();
                });
            //订阅摩擦力分析是否正在进行的事件
            _eventAggregator.GetEvent<FrictionAnalysisEvent>()
                .Subscribe(a =>
                {
                    this.IsFrictionAnalysing = a;
                });

            //订阅连接事件，选择当前服务器
            _eventAggregator.GetEvent<ConnectEvent>()
                .Subscribe(onConnect);
            //订阅当前服务器变化事件
            _eventAggregator.GetEvent<SelectedServoChangedEvent>()
                .Subscribe(OnSelectedServoChanged);
            // Only the culture name is kept here; nothing else in this class reads it.
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(s => CultureName = s.CultureName);
        }

        /// <summary>
        /// The path is built from the process working directory, not the executable's folder, so a
        /// different working directory makes the start fail; any exception is written to the
        /// console and a localized notice with an empty title is shown.
        /// </summary>
        private void OpenECToolWindow()
        {
            try
            {
                Process.Start(Directory.GetCurrentDirectory() + "\\Modules\\ProgLoader\\ECToolV1.3.exe");
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex);
                this._interactionRequest.Raise(new Notification() { Title = "", Content = this._localizationManager.GetString("Advance_NoExcuteFiles") });
            }
        }

        /// <summary>
        /// ShowDialog blocks this call until the user closes the window.
        /// </summary>
        private void OpenParameterUpdateWindow()
        {
            System.Windows.Window parameterUpdateWindow = new DataSource.MainWindow();
            parameterUpdateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            parameterUpdateWindow.ShowDialog();
        }

        /// <summary>
        /// obj is an index into the container's List&lt;IServo&gt;; a negative index means no
        /// selection and leaves everything unchanged, and any other index must be below the list
        /// count.
        /// </summary>
        private void OnSelectedServoChanged(int obj)
        {
            if (obj < 0) return;
            _servo = _containerProvider.Resolve<System.Collections.Generic.List<IXDELIA.PriraDex.Models.Device.IServo>>()[obj];
            var seriesId = _servo.ServoNumber;
            // PCP entries show when the servo number's text contains "10_2_1" or "11_2_1"; a value
            // whose text lacks both gives Collapsed.
            if (seriesId.ToString().Contains("10_2_1") || seriesId.ToString().Contains("11_2_1"))
            {
                PcpVisibility = Visibility.Visible;
            }
            else
            {
                PcpVisibility = Visibility.Collapsed;
            }

            if (_servo.IsLinearMotorType())
            {
                LoadInertiaID = "Advance_LoadInertiaID_Liner";
            }
            else { LoadInertiaID = "Advance_LoadInertiaID"; }
            //线机屏蔽未授权用户
            this.CanUseLinerAdvanced = !_servo.IsLinearMotorType() || (_servo.IsLinearMotorType() && this.Authority == Authority.EquipmentManager);
        }

        /// <summary>
        /// Unlike OnSelectedServoChanged this never assigns _servo, and it only switches
        /// LoadInertiaID to the linear key, leaving it unchanged for a non-linear servo.
        /// </summary>
        private void onConnect(ConnectEventArgs obj)
        {
            // The block also runs when no servo has been selected yet, so the linear-motor checks
            // below read the connected servo rather than _servo.
            if (obj.ConnectedServo.Equals(_servo) || _servo == null)
            {
                var seriesId = obj.ConnectedServo.ServoNumber;
                if (seriesId.ToString().Contains("10_2_1") || seriesId.ToString().Contains("11_2_1"))
                {
                    PcpVisibility = Visibility.Visible;
                }
                else
                {
                    PcpVisibility = Visibility.Collapsed;
                }

                if (obj.ConnectedServo.IsLinearMotorType())
                {
                    this.LoadInertiaID = "Advance_LoadInertiaID_Liner";
                }
                //线机屏蔽未授权用户
                this.CanUseLinerAdvanced = !obj.ConnectedServo.IsLinearMotorType() || (obj.ConnectedServo.IsLinearMotorType() && this.Authority == Authority.EquipmentManager);
            }
        }

        /// <summary>
        /// 打开惯量辨识窗口
        /// </summary>
        private async void OpenLoadInertiaIDWindow()
        {
            // async void: the caller gets no task, so exceptions from the register reads below are
            // not observed by it.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            string titleKey = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner" : "Advance_LoadInertiaID";
            string notice1Key = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner_Notice1" : "Advance_LoadInertiaID_Notice1";
            string notice2Key = _servo.IsLinearMotorType() ? "Advance_LoadInertiaID_Liner_Notice2" : "Advance_LoadInertiaID_Notice2";
            //摩擦力分析过程中，屏蔽惯量辨识界面
            if (IsFrictionAnalysing)
            {
                this._interactionRequest.Raise(new Notification { Title = this._localizationManager.GetString(titleKey), Content = this._localizationManager.GetString(notice2Key) });
                return;
            }

            // This first notice is always shown before any register is read, so the user sees it
            // even when the following checks refuse to open the dialog.
            this._interactionRequest.Raise(new Notification { Title = this._localizationManager.GetString(titleKey), Content = this._localizationManager.GetString(notice1Key) });

            // await binds first, then >> before &: bits 11 to 14 give the driver state, e.g.
            // 0x1800 (6144) >> 11 = 3, & 0x0F = 3, which equals ServoOnState.
            var dspState = await _servo.ReadAsync(DisplayDriverStatusAddress) >> 11 & 0x0F;
            if (dspState == ServoOnState)
            {
                // Bit 5 of the running status word marks readiness, e.g. 0x20 >> 5 = 1, which is
                // odd, so ready; this check runs only while the servo is on, and any other driver
                // state skips it and goes straight to the dialog.
                bool isReady = (await _servo.ReadAsync(RunningStatusMonitorAddress) >> 5) % 2 != 0;
                if (isReady == false || _servo.IsDetectingLoadInertia)
                {
                    this._interactionRequest.Raise(new Notification { Title = this._localizationManager.GetString(titleKey), Content = this._localizationManager.GetString(notice2Key) });
                    return;
                }
            }
            // Reached when the servo is not on, or when it is on, ready and not already detecting
            // load inertia.
            _interactionRequestLoadInertiaID.Raise(null);
        }

        /// <summary>
        /// 打开同期校正窗口
        /// </summary>
        private async void OpenPhaseCalibrationWindow()
        {
            // async void like OpenLoadInertiaIDWindow; the warning below is shown unconditionally
            // before the enable state is read.
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            #region 提示使用同期进行 磁极辨识时，需要断使能
            this._interactionRequest.Raise(new Notification { Title = this._localizationManager.GetString("Advance_PhaseCalibration"), Content = this._localizationManager.GetString("Advance_PhaseCalibration_WarningDetail") });
            #endregion
            //根据使能判断是否进行同期校正
            var dspState = await _servo.ReadAsync(DisplayDriverStatusAddress) >> 11 & 0x0F;
            // Calibration is refused only in the servo-on state (3); every other driver state lets
            // the dialog request through.
            if (dspState == ServoOnState)
            {
                this._interactionRequest.Raise(new Notification { Title = this._localizationManager.GetString("Advance_PhaseCalibration"), Content = this._localizationManager.GetString("CannotDothisAsServoOn") });
                return;
            }
            _interactionRequestPhaseCalibration.Raise(null);
        }

        /// <summary>
        /// 打开精度补偿参数页
        /// </summary>
        private void OpenPcpWindow()
        {
            // Opens the Pcp view through navigation rather than a separate window, unlike the
            // other entries.
            Navigate(new Infrastructure.Models.NavigationParameter { TargetType = typeof(Views.Pcp) });
        }

        /// <summary>
        /// Follows the same launch pattern as OpenECToolWindow, including the path built from the
        /// working directory and the console log plus notice on failure.
        /// </summary>
        private void UpgradeFirmwareOnlineFuncCallback()
        {
            try
            {
                Process.Start(Directory.GetCurrentDirectory() + "\\Modules\\ProgLoader\\Download Flash by USB.exe");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                this._interactionRequest.Raise(new Notification() { Title = "", Content = this._localizationManager.GetString("Advance_NoExcuteFiles") });
            }
        }


        /// <summary>
        /// Same launch pattern again, with the executable in its own subfolder under ProgLoader.
        /// </summary>
        private void MotorProgramCommandFuncCallback()
        {
            try
            {
                Process.Start(Directory.GetCurrentDirectory() + "\\Modules\\ProgLoader\\PriraDexConfigTool\\PriraDex_config_tool.exe");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                this._interactionRequest.Raise(new Notification() { Title = "", Content = this._localizationManager.GetString("Advance_NoExcuteFiles") });
            }
        }

    }
}
