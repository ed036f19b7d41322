/*
 * Shows the connection state of the current servo and manages its lifetime: it connects through
 * the communication dialog, polls the device once per second while connected, and tears the
 * connection down on request, on error or at exit. Event handlers from the shared Events object
 * drive every step. OnServoConnected starts the polling loop. Disconnect stops the loop before it
 * clears CurrentDevice, updates Model, raises ServoDisConnected and closes the adapter. The fields
 * _cts and _monitoringStatusTask hold the one running loop, so that starting a new loop or
 * stopping it can cancel and await the old one first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Device.Models;
using IXDELIA.PriraDex.Business.Device.Properties;
using IXDELIA.PriraDex.Business.Device.Views;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Device.ViewModels
{
    public class DeviceInfoViewModel : IViewModel
    {
        #region 字段
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cancels the polling loop; StopMonitoringStatusAsync cancels it and puts a fresh source
        /// in its place, and StartMonitoringStatus replaces it again before it starts a new loop.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Task of the latest polling loop, kept so that StopMonitoringStatusAsync can await its
        /// end; it still points to the finished task after the loop exits.
        /// </summary>
        private Task _monitoringStatusTask;
        #endregion

        #region 属性
        public DeviceInfoModel Model { get; } = new DeviceInfoModel();
        #endregion

        #region 构造函数
        /// <summary>
        /// Subscribes to the shared Events; Dispose must detach the same six handlers, or the
        /// shared object keeps calling into this instance.
        /// </summary>
        public DeviceInfoViewModel()
        {
            Events.ServoConnectedEvent += OnServoConnected;
            Events.AlarmStatusChangedEvent += OnAlarmStatusChanged;
            Events.CreateOfflineSeriesEvent += OnCreateOfflineSeries;
            Events.DisConnectToServoEvent += OnDisConnectToServo;
            Events.ApplicationExitEvent += OnApplicationExit;
            Events.OpenCommunicationSettingDialogEvent += OnOpenCommunicationSettingDialog;
        }

        public void Dispose()
        {
            Events.ServoConnectedEvent -= OnServoConnected;
            Events.AlarmStatusChangedEvent -= OnAlarmStatusChanged;
            Events.CreateOfflineSeriesEvent -= OnCreateOfflineSeries;
            Events.DisConnectToServoEvent -= OnDisConnectToServo;
            Events.ApplicationExitEvent -= OnApplicationExit;
            Events.OpenCommunicationSettingDialogEvent -= OnOpenCommunicationSettingDialog;
        }
        #endregion

        #region 方法
        public void OnLoaded(Motor motor = null)
        {
        }

        /// <summary>
        /// async void, so callers such as ConncetionError and OnOpenCommunicationSettingDialog go
        /// on without waiting for the dialog to close.
        /// </summary>
        private static async void Connect()
        {
            await Methods.OpenWindow<CommunicationSettingDialog>();
        }

        /// <summary>
        /// Runs when a poll fails: it disconnects fully first, then offers to reconnect, and only
        /// an OK answer reopens the communication dialog.
        /// </summary>
        private async void ConncetionError()
        {
            await Disconnect();
            if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Error,
                Resources.ConnectionBrokenTip, "PriraDex V3"))
            {
                Connect();
            }
        }

        /// <summary>
        /// Monitoring is stopped before the adapter closes, so any read failure caused by the close
        /// happens with the token already cancelled and does not start ConncetionError again.
        /// </summary>
        private async Task Disconnect()
        {
            await StopMonitoringStatusAsync();
            CurrentDevice.ServoConfiguration.ServoFeatures = new ServoFeatures();
            CurrentDevice.Motors = new List<Motor>();
            CurrentDevice.ServoStatus = ServoStatus.Detached;
            Model.ServoStatus = ServoStatus.Detached;
            Model.IsConnected = false;
            // Model and CurrentDevice are already reset here, so the UI shows Detached even if
            // closing the adapter fails below.
            Events.ServoDisConnected(this);

            try
            {
                Instances.Adapter?.Close();
            }
            catch (System.IO.IOException e)
            {
                // A close failure is only logged; the device counts as detached anyway.
                Logger.Error(e, "Failed to disconnect.");
            }
        }

        /// <summary>
        /// 伺服报警事件处理
        /// </summary>
        private void OnAlarmStatusChanged(object sender, bool e)
        {
            Model.HasAlarm = e;
        }

        /// <summary>
        /// 离线系列事件处理
        /// </summary>
        private void OnCreateOfflineSeries(object sender, ServoSeries e)
        {
            // The event argument is unused; name and status come from CurrentDevice.
            Model.ServoStatus = CurrentDevice.ServoStatus;
            Model.ServoName = CurrentDevice.ServoNumber.Series.ToString();
        }

        /// <summary>
        /// 连接成功事件处理
        /// </summary>
        private async void OnServoConnected(object sender, EventArgs e)
        {
            Model.IsConnected = true;
            Model.ServoName = CurrentDevice?.ServoName;
            Model.ServoNumber = CurrentDevice?.ServoNumber;
            Model.DspVersion = CurrentDevice?.DeviceSoftwareVersion;
            Model.ServoStatus = ServoStatus.Normal;
            // StartMonitoringStatus stops any earlier loop first, so a repeated connect event
            // leaves only one loop running.
            await StartMonitoringStatus();
        }

        /// <summary>
        /// 连接断开事件处理
        /// </summary>
        private async void OnDisConnectToServo(object sender, EventArgs e)
        {
            // Already detached means there is nothing to close, and the user is not asked.
            if (CurrentDevice.ServoStatus == ServoStatus.Detached) return;

            if(MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning, Resources.WarningBeforeDisconnect, "PriraDex V3"))
            {
                Events.RecoverServoStatus(this);
                // Blocks the calling thread for 300 ms between the two events; Disconnect raises
                // ServoDisConnected again afterwards.
                Task.Delay(300).Wait();
                Events.ServoDisConnected(this);
                await Disconnect();
            }
        }

        /// <summary>
        /// Starts the polling loop on the thread pool. Each pass reads the status address, updates
        /// IsConnectedMainPower and waits one second; a cancelled token ends it at the top of the
        /// next pass.
        /// </summary>
        private void MonitorStatus(CancellationToken token)
        {
            _monitoringStatusTask = Task.Run(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        Logger.Info("Prepared to exit stop monitoring servo status.");
                        break;
                    }

                    try
                    {
                        var result = await Instances.Adapter.ReadAsync(ConstantValues.Device_ServoStatusAddress, 0);

                        try
                        {
                            // Errors while decoding the bit are swallowed, so only a failed read
                            // counts as a lost connection.
                            var isConnectedMainPower = Methods.GetNumberBit((uint)result, 5, 2) == 1;
                            CurrentDevice.IsConnectedMainPower = isConnectedMainPower;
                        }
                        catch { }
                        // Cancelling during this wait throws into the catch below, where a
                        // cancelled token is only logged and the loop then exits at the top check.
                        await Task.Delay(TimeSpan.FromMilliseconds(1000), token);
                    }
                    catch (Exception e)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            Logger.Error(e, "Error occured while monitoring servo status.");
                            // ConncetionError awaits this very task through Disconnect, so the
                            // break right after it is what lets that await complete.
                            ConncetionError();
                            break;
                        }

                        Logger.Error(e, "Monitoring servo status task was canceled.");
                    }
                }
            }, token);
        }

        private async Task StartMonitoringStatus()
        {
            await StopMonitoringStatusAsync();
            _cts = new CancellationTokenSource();
            MonitorStatus(_cts.Token);
        }

        private async Task StopMonitoringStatusAsync()
        {
            Logger.Info("Start to stop monitoring servo status.");

            // Cancels the running loop; the source is replaced at once, so a later Cancel call
            // never reuses a source that is already cancelled.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            Logger.Info("Successed to cancel monitoring servo status.");

            if (_monitoringStatusTask != null)
            {
                // Waits until the loop has really left, so no read is still in flight when the
                // caller goes on to reset state or close the adapter.
                await _monitoringStatusTask;
            }
        }

        private async void OnApplicationExit(object sender, EventArgs e)
        {
            // Only a live connection is closed; Detached or Off needs no cleanup.
            if (CurrentDevice.ServoStatus == ServoStatus.Normal)
            {
                await Disconnect();
            }
        }

        private void OnOpenCommunicationSettingDialog(object sender, EventArgs e)
        {
            switch (CurrentDevice.ServoStatus)
            {
                case ServoStatus.Normal:
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Normal, Resources.AlreadyInConnTip,
                        "PriraDex V3");
                    break;
                case ServoStatus.Detached:
                case ServoStatus.Off:
                    Connect();
                    break;
                // Any status other than Normal, Detached or Off throws here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
