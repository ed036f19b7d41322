/*
 * Base view model for a servo black-box recording view. It fills each channel with the sample
 * parameters the drive offers and maps channel addresses read from the drive back to parameter
 * selections. It also writes trigger thresholds, derives current-percentage ratios and saves
 * captured waveforms as text or XML. The constructor binds to the current servo and hooks the
 * disconnect and connect events. OnRender then resets the model and builds the parameter lists,
 * and AreaChanged switches recordings and rereads their settings. Derived classes do the actual
 * start, stop and parameter transfer through the abstract members, using the shared _cts, Started,
 * _currentIntensityPercentageRatios and the static flags that every instance shares.
 */
using System;
using System.Linq;
using System.Security;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Advance.DataModels.Enumerations;
using IXDELIA.PriraDex.Advance.DataModels.Models;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using DataType = IXDELIA.PriraDex.Models.Enums.DataType;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    /// <summary>
    /// 黑匣子视图的抽象视图模型
    /// </summary>
    public abstract class BlackBoxViewModelBase : DocumentViewModel
    {
        /// <summary>
        /// 示波器通道数量
        /// </summary>
        protected int _channelsCount;

        /// <summary>
        /// 各电机电流与额定电流的比值列表，老款驱器无此需求。
        /// </summary>
        protected List<double> _currentIntensityPercentageRatios;
        /// <summary>
        /// 操作属性 - "Interaction Request"，
        /// </summary>
        protected InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// 操作属性 - "Interaction Request"
        /// </summary>
        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;
        
        private Authority _previousAuthority;

        /// <summary>
        /// 数据是否已经被保存过
        /// </summary>
        protected bool _dataHasBeenSaved;

        /// <summary>
        /// 采样启动和采样波形传输完成都采用异步，而且启动采样失败后，利用该取消口中断所有的异步任务，经实验发现，启动盲采一次后，若关闭右键菜单，采样波形会自动获取，估计后台存在异步任务还在处理
        /// </summary>
        protected System.Threading.CancellationTokenSource _cts;

        /// <summary>
        /// 点击启动黑匣子采样启动异常后退出为false
        /// </summary>
        protected bool _started;
        /// <summary>
        /// 点击启动黑匣子采样启动异常后退出为false
        /// </summary>
        public bool Started { get => _started; set => SetProperty(ref _started, value); }
        /// <summary>
        ///修改波形的可见性状态
        /// </summary>
        public bool ShowAlarmPositionEnable
        {
            // Reads the plain backing field; there is no coercion, so the view sees exactly what
            // was last assigned.
            get => _showAlarmPositionEnable;
            set
            {
                // The value is stored and change notification is raised even when it equals the
                // old value, unlike the SetProperty setters used for Started and
                // BlackBoxClearIsBusy, so bindings refresh on every assignment.
                _showAlarmPositionEnable = value;
                OnPropertyChanged(nameof(ShowAlarmPositionEnable));
            }
        }

        //黑匣子波形是否显示
        public static bool _blackboxOn;
        //是否为刺激信号
        public bool _showAlarmPositionEnable;
        //是否设置波形显示参数
        public static bool _blackboxParaset;

        #region Static Attributes
        /// <summary>
        /// 启动按钮标志位
        /// </summary>
        public static bool _startBtn;
        /// <summary>
        /// 启动按钮标志位
        /// </summary>
        public static bool _canStart = true;
        /// <summary>
        /// 改变键位显示属性实现静态属性更改
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// 控制按钮内容切换互斥
        /// </summary>
        public bool _blackboxClearIsBusy;
        /// <summary>
        /// 区域采样下拉框菜单
        /// </summary>
        public ObservableCollection<string> BlackBoxAreaSelect { get; }
        /// <summary>
        /// CComboBox选中值。用于介绍存储区域
        /// </summary>
        private string _blackBoxAreaSelected;
        /// <summary>
        ///  黑匣子采样中，启动后数据框不可修改
        /// </summary>
        public static bool BlackBoxParaSet {
            // Static, so one value is shared by every black-box view model instance for every
            // servo; changing it from one view affects all open views.
            get => _blackboxParaset;
            set {
                _blackboxParaset = value;
                // WPF binds to static properties through a static event named
                // StaticPropertyChanged; the sender is null because no instance owns the value.
                // Writing _blackboxParaset directly skips this event and leaves bound controls
                // stale.
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(BlackBoxParaSet)));
            }
        }
        /// <summary>
        /// 属性通知过程中调用的名称
        /// </summary>
        public string BlackBoxAreaSelected {
            // Holds one of the two localized strings in BlackBoxAreaSelect; AreaChanged compares
            // against those strings, so a value that matches neither entry writes no area
            // selection to the drive.
            get => _blackBoxAreaSelected;
            set {
                _blackBoxAreaSelected = value;
                // Notifies on every set, even for an unchanged value.
                OnPropertyChanged(nameof(BlackBoxAreaSelected));
            }
        }
        /// <summary>
        /// Static start-button flag shared across all instances; set it through this property
        /// rather than _startBtn so the static change event reaches bound views.
        /// </summary>
        public static bool StartBtn
        {
            get => _startBtn;
            set
            {
                _startBtn = value;
                // Raised with a null sender, as for the other static properties, so static
                // bindings re-read StartBtn.
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(StartBtn)));
            }
        }
        /// <summary>
        /// Static flag shared by every instance and initialised to true; assignments go through the
        /// static change event just like StartBtn.
        /// </summary>
        public static bool CanStart
        {
            get => _canStart;
            set
            {
                _canStart = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(CanStart)));
            }
        }

        /// <summary>
        /// Instance flag backed by the public _blackboxClearIsBusy field; SetProperty raises
        /// notification only when the value actually changes.
        /// </summary>
        public bool BlackBoxClearIsBusy
        {
            get => _blackboxClearIsBusy;
            set => SetProperty(ref _blackboxClearIsBusy, value);
        }
        /// <summary>
        /// 示波器 ViewModel
        /// </summary>
        public BlackBoxOscilloscopeModel Model { get; protected set; }
        #endregion

        #region Events

        /// <summary>
        /// Raised from OnLocalized after the model has re-localized, so subscribers rebuild their
        /// property grid with the new texts.
        /// </summary>
        public event EventHandler UpdateProGridEvent;

        #endregion

        #region Override

        /// <summary>
        /// 判断当前伺服是否为此文档的导航目标
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returns true when the provider's current servo equals this document's servo. When
            // there is no current servo, the null-conditional yields null and the ?? makes the
            // result true.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }

        /// <summary>
        /// 释放内存资源，避免后台释放不掉内存造成各电机都采黑匣子，内存增大
        /// </summary>
        public void Dispose()
        {
            // Clears the busy flag first so the view leaves its busy state before the model is
            // torn down.
            if (this.Model.IsBusy) this.Model.IsBusy = false;
            // Cancels any pending start or transfer work tied to the token; _cts may still be null
            // if no sampling was ever reset, hence the null-conditional.
            _cts?.Cancel();
            // Display aids (tooltip, data points, ruler) are switched off before the model itself
            // is disposed.
            this.Model.ShowToolTip = false;
            this.Model.ShowDataPoints = false;
            this.Model.UserRuler = false;
            // Model is released last, after all flags that refer to it have been reset.
            this.Model.Dispose();
        }
        #endregion

        #region ICommands
        /// <summary>
        /// Bound to a RelayCommand and registered with the disconnect composite command in the
        /// constructor, so it runs both from the view and when a disconnect is triggered.
        /// </summary>
        public ICommand StopCommand { get; }
        /// <summary>
        /// Runs AreaChanged when the user picks another recording area.
        /// </summary>
        public ICommand AreaChangedCommand { get; }
        /// <summary>
        /// Implemented by derived classes to send the stop request to the drive; ResetSampleStatus
        /// awaits it before restarting the model.
        /// </summary>
        public abstract Task SendStopAsync();

        #endregion

        /// <summary>
        /// Binds the instance to whichever servo is current at construction time. It dereferences
        /// that servo right away, so a current servo must exist; IsNavigationTarget later compares
        /// against this same reference.
        /// </summary>
        public BlackBoxViewModelBase(IContainerProvider containerProvider) : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            // Stores the servo's authority as it was at construction.
            _previousAuthority = _servo.CurrentAuthority;

            StopCommand = new RelayCommand(Stop_Command_OnExecute);
            // Registering with the composite command means any disconnect request also invokes
            // Stop_Command_OnExecute, which filters by servo.
            _containerProvider.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(StopCommand);

            AreaChangedCommand = new DelegateCommand(AreaChanged);
            // Subscribes to authority changes and connection events through the shared event
            // aggregator; OnConnect handles reconnects and abnormal disconnects for this servo.
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(OnAuthorityChanged);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);

            // Area A is selected by default, using the same localized string as the first list
            // entry so AreaChanged's comparison matches it.
            _blackBoxAreaSelected = _localizationManager.GetString("AArea");
            BlackBoxAreaSelect = new ObservableCollection<string>()
            {
                _localizationManager.GetString("AArea"),
                _localizationManager.GetString("BArea"),
            };
        }

        private void OnAuthorityChanged(int authority)
        {
        }

        /// <summary>
        /// 读取伺服中各通道的采样地址，并选中对应的采样参数
        /// </summary>
        public async void OnEnterChannellistCheck()
        {
            // Reads 16 consecutive values starting at address 8449; value i describes channel i,
            // so Model.BlackBoxChannelCollection must hold at least as many channels as values
            // returned.
            List<int> addr3800 = (await _servo.ReadRangeAsync(8449u, 16u)).ToList();
            // Each known value selects the parameter whose name contains the matching key via
            // First, which throws InvalidOperationException if no such parameter exists, so the
            // parameter lists must already be built by InitializeSampleParametersAsync.
            for (int i = 0; i < addr3800.Count(); i++)
            {
                if (addr3800[i] == 3856)
                {
                    // Example: if the third value read is 3856, channel 2 gets the first parameter
                    // whose name contains ID_36_Name.
                    BlackBoxChannel blackboxchannel_0 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_0.Parameters.SelectedItem = blackboxchannel_0.Parameters.Items.First(p => p.Name.Contains("ID_36_Name"));
                }
                else if (addr3800[i] == 3857)
                {
                    BlackBoxChannel blackboxchannel_1 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_1.Parameters.SelectedItem = blackboxchannel_1.Parameters.Items.First(p => p.Name.Contains("ID_23_Name"));
                }
                else if (addr3800[i] == 3858)
                {
                    BlackBoxChannel blackboxchannel_2 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_2.Parameters.SelectedItem = blackboxchannel_2.Parameters.Items.First(p => p.Name.Contains("ID_3_Name"));
                }
                else if (addr3800[i] == 3859)
                {
                    BlackBoxChannel blackboxchannel_3 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_3.Parameters.SelectedItem = blackboxchannel_3.Parameters.Items.First(p => p.Name.Contains("ID_4_Name"));
                }
                else if (addr3800[i] == 3862)
                {
                    BlackBoxChannel blackboxchannel_4 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_4.Parameters.SelectedItem = blackboxchannel_4.Parameters.Items.First(p => p.Name.Contains("ID_5_Name"));
                }
                else if (addr3800[i] == 3890)
                {
                    BlackBoxChannel blackboxchannel_5 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_5.Parameters.SelectedItem = blackboxchannel_5.Parameters.Items.First(p => p.Name.Contains("ID_8_Name"));
                }
                else if (addr3800[i] == 3894)
                {
                    BlackBoxChannel blackboxchannel_6 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_6.Parameters.SelectedItem = blackboxchannel_6.Parameters.Items.First(p => p.Name.Contains("ID_11_Name"));
                }
                else if (addr3800[i] == 3868)
                {
                    BlackBoxChannel blackboxchannel_7 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_7.Parameters.SelectedItem = blackboxchannel_7.Parameters.Items.First(p => p.Name.Contains("ID_14_Name"));
                }
                else if (addr3800[i] == 3869)
                {
                    BlackBoxChannel blackboxchannel_8 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_8.Parameters.SelectedItem = blackboxchannel_8.Parameters.Items.First(p => p.Name.Contains("ID_15_Name"));
                }
                else if (addr3800[i] == 3870)
                {
                    BlackBoxChannel blackboxchannel_9 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_9.Parameters.SelectedItem = blackboxchannel_9.Parameters.Items.First(p => p.Name.Contains("ID_16_Name"));
                }
                else if (addr3800[i] == 3871)
                {
                    BlackBoxChannel blackboxchannel_10 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_10.Parameters.SelectedItem = blackboxchannel_10.Parameters.Items.First(p => p.Name.Contains("ID_17_Name"));
                }
                else if (addr3800[i] == 3872)
                {
                    BlackBoxChannel blackboxchannel_11 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_11.Parameters.SelectedItem = blackboxchannel_11.Parameters.Items.First(p => p.Name.Contains("ID_18_Name"));
                }
                else if (addr3800[i] == 3873)
                {
                    BlackBoxChannel blackboxchannel_12 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_12.Parameters.SelectedItem = blackboxchannel_12.Parameters.Items.First(p => p.Name.Contains("ID_19_Name"));
                }
                else if (addr3800[i] == 3874)
                {
                    BlackBoxChannel blackboxchannel_13 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_13.Parameters.SelectedItem = blackboxchannel_13.Parameters.Items.First(p => p.Name.Contains("ID_20_Name"));
                }
                else if (addr3800[i] == 3875)
                {
                    BlackBoxChannel blackboxchannel_14 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_14.Parameters.SelectedItem = blackboxchannel_14.Parameters.Items.First(p => p.Name.Contains("ID_21_Name"));
                }
                else if (addr3800[i] == 3882)
                {
                    BlackBoxChannel blackboxchannel_15 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_15.Parameters.SelectedItem = blackboxchannel_15.Parameters.Items.First(p => p.Name.Contains("ID_40_Name"));
                }
                else if (addr3800[i] == 3884)
                {
                    BlackBoxChannel blackboxchannel_16 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_16.Parameters.SelectedItem = blackboxchannel_16.Parameters.Items.First(p => p.Name.Contains("ID_43_Name"));
                }
                else if (addr3800[i] == 3885)
                {
                    BlackBoxChannel blackboxchannel_17 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_17.Parameters.SelectedItem = blackboxchannel_17.Parameters.Items.First(p => p.Name.Contains("ID_44_Name"));
                }
                else if (addr3800[i] == 3886)
                {
                    BlackBoxChannel blackboxchannel_18 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_18.Parameters.SelectedItem = blackboxchannel_18.Parameters.Items.First(p => p.Name.Contains("ID_45_Name"));
                }
                else if (addr3800[i] == 3887)
                {
                    BlackBoxChannel blackboxchannel_19 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_19.Parameters.SelectedItem = blackboxchannel_19.Parameters.Items.First(p => p.Name.Contains("ID_46_Name"));
                }
                else if (addr3800[i] == 3898)
                {
                    BlackBoxChannel blackboxchannel_20 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_20.Parameters.SelectedItem = blackboxchannel_20.Parameters.Items.First(p => p.Name.Contains("ID_64_Name"));
                }
                else if (addr3800[i] == 3899)
                {
                    BlackBoxChannel blackboxchannel_21 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_21.Parameters.SelectedItem = blackboxchannel_21.Parameters.Items.First(p => p.Name.Contains("ID_58_Name"));
                }
                else if (addr3800[i] == 3903)
                {
                    BlackBoxChannel blackboxchannel_22 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_22.Parameters.SelectedItem = blackboxchannel_22.Parameters.Items.First(p => p.Name.Contains("ID_47_Name"));
                }
                else if (addr3800[i] == 3908)
                {
                    BlackBoxChannel blackboxchannel_23 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_23.Parameters.SelectedItem = blackboxchannel_23.Parameters.Items.First(p => p.Name.Contains("ID_48_Name"));
                }
                else if (addr3800[i] == 3909)
                {
                    BlackBoxChannel blackboxchannel_24 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_24.Parameters.SelectedItem = blackboxchannel_24.Parameters.Items.First(p => p.Name.Contains("ID_49_Name"));
                }
                else if (addr3800[i] == 3910)
                {
                    BlackBoxChannel blackboxchannel_25 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_25.Parameters.SelectedItem = blackboxchannel_25.Parameters.Items.First(p => p.Name.Contains("ID_50_Name"));
                }
                else if (addr3800[i] == 3911)
                {
                    BlackBoxChannel blackboxchannel_26 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_26.Parameters.SelectedItem = blackboxchannel_26.Parameters.Items.First(p => p.Name.Contains("ID_51_Name"));
                }
                else if (addr3800[i] == 3912)
                {
                    BlackBoxChannel blackboxchannel_27 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_27.Parameters.SelectedItem = blackboxchannel_27.Parameters.Items.First(p => p.Name.Contains("ID_52_Name"));
                }
                else if (addr3800[i] == 3914)
                {
                    BlackBoxChannel blackboxchannel_28 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_28.Parameters.SelectedItem = blackboxchannel_28.Parameters.Items.First(p => p.Name.Contains("ID_55_Name"));
                }
                else if (addr3800[i] == 3916)
                {
                    BlackBoxChannel blackboxchannel_29 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_29.Parameters.SelectedItem = blackboxchannel_29.Parameters.Items.First(p => p.Name.Contains("ID_63_Name"));
                }
                else
                {
                    // Any value not listed above selects the channel's first item, which
                    // InitializeSampleParametersAsync makes the "None" placeholder.
                    BlackBoxChannel blackboxchannel_30 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_30.Parameters.SelectedItem = blackboxchannel_30.Parameters.Items[0];
                }
            }
        }
        
        /// <summary>
        /// 读取所选区域中各通道的采样地址，并选中对应的采样参数
        /// </summary>
        public async void ChannellistCheck()
        {
            // Same mapping as OnEnterChannellistCheck, but the 16 channel values are read from
            // address 8720, which AreaChanged reads after switching the recording area.
            List<int> addr3800 = (await _servo.ReadRangeAsync(8720u, 16u)).ToList();
            for (int i = 0; i < addr3800.Count(); i++)
            {
                if (addr3800[i] == 3856)
                {
                    BlackBoxChannel blackboxchannel_0 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_0.Parameters.SelectedItem = blackboxchannel_0.Parameters.Items.First(p => p.Name.Contains("ID_36_Name"));
                }
                else if (addr3800[i] == 3857)
                {
                    BlackBoxChannel blackboxchannel_1 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_1.Parameters.SelectedItem = blackboxchannel_1.Parameters.Items.First(p => p.Name.Contains("ID_23_Name"));
                }
                else if (addr3800[i] == 3858)
                {
                    BlackBoxChannel blackboxchannel_2 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_2.Parameters.SelectedItem = blackboxchannel_2.Parameters.Items.First(p => p.Name.Contains("ID_3_Name"));
                }
                else if (addr3800[i] == 3859)
                {
                    BlackBoxChannel blackboxchannel_3 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_3.Parameters.SelectedItem = blackboxchannel_3.Parameters.Items.First(p => p.Name.Contains("ID_4_Name"));
                }
                else if (addr3800[i] == 3862)
                {
                    BlackBoxChannel blackboxchannel_4 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_4.Parameters.SelectedItem = blackboxchannel_4.Parameters.Items.First(p => p.Name.Contains("ID_5_Name"));
                }
                else if (addr3800[i] == 3890)
                {
                    BlackBoxChannel blackboxchannel_5 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_5.Parameters.SelectedItem = blackboxchannel_5.Parameters.Items.First(p => p.Name.Contains("ID_8_Name"));
                }
                else if (addr3800[i] == 3894)
                {
                    BlackBoxChannel blackboxchannel_6 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_6.Parameters.SelectedItem = blackboxchannel_6.Parameters.Items.First(p => p.Name.Contains("ID_11_Name"));
                }
                else if (addr3800[i] == 3868)
                {
                    BlackBoxChannel blackboxchannel_7 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_7.Parameters.SelectedItem = blackboxchannel_7.Parameters.Items.First(p => p.Name.Contains("ID_14_Name"));
                }
                else if (addr3800[i] == 3869)
                {
                    BlackBoxChannel blackboxchannel_8 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_8.Parameters.SelectedItem = blackboxchannel_8.Parameters.Items.First(p => p.Name.Contains("ID_15_Name"));
                }
                else if (addr3800[i] == 3870)
                {
                    BlackBoxChannel blackboxchannel_9 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_9.Parameters.SelectedItem = blackboxchannel_9.Parameters.Items.First(p => p.Name.Contains("ID_16_Name"));
                }
                else if (addr3800[i] == 3871)
                {
                    BlackBoxChannel blackboxchannel_10 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_10.Parameters.SelectedItem = blackboxchannel_10.Parameters.Items.First(p => p.Name.Contains("ID_17_Name"));
                }
                else if (addr3800[i] == 3872)
                {
                    BlackBoxChannel blackboxchannel_11 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_11.Parameters.SelectedItem = blackboxchannel_11.Parameters.Items.First(p => p.Name.Contains("ID_18_Name"));
                }
                else if (addr3800[i] == 3873)
                {
                    BlackBoxChannel blackboxchannel_12 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_12.Parameters.SelectedItem = blackboxchannel_12.Parameters.Items.First(p => p.Name.Contains("ID_19_Name"));
                }
                else if (addr3800[i] == 3874)
                {
                    BlackBoxChannel blackboxchannel_13 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_13.Parameters.SelectedItem = blackboxchannel_13.Parameters.Items.First(p => p.Name.Contains("ID_20_Name"));
                }
                else if (addr3800[i] == 3875)
                {
                    BlackBoxChannel blackboxchannel_14 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_14.Parameters.SelectedItem = blackboxchannel_14.Parameters.Items.First(p => p.Name.Contains("ID_21_Name"));
                }
                else if (addr3800[i] == 3882)
                {
                    BlackBoxChannel blackboxchannel_15 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_15.Parameters.SelectedItem = blackboxchannel_15.Parameters.Items.First(p => p.Name.Contains("ID_40_Name"));
                }
                else if (addr3800[i] == 3884)
                {
                    BlackBoxChannel blackboxchannel_16 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_16.Parameters.SelectedItem = blackboxchannel_16.Parameters.Items.First(p => p.Name.Contains("ID_43_Name"));
                }
                else if (addr3800[i] == 3885)
                {
                    BlackBoxChannel blackboxchannel_17 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_17.Parameters.SelectedItem = blackboxchannel_17.Parameters.Items.First(p => p.Name.Contains("ID_44_Name"));
                }
                else if (addr3800[i] == 3886)
                {
                    BlackBoxChannel blackboxchannel_18 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_18.Parameters.SelectedItem = blackboxchannel_18.Parameters.Items.First(p => p.Name.Contains("ID_45_Name"));
                }
                else if (addr3800[i] == 3887)
                {
                    BlackBoxChannel blackboxchannel_19 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_19.Parameters.SelectedItem = blackboxchannel_19.Parameters.Items.First(p => p.Name.Contains("ID_46_Name"));
                }
                else if (addr3800[i] == 3898)
                {
                    BlackBoxChannel blackboxchannel_20 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_20.Parameters.SelectedItem = blackboxchannel_20.Parameters.Items.First(p => p.Name.Contains("ID_64_Name"));
                }
                else if (addr3800[i] == 3899)
                {
                    BlackBoxChannel blackboxchannel_21 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_21.Parameters.SelectedItem = blackboxchannel_21.Parameters.Items.First(p => p.Name.Contains("ID_58_Name"));
                }
                else if (addr3800[i] == 3903)
                {
                    BlackBoxChannel blackboxchannel_22 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_22.Parameters.SelectedItem = blackboxchannel_22.Parameters.Items.First(p => p.Name.Contains("ID_47_Name"));
                }
                else if (addr3800[i] == 3908)
                {
                    BlackBoxChannel blackboxchannel_23 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_23.Parameters.SelectedItem = blackboxchannel_23.Parameters.Items.First(p => p.Name.Contains("ID_48_Name"));
                }
                else if (addr3800[i] == 3909)
                {
                    BlackBoxChannel blackboxchannel_24 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_24.Parameters.SelectedItem = blackboxchannel_24.Parameters.Items.First(p => p.Name.Contains("ID_49_Name"));
                }
                else if (addr3800[i] == 3910)
                {
                    BlackBoxChannel blackboxchannel_25 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_25.Parameters.SelectedItem = blackboxchannel_25.Parameters.Items.First(p => p.Name.Contains("ID_50_Name"));
                }
                else if (addr3800[i] == 3911)
                {
                    BlackBoxChannel blackboxchannel_26 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_26.Parameters.SelectedItem = blackboxchannel_26.Parameters.Items.First(p => p.Name.Contains("ID_51_Name"));
                }
                else if (addr3800[i] == 3912)
                {
                    BlackBoxChannel blackboxchannel_27 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_27.Parameters.SelectedItem = blackboxchannel_27.Parameters.Items.First(p => p.Name.Contains("ID_52_Name"));
                }
                else if (addr3800[i] == 3914)
                {
                    BlackBoxChannel blackboxchannel_28 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_28.Parameters.SelectedItem = blackboxchannel_28.Parameters.Items.First(p => p.Name.Contains("ID_55_Name"));
                }
                else if (addr3800[i] == 3916)
                {
                    BlackBoxChannel blackboxchannel_29 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_29.Parameters.SelectedItem = blackboxchannel_29.Parameters.Items.First(p => p.Name.Contains("ID_63_Name"));
                }
                else
                {
                    BlackBoxChannel blackboxchannel_30 = Model.BlackBoxChannelCollection[i];
                    blackboxchannel_30.Parameters.SelectedItem = blackboxchannel_30.Parameters.Items[0];
                }

            }
        }
        private async void AreaChanged()
        {
            // Clears the displayed waveform first so data from the previous area is not shown
            // alongside the new area's settings.
            Model.Erase();
            // These checks compare against the localized entries in BlackBoxAreaSelect. When
            // neither entry matches, nothing is written to
            // 8226, and the period, pre-trigger and channels are still read for whichever
            // recording the drive currently has selected.
            if (BlackBoxAreaSelected == BlackBoxAreaSelect[0])
            {
                // The drive is told which recording to expose: 1 for the first list entry, 2 for
                // the second.
                await _servo.WriteAsync(8226u, 1);
            }

            if (BlackBoxAreaSelected == BlackBoxAreaSelect[1])
            {
                await _servo.WriteAsync(8226u, 2);
            }
            // Sample period is read back after the area write, so it reflects the newly selected
            // recording.
            Model.SamplePeriod = await _servo.ReadAsync(8705u);
            // The pre-trigger value shown is the drive's value divided by 5; for example, a
            // reading of 500 displays as 100.
            Model.PreTriggerPP = await _servo.ReadAsync(8707u) / 5;
            // ChannellistCheck is async void and not awaited, so the lines below run as soon as
            // its first read starts, before the channel selections are applied.
            ChannellistCheck();
            // Static flag on BlackBoxChannel, so hiding the Y axis here affects every channel
            // instance.
            BlackBoxChannel._showYAxis = false;
            ShowAlarmPositionEnable = false;
        }

        #region Methods
        /// <summary>
        /// 停止示波器采样
        /// </summary>
        /// <returns></returns>
        protected virtual Task StopSample()
        {
            // Base version returns a new Task object; derived classes override this with the real
            // stop sequence, which OnConnect calls after an abnormal disconnect.
            return new Task(() => { });
        }

        /// <summary>
        /// 设置采样通道0的数据类型
        /// </summary>
        /// <returns></returns>
        protected async Task SetChannel0SampleObjectDataType()
        {
            try
            {
                // Channel 0's selected data type is written as its integer enum value to the
                // address from the servo's old-style command configuration.
                var value = (int)Model.BlackBoxChannelCollection[0].SelecteSpecifyDataType.SpecifyDataType;
                await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscillscope_SampleObjectDataTypeAddress, value);
            }
            catch (Exception e)
            {
                // The failure is logged and then rethrown, so callers still see the exception.
                _logger.Error(e, "Failed to set channel 0 sample object data type.");
                throw e;
            }
        }

        /// <summary>
        /// 重置采样启动、绘图状态
        /// </summary>
        /// <returns></returns>
        protected async Task ResetSampleStatus()
        {
            // Progress is reset before anything else so the view shows an empty progress bar while
            // stopping.
            Model.ProgressValue = 0;
            // Cancelling the old token first makes any tasks still running from a previous start
            // stop before the stop request is sent.
            _cts?.Cancel();
            // Awaited so the drive has acknowledged the stop before the model restarts.
            await SendStopAsync();
            Model.Start();
            // A fresh recording has not been saved yet, so the saved flag is cleared.
            _dataHasBeenSaved = false;
            // The new token source is created last, after the old one has been cancelled, so later
            // work listens on a clean token.
            _cts = new CancellationTokenSource();
        }
        #endregion

        /// <summary>
        /// 启动示波器采样
        /// </summary>
        public abstract Task SendStartCommandAsync();

        /// <summary>
        /// 停止采样
        /// </summary>
        /// <returns></returns>
        public abstract Task SampleStopAsync();

        /// <summary>
        /// 设置采样参数
        /// </summary>
        /// <returns></returns>
        public abstract Task SetSampleParametersAsync();

        /// <summary>
        /// 设置采样周期
        /// </summary>
        /// <returns></returns>
        public abstract Task SetSamplingPeriodAsync();

        /// <summary>
        /// 视图加载完成
        /// </summary>
        public abstract void OnLoaded();

        /// <summary>
        /// Returns a fixed scaling factor for the motor power level. X7NA series servos always get
        /// 0.3536 without reading the drive; other servos read a bit field from the configured
        /// register.
        /// </summary>
        private async Task<double> ConvertMotorPowerToKRatioAsync()
        {
            if (_servo.ServoNumber.Series == ServoSeries.X7NA)
            {
                return 0.3536;
            }
            // Address and bit position come from the servo's configuration; a missing bit number
            // is treated as a configuration error and throws.
            var level = _servo.ServoConfig.OldServoCommands.Oscilloscope_MotorPowerLevelCommand.Address;
            var bitNumber = _servo.ServoConfig.OldServoCommands.Oscilloscope_MotorPowerLevelCommand.BitNumber;
            if (!bitNumber.HasValue)
            {
                throw new InvalidOperationException("Oscilloscope motor power level address bit number is null.");
            }
            // The register value is read, cast to uint and passed to Methods.GetNumberBit with the
            // configured bit number; the result selects the factor below.
            var bits = Methods.GetNumberBit((uint)await _servo.ReadAsync(new OldServoCommand { Address = level }), (int)bitNumber.Value, 16);
            // Fields 0–5, 14 and 15 map to 0.1768, fields 6–8 to 0.3536 and fields 9–13 to 0.7072.
            // For example, a field value of 10 yields 0.7072.
            switch (bits)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 14:
                case 15:
                    return 0.1768;
                case 6:
                case 7:
                case 8:
                    return 0.3536;
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                    return 0.7072;
                // Any other value throws ArgumentOutOfRangeException, which propagates to
                // GetCurrentIntensityPercentageRatioAsync.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 读取各电机额定电流（电流上限）与电机功率等级，换算出电流上下限百分比之间的比率。电机功率等级励磁数值只在老架构的伺服中使用。
        /// </summary>
        protected async Task GetCurrentIntensityPercentageRatioAsync()
        {
            // The list is rebuilt on every call, so callers must rerun this after the motor set
            // changes; SetTriggerThresdholdAsync and SaveData index it by axis.
            _currentIntensityPercentageRatios = new List<double>();

            // With 16 oscilloscope channels the list gets one entry per motor, indexed by axis;
            // otherwise it gets one entry only.
            if (_servo.ServoConfig.OldServoCommands.Oscilloscope_ChannelsCount == 16)
            {
                uint axisIndex = 0;
                while (axisIndex < _servo.Motors.Count())
                {
                    // Each motor's rated-current register is at the base address plus axisIndex
                    // times the motor address offset; for example, base 1000, offset 200 and axis
                    // 2 give address 1400.
                    var command = new OldServoCommand
                    {
                        Address = _servo.ServoConfig.OldServoCommands.Oscilloscope_RatedCurrentIntensityCommand.Address
                                  + axisIndex * _servo.ServoConfig.MotorConfiguration.AddressOffset
                    };
                    var ratedCurrentIntensity = await _servo.ReadAsync(command);
                    // Ratio is 100 divided by the rated current, computed in double; a rated value
                    // of 250 gives 0.4.
                    var ratio = 100.0 / ratedCurrentIntensity;
                    _currentIntensityPercentageRatios.Add(ratio);

                    axisIndex++;
                }
            }
            else
            {
                // A single rated-current read without an axis offset, used for servos without 16
                // channels.
                var ratedCurrentIntensity = await _servo.ReadAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_RatedCurrentIntensityCommand);
                var k = await ConvertMotorPowerToKRatioAsync();
                // The power factor scales the ratio: k 0.3536 with rated value 200 gives 0.3536 ×
                // 100 / 200 = 0.1768.
                _currentIntensityPercentageRatios.Add(k * 100.0 / ratedCurrentIntensity);
            }
        }

        /// <summary>
        /// 检查是否存在可见的采样通道
        /// </summary>
        protected bool CheckIfHasVisiableChannel()
        {
            var hasVisiableChannel = false;
            // ORs IsVisible across all channels; an empty collection leaves the result false.
            Model.BlackBoxChannelCollection.ForEach(c => hasVisiableChannel |= c.Series.IsVisible);
            return hasVisiableChannel;
        }

        /// <summary>
        /// 采样触发阈值设定
        /// </summary>
        protected async Task SetTriggerThresdholdAsync()
        {
            var triggerThreshold = Model.TriggerThreshold;
            // For serial servos, when channel 0's parameter is tied to rated current, the user's
            // percentage is converted back to drive units using that axis's ratio. The list must
            // already be filled by GetCurrentIntensityPercentageRatioAsync.
            if (_servo is SerialServo && Model.BlackBoxChannelCollection[0].SelectedParameter.Property.HasFlag(OscilloscopeParameterProperty.Related2RateCurrent))
            {
                // Example: a threshold of 50 with ratio 0.4 becomes 125 before it is written.
                triggerThreshold /= _currentIntensityPercentageRatios[Model.BlackBoxChannelCollection[0].SelectedParameter.AxisIndex];
            }

            ushort high, high1, low2, low;
            // In 16-channel mode the threshold's width follows channel 0's selected data type;
            // otherwise the threshold is always written as two 16-bit words.
            if (_servo.ServoConfig.OldServoCommands.Oscilloscope_ChannelsCount == 16)
            {
                var specifyDataType = Model.BlackBoxChannelCollection[0].SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum();
                try
                {
                    switch (specifyDataType)
                    {
                        case SpecifyDataType.Int16:
                        case SpecifyDataType.Int16U:
                            // For 16-bit types the double is cast to short and written to the
                            // low-order address only; the cast drops the fraction.
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand.Address,
                                                    (short)triggerThreshold);
                            break;
                        case SpecifyDataType.Int32:
                        case SpecifyDataType.Int32U:
                            // The value is truncated to long, so 12.7 becomes 12, and split into
                            // two 16-bit words; the low word is written before the high word.
                            high = ((long)triggerThreshold).GetHigh16Bit();
                            low = ((long)triggerThreshold).GetLow16Bit();
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand, low);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command, high);
                            break;
                        case SpecifyDataType.Float:
                            // For float, the value is cast to float and its two 16-bit halves are
                            // written in the same low-then-high order as the 32-bit case.
                            var fHigh = ((float)triggerThreshold).GetFloatHigh16Bit();
                            var fLow = ((float)triggerThreshold).GetFloatLow16Bit();
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand, fLow);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command, fHigh);
                            break;
                        case SpecifyDataType.Int64:
                        case SpecifyDataType.Int64U:
                            // For 64-bit types, four 16-bit words are written to four configured
                            // registers, from the lowest-order word to the highest.
                            high = ((ulong)(long)triggerThreshold).GetHigh32Bit2();
                            high1 = ((ulong)(long)triggerThreshold).GetHigh32Bit1();
                            low2 = ((ulong)(long)triggerThreshold).GetLow32Bit2();
                            low = ((ulong)(long)triggerThreshold).GetLow32Bit1();
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand, low);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrder2Command, low2);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrderCommand, high1);
                            await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrder2Command, high);
                            break;
                        default:
                            // Any other data type, including a selection that cannot be resolved,
                            // throws NotSupportedException, which the catch logs and rethrows.
                            throw new NotSupportedException($"Not support {specifyDataType} now.");
                    }
                }
                catch (Exception e)
                {
                    // The log shows the model's unscaled threshold, not the value actually sent
                    // after ratio scaling.
                    _logger.Error(e, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw e;
                }
            }
            else
            {
                // Outside 16-channel mode the threshold is always truncated to long and sent as
                // low and high 16-bit words, regardless of channel data type.
                high = ((long)triggerThreshold).GetHigh16Bit();
                low = ((long)triggerThreshold).GetLow16Bit();
                try
                {
                    // Here the high word goes to the high-order register, unlike the 16-channel
                    // 32-bit case, which uses the second low-order register.
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdLowOrderCommand, low);
                    await _servo.WriteAsync(_servo.ServoConfig.OldServoCommands.Oscilloscope_TriggerThresholdHighOrderCommand, high);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to set trigger threshold to {0}.", Model.TriggerThreshold);
                    throw e;
                }
            }
        }

        /// <summary>
        /// 获取已选电机的名称，用于"保存为文件"功能的隐式文件名。
        /// </summary>
        protected string GetSelectedMotorNames()
        {
            // Collects motor numbers from channels that are shown and hold data, and returns their
            // names for use in file names.
            var selectedAxisNumber = new List<uint>();
            //找出所有要采样的电机的序号（去重）
            foreach (var channel in Model.BlackBoxChannelCollection)
            {
                // Only channels whose Y axis is visible, whose display name starts with "#"
                // followed by a positive number without a leading zero (for example "#2 Speed"
                // gives 2), and that have points count. When the name has no match, the parse
                // fails and the channel is skipped.
                if (channel.YAxis.IsAxisVisible
                    && uint.TryParse(Regex.Match(channel.DisplayName, @"^#([1-9][0-9]*)").Groups[1].Value, out var n)
                    && !selectedAxisNumber.Contains(n) && channel.Series.Points.Count > 0)
                {
                    selectedAxisNumber.Add(n);
                }
            }

            // When no channel qualifies, motor 1 is used so the file name still names a motor.
            if (selectedAxisNumber.Count == 0) selectedAxisNumber.Add(1);

            // Motor numbers are 1-based while AxisNumber is 0-based, hence the +1. Names are
            // joined with a leading space each, so motors A and B give " A B".
            return _servo.Motors.ToList().FindAll(m => selectedAxisNumber.Contains(m.AxisNumber + 1u)).Aggregate("", (total, next) => total + " " + next.Name);
        }

        #region Events
        // 客户端连接所发生的事情
        private async void OnConnect(ConnectEventArgs args)
        {
            // Only events for this view's servo are handled; others are ignored.
            if (args.ConnectedServo.Equals(_servo))
            {
                // The stored reference is replaced with the event's servo instance, so later calls
                // use the object the connection event reported.
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);

                // An unsuccessful connect event is treated as an abnormal disconnect; sampling is
                // stopped only if it was started and the servo is not Free.
                if (!args.Successful)
                {
                    // 异常断开
                    if (Started && _servo.Status != ServoStatus.Free)
                    {
                        try
                        {
                            // StopSample runs only after the delay; any error from it is logged
                            // and not rethrown, because an async void handler has no caller to
                            // receive it.
                            await Task.Delay(500);//此处必须加延时
                            await StopSample();
                        }
                        catch (Exception e)
                        {
                            // Logged only; Started is not changed here.
                            _logger.Error(e, "Failed to stop Oscilloscope or Trace sampling in PanelOp.");
                        }
                    }
                }
            }
        }
        #endregion

        #region Some Irrelevant Commands
        private async void Stop_Command_OnExecute(object obj)
        {
            // A null argument applies to this view; a non-null argument must be this view's servo,
            // otherwise the call is ignored, so a disconnect of one servo does not stop other
            // servos' views.
            if (obj != null && !_servo.Equals(obj as IServo))
            {
                return;
            }

            // Stopping is local: the token is cancelled and Started cleared, but no stop request
            // is sent to the drive from here.
            if (Started)
            {
                // Cancellation stops the pending asynchronous start and transfer tasks that listen
                // on _cts.
                _cts?.Cancel();
                Started = false;
            }
        }
        #endregion

        /// <summary>
        /// 多语言变化
        /// </summary>
        /// <param name="args"></param>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            // Base localization runs first, then the model's own texts, then the event, so
            // property-grid subscribers rebuild against already-updated strings.
            base.OnLocalized(args);
            
            Model.OnLocalized();
            // Sender is this view model; no arguments are passed.
            UpdateProGridEvent?.Invoke(this, EventArgs.Empty);
        }

        public async void OnRender()
        {
            // Reset uses _channelsCount, which must be set before rendering; async void, so the
            // view does not wait for the parameter lists.
            Model.Reset(_channelsCount);
            // The parameter lists are filled only after the model reset, since initialization
            // iterates the freshly reset channel collection.
            await InitializeSampleParametersAsync();
        }

        /// <summary>
        /// 列出黑匣子波形包可提供的采样参数
        /// </summary>
        private async Task InitializeSampleParametersAsync()
        {
            // 界面初始化期间不允许改变采样数量
            Model.InitializedSampleParameters = false;

            var servoNumber = _servo.ServoNumber;

            // 初始化采样参数
            foreach (var blackBoxChannel in Model.BlackBoxChannelCollection)
            {
                // Every channel list is cleared and gets a "None" entry first, so index 0 always
                // exists and is the fallback selection elsewhere.
                blackBoxChannel.Parameters.Items.Clear();
                blackBoxChannel.Parameters.Items.Add(new BlackBoxOscilloscopeParameter
                {
                    Name = "None",
                    Address = 0,
                    DataType = DataType.Int16U,
                    Authority = Authority.Minimum,
                });
            }
            // Parameters are loaded once per motor; each pass fetches a fresh list from the data
            // service by servo number, so each axis gets its own parameter objects.
            for (int axisIndex = 0; axisIndex < _servo.Motors.Count(); axisIndex++)
            {
                var items = await DataService.GetItemsAsync<BlackBoxOscilloscopeParameter>(servoNumber.ToString());
                foreach (var p in items)
                {
                    p.AxisIndex = axisIndex;
                    // Each parameter's address is shifted by the motor offset; address 1000 with
                    // offset 200 becomes 1400 for axis 2.
                    p.Address += (int)(axisIndex * _servo.ServoConfig.MotorConfiguration.AddressOffset);
                }
                // Sorting precedes linking so parents and children are in order, and child entries
                // (those with SubNo) are then dropped from the top-level list.
                items.Sort();
                items.LinkParentAndChildren();
                items.RemoveAll(p => p.SubNo != null);
                foreach (var item in items)
                {
                    for (var i = 0; i < Model.BlackBoxChannelCollection.Count; i++)
                    {
                        var channel = Model.BlackBoxChannelCollection[i];
                        // A parameter with no children goes to every channel. One with N children
                        // goes only to channels whose index is a multiple of N; for example, 4
                        // children give channels 0, 4, 8 and 12. The Count == 0 test runs first
                        // and avoids a modulo by zero.
                        if (item.Children.Count == 0 || i % item.Children.Count == 0)
                        {
                            channel.Parameters.Items.Add(item);
                        }
                    }
                }

                // 初始化通道控件
                for (var i = 0; i < Model.BlackBoxChannelCollection.Count; i++)
                {
                    var channel = Model.BlackBoxChannelCollection[i];
                    channel.SpecifyDataTypes.Items.Clear();
                    // Data types offered depend on the channel's slot within each group of four:
                    // slot 0 allows every width, slots 1 and 2 allow up to 32-bit and float, slot
                    // 3 allows only 16-bit. These widths match the slot counts in
                    // CalculateChannelCount.
                    switch (channel.Index % 4)
                    {
                        case 0:
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16U
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int32
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int32U
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int64
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int64U
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Float
                            });
                            break;
                        case 1:
                        case 2:
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16U
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int32
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int32U
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Float
                            });
                            break;
                        // The last slot of a group of four offers only the two 16-bit types.
                        case 3:
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16
                            });
                            channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager)
                            {
                                SpecifyDataType = SpecifyDataType.Int16U
                            });
                            break;
                    }

                    // Default parameters are chosen by channel position; First returns the
                    // earliest match, and earlier axes' parameters were added first. The default
                    // data-type options are rebuilt for every motor pass.
                    switch (i)
                    {
                        case 0:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_36_Name"));
                            break;
                        case 1:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_23_Name"));
                            break;
                        case 2:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_15_Name"));
                            break;
                        case 3:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_14_Name"));
                            break;
                        case 4:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_8_Name"));
                            break;
                        case 8:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_58_Name"));
                            break;
                        case 10:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_46_Name"));
                            break;
                        case 11:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_47_Name"));
                            break;
                        case 12:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_48_Name"));
                            break;
                        case 13:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_49_Name"));
                            break;
                        case 14:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_63_Name"));
                            break;
                        case 15:
                            channel.Parameters.SelectedItem = channel.Parameters.Items.First(p => p.Name.Contains("ID_4_Name"));
                            break;
                        default:
                            // Channels without a default pick the "None" placeholder added above.
                            channel.Parameters.SelectedItem = channel.Parameters.Items[0];
                            break;
                    }

                    // The data-type selection is set from the channel after its parameter is
                    // chosen.
                    channel.SpecifyDataTypes.SelectedItem = channel.GetSpecifyDataType();
                }
            }


            // Only administrators get an extra custom-address entry per channel and the ability to
            // edit addresses; the authority is checked at initialization time only.
            if (_servo.CurrentAuthority == Authority.Administrator)
            {
                for (var i = 0; i < Model.BlackBoxChannelCollection.Count; i++)
                {
                    Model.BlackBoxChannelCollection[i].Parameters.Items.Add(new BlackBoxOscilloscopeParameter
                    {
                        Name = "OtherSampleParameter",
                        Address = 0,
                        Authority = Authority.Administrator,
                        DataType = DataType.Int16U,
                    });
                }
                // Enables address entry on every channel once the administrator entry has been
                // added.
                Model.BlackBoxChannelCollection.ForEach(c => c.EnableSpecifyAddress = true);
            }

            // Set last so the sample count can change only after all lists are complete.
            Model.InitializedSampleParameters = true;
        }

        /// <summary>
        /// 保存采样波形
        /// </summary>
        protected async void SaveData()
        {
            _ = Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "BlackBoxTriggerMode").GetAttribute<DisplayAttribute>().Name;
            _ = Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "PreTriggerPP").GetAttribute<DisplayAttribute>().Name;
            _ = Methods.GetProperty(typeof(BlackBoxOscilloscopeModel), "SamplePeriod").GetAttribute<DisplayAttribute>().Name;
            // The motor names feed both the saved record and the default file name.
            var motorNames = GetSelectedMotorNames();
            var linesToSave = new SavedLines
            {
                ServoName = _servo.Name,
                MotorNames = motorNames,
                Type = SavedLinesType.XY,
                Title = "OscilloscopeData",
                EsProperties = new List<EsProperty>
                {
                    new EsProperty
                    {
                        // Trigger mode is stored as the enum type name plus "_" plus the value,
                        // used for both the ID and the value.
                        Name = "BlackBoxTriggerMode",
                        ValueId = typeof(BlackBoxTriggerMode).Name + "_" + Model.BlackBoxTriggerMode,
                        Value = typeof(BlackBoxTriggerMode).Name + "_" + Model.BlackBoxTriggerMode,
                    },
                    new EsProperty { Name = "TriggerThreshold", ValueId = nameof(Model.TriggerThreshold), Value = Model.TriggerThreshold },
                    new EsProperty { Name = "SamplePeriod", ValueId = nameof(Model.SamplePeriod), Value = Model.SamplePeriod },
                    new EsProperty { Value = _servo is SerialServo ? _currentIntensityPercentageRatios.First() : 1.0 , IsVisible = false},
                }
            };
            // The time axis is saved first; each channel with data then adds its own Y axis and
            // series, keyed so the series can find its axes again.
            linesToSave.EsLinearAxises.Add(new EsLinearAxis
            {
                Key = Model.XAxis.Key,
                Angle = Model.XAxis.Angle,
                Title = "Time",
                Unit = "Millisecond",
                Position = Model.XAxis.Position,
                PositionTier = Model.XAxis.PositionTier,
                MajorGridlineStyle = Model.XAxis.MajorGridlineStyle,
            });
            foreach (var channel in Model.BlackBoxChannelCollection)
            {
                // Empty channels are skipped entirely, both for axes and series.
                if (channel.Series.Points.Count > 0)
                {
                    linesToSave.EsLinearAxises.Add(new EsLinearAxis
                    {
                        Key = channel.YAxis.Key,
                        Angle = channel.YAxis.Angle,
                        Title = channel.SelectedParameter.Name,
                        Unit = channel.YAxis.Unit,
                        Position = channel.YAxis.Position,
                        PositionTier = channel.YAxis.PositionTier,
                        MajorGridlineStyle = channel.YAxis.MajorGridlineStyle,
                    });
                }

                if (channel.Series.Points.Count > 0)
                {
                    var lineToSave = new EsLineSeries
                    {
                        #region Generic

                        Color = Color.FromArgb(
                            channel.Series.Color.A,
                            channel.Series.Color.R,
                            channel.Series.Color.G,
                            channel.Series.Color.B),
                        LineStyle = channel.Series.LineStyle,
                        Title = channel.SelectedParameter.Name,
                        XAxisKey = channel.Series.XAxisKey,
                        YAxisKey = channel.Series.YAxisKey,

                        #endregion

                        // 下面第6至7个属性是为了重现用
                        AxislIndex = (uint)channel.SelectedParameter.AxisIndex,
                        CurrentIntensityPercentageRatio = _servo is SerialServo ? _currentIntensityPercentageRatios[channel.SelectedParameter.AxisIndex] : 1.0,
                        SampleParameterAddress = channel.SpecifyAddress,
                        Points = channel.Series.Points.Select(p => new System.Windows.Point(p.X, p.Y)).ToArray(),
                        TrackerFormatString = channel.Series.TrackerFormatString
                    };
                    // For administrators the series title becomes the address in hex, padded to
                    // four digits and upper-cased; address 255 gives "0x00FF".
                    if (_servo.CurrentAuthority == Authority.Administrator)
                    {
                        lineToSave.Title = $"{"0x" + Convert.ToString(channel.SelectedParameter.Address, 16).PadLeft(4, '0').ToUpper()}";
                    }

                    linesToSave.EsLineSeries.Add(lineToSave);
                }
            }

            // The default file name combines the localized data label, the motor names and the
            // servo name.
            var dialog = new SaveFileDialog
            {
                Filter = "Text File(*.txt)|*.txt|Oscilloscope Data File|*.esvos|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("BlackBoxData"), motorNames, _servo.Name),
            };
            if (dialog.ShowDialog() == true)
            {
                // A name ending in "txt" (case-sensitive check) selects the comma-separated text
                // export; everything else is serialized as XML.
                if (dialog.FileName.EndsWith("txt"))
                {
                    try
                    {
                        using (var fileStream = new FileStream(dialog.FileName, FileMode.Create))
                        using (var writer = new StreamWriter(fileStream, Encoding.Default))
                        {
                            // Sample time in the header is the interrupt time read from the model
                            // multiplied by the sample period, in microseconds.
                            var sampleInterruptTime = await Model.GetSampleInterruptTimeAsync();
                            writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            // Header lines: timestamp, sample time, then a quoted column name per
                            // channel that has points.
                            writer.WriteLine($"Sample time: {sampleInterruptTime * Model.SamplePeriod}μs");
                            writer.Write($"\"No.\"");
                            foreach (var channel in Model.BlackBoxChannelCollection)
                            {
                                if (channel.Series.Points.Count > 0)
                                {
                                    writer.Write($",\"Channel{channel.Index + 1}-{_localizationManager.GetString(channel.DisplayName)}\"");
                                }
                            }

                            writer.WriteLine();
                            // The longest channel sets how many rows get a row number.
                            var maxPointsNum = 0;
                            Model.BlackBoxChannelCollection.ForEach(c =>
                            {
                                if (c.Series.Points.Count > maxPointsNum)
                                {
                                    maxPointsNum = c.Series.Points.Count;
                                }
                            });
                            // At most 1000 rows are written; points past index 999 are not
                            // exported. Rows beyond the longest channel contain only a line break.
                            for (var i = 0; i < 1000; i++)
                            {
                                // The row number is written only while some channel still has
                                // data.
                                if (i < maxPointsNum)
                                {
                                    writer.Write(i);
                                }
                                foreach (var channel in Model.BlackBoxChannelCollection)
                                {
                                    // A channel that has run out of points writes nothing for that
                                    // row.
                                    if (channel.Series.Points.Count > 0 && i < channel.Series.Points.Count)
                                    {
                                        writer.Write($",{channel.Series.Points[i].Y}");
                                    }
                                }
                                writer.WriteLine();
                            }
                        }
                        // Marked as saved only after the writer and stream are closed without an
                        // exception.
                        _dataHasBeenSaved = true;
                    }
                    catch
                    {
                        // Any failure, including the interrupt-time read, shows a localized "save
                        // failed" notification instead of propagating.
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("FailedToSaveFile"),
                        });
                    }
                }
                else
                {
                    // A failure in the data-file branch is reported to the user, as for text files.
                    try
                    {
                        // The XML file keeps axes, colours, ratios and addresses so the recording
                        // can be reopened.
                        Methods.SerializeObjectToXml(linesToSave, dialog.FileName);
                        _dataHasBeenSaved = true;
                        // The containing folder is opened only after the save flag is set.
                        Methods.OpenContainingFolder(dialog.FileName);
                    }
                    catch
                    {
                        _interactionRequest.Raise(new Notification
                        {
                            Title = _localizationManager.GetString(TitleKey),
                            Content = _localizationManager.GetString("FailedToSaveFile"),
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Counts oscilloscope slots needed by the selected channels: 16-bit types take 1, 32-bit
        /// and float take 2, 64-bit take 4. For example, Int32, Int16 and Int64 give 2 + 1 + 4 = 7.
        /// </summary>
        protected int CalculateChannelCount()
        {
            var channelCount = 0;
            foreach (var blackBoxChannel in Model.BlackBoxChannelCollection)
            {
                // Only channels that are browsable and valid count; other channels add nothing.
                if (blackBoxChannel.Browsable && blackBoxChannel.IsValid)
                {
                    switch (blackBoxChannel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum())
                    {
                        case SpecifyDataType.Int16:
                        case SpecifyDataType.Int16U:
                            // A 16-bit value fills one slot.
                            channelCount++;
                            break;
                        case SpecifyDataType.Int32:
                        case SpecifyDataType.Int32U:
                        case SpecifyDataType.Float:
                            // 32-bit integers and floats fill two slots.
                            channelCount += 2;
                            break;
                        case SpecifyDataType.Int64:
                        case SpecifyDataType.Int64U:
                            // 64-bit values fill four slots; a data type not listed here adds
                            // nothing.
                            channelCount += 4;
                            break;
                    }
                }
            }
            return channelCount;
        }
    }
}
