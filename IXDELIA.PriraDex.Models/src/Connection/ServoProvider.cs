/*
 * Finds servo drives over serial, USB or EtherCAT, connects a chosen one and then polls every
 * connected drive in the background. Search results stay in _searchResults, and those not in the
 * container's List<IServo> of connected drives are disposed on the next search or on connect.
 * ConnectAsync adds the chosen drive to that list and publishes ConnectEvent. A loop started by
 * the constructor checks each connected drive every 50 ms for presence, alarm codes and panel
 * operation, moving lost drives into _disposedServos so a later connect of the same drive number
 * reuses the old object.
 */
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.EtherCatMasterDataLayer.ECDataStruct;
using LibUsbDotNet.Main;
using NLog;
using Prism.Events;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Connection
{
    public class ServoProvider
    {
        private readonly IContainerProvider _containerProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly IServoFactory _servoFactory;
        private readonly Logger _logger;
        /// <summary>
        /// Drives the monitor loop removed after they stopped answering, at most one per drive
        /// number; ConnectAsync matches new connections against these by number and status.
        /// </summary>
        private List<IServo> _disposedServos = new List<IServo>();//已经添加到到连接中前
        /// <summary>
        /// Drives found by the last search, kept across calls so the next search or a connect can
        /// dispose those that were not connected.
        /// </summary>
        private List<IServo> _searchResults = new List<IServo>();
        /// <summary>
        /// Selected position in the connected list, -1 until SelectedServoChangedEvent supplies
        /// one.
        /// </summary>
        private int _index = -1;
        private bool Ischanged = false;

        public ServoProvider(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _servoFactory = _containerProvider.Resolve<IServoFactory>();
            _eventAggregator = _containerProvider.Resolve<IEventAggregator>();
            _logger = _containerProvider.Resolve<Logger>();
            // The handler only stores the index, which GetCurrentServo reads later.
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(index => _index = index);

            // Starts the endless poll during construction, so each provider instance runs one loop
            // for its lifetime.
            MonitorServos();
        }

        public async Task<IEnumerable<IServo>> SearchAsync(string protocal, int baudRate, string com, byte startAddress, byte endAddress, Action<double> updateProgress, CancellationToken token)
        {

            // The code treats this resolved list as the shared list of connected drives, so
            // results already connected are spared from disposal.
            var connectedServos = _containerProvider.Resolve<List<IServo>>();
            foreach (var s in _searchResults)
            {
                if (!connectedServos.Contains(s))
                {
                    s.Dispose();
                }
            }
            // Clearing after disposal leaves only this search's finds; the same list object is
            // returned every time, so a caller holding an earlier result sees it change.
            _searchResults.Clear();

            switch (protocal)
            {
                case "Serial":
                    {
                        // The counter is an int so an endAddress of 255 does not wrap back to 0.
                        for (int i = startAddress; i <= endAddress; ++i)
                        {
                            // Progress after each address is (address - start) / (end - start) and
                            // is reported in the finally block even after a failed probe: scanning
                            // 1 to 5, address 3 reports 0.5 and address 5 reports 1.0. A start
                            // above the end probes nothing.
                            var address = (byte)i;
                            // Cancellation is checked only before each probe, so a probe already
                            // running finishes, and no further progress is reported after the
                            // break.
                            if (token.IsCancellationRequested) break;
                            // Only the slave address changes between probes; port and baud rate
                            // come from the caller.
                            var communicateConfig = new CommunicateConfig(com, baudRate, address);
                            IServo servo = null;
                            // An exception from the factory or the probe counts as no drive at
                            // that address, and the scan moves on.
                            try
                            {
                                servo = _servoFactory.Create(protocal, communicateConfig);
                                servo.SlaveAddress = address;
                                // Drives that answer are kept; silent ones are disposed at once
                                // rather than held until the next search.
                                if (await servo.ExistAsync())
                                {
                                    _searchResults.Add(servo);
                                }
                                else
                                {
                                    servo.Dispose();
                                }
                            }
                            catch (Exception)
                            {
                                if (servo != null)
                                {
                                    servo.Dispose();
                                }
                            }
                            finally
                            {
                                //send messages to update progress bar
                                updateProgress(1.0 * (address - startAddress) / (endAddress - startAddress));
                            }

                        }

                        break;
                    }

                case "USB":
                    {
                        // The USB probe uses a fixed COM1/9600 config, ignores the caller's port,
                        // rate and address range, and checks for a single drive.
                        var servo = _servoFactory.Create(protocal, new CommunicateConfig("COM1", 9600));
                        if (await servo.ExistAsync())
                        {
                            _searchResults.Add(servo);
                        }
                        break;
                    }
                case "EC":
                    {
                        // Every slave the shared master reports gets its own service, with its
                        // SlaveInfo carried in the config; a null array leaves the result empty.
                        SlaveInfo[] slaves = ECCommunicateService._etherCat.EC_GetSlavesAtOnce();
                        if (slaves != null)
                        {
                            for (int i = 0; i < slaves.Length; i++)
                            {
                                var servo = _servoFactory.Create(protocal, new CommunicateConfig("COM1", 9600, 1, slaves[i]));
                                if (await servo.ExistAsync())
                                {
                                    _searchResults.Add(servo);
                                }
                            }
                        }
                        break;
                    }
            }
            // Returns the live _searchResults list itself, not a copy.
            return _searchResults;
        }

        /// <summary>
        /// Replaces the results with one drive resolved from the container under the protocol name,
        /// without probing hardware; if resolving throws, the result is empty.
        /// </summary>
        public async Task<IEnumerable<IServo>> SearchOfflineAsync(string protocal)
        {
            //释放未被添加到连接列表的servo
            var connectedServos = _containerProvider.Resolve<List<IServo>>();
            foreach (var s in _searchResults)
            {
                if (!connectedServos.Contains(s))
                {
                    s.Dispose();
                }
            }
            _searchResults.Clear();

            IServo servo = null;
            try
            {
                servo = _containerProvider.Resolve<IServo>(protocal);
                _searchResults.Add(servo);
            }
            catch (Exception)
            {
                if (servo != null)
                {
                    servo.Dispose();
                }
            }
            return _searchResults;
        }

        public Task<IEnumerable<IServo>> SearchSerialAsync(string protocal, int baudRate, string com, byte startAddress, byte endAddress, Action<double> updateProgress, CancellationToken token)
        {
            return SearchAsync(protocal, baudRate, com, startAddress, endAddress, updateProgress, token);
        }

        /// <summary>
        /// The USB link opens the drive's bulk device itself, so the listed devices and the address
        /// range are not used.
        /// </summary>
        public Task<IEnumerable<IServo>> SearchUSBAsync(string protocal, IEnumerable<UsbRegistry> usbRegistries, byte startAddress, byte endAddress, Action<double> updateProgress, CancellationToken token)
        {
            return SearchAsync(protocal, 0, null, startAddress, endAddress, updateProgress, token);
        }

        /// <summary>
        /// There is no TCP link: this releases the previous results and finds nothing.
        /// </summary>
        public Task<IEnumerable<IServo>> SearchTcpAsync(string protocal, string hostName, int port, byte startAddress, byte endAddress, Action<double> updateProgress, CancellationToken token)
        {
            return SearchAsync(protocal, 0, null, startAddress, endAddress, updateProgress, token);
        }

        /// <summary>
        /// Scans the EtherCAT bus; that branch uses no port or address range, and progress is
        /// discarded.
        /// </summary>
        public Task<IEnumerable<IServo>> SearchECAsync(string protocal)
        {
            return SearchAsync(protocal, 0, null, 0, 0, progress => { }, CancellationToken.None);
        }

        /// <summary>
        /// Connects the drive; if a drive with the same number and status was lost earlier, the new
        /// drive's identity and motors are copied into that older object, the new one is disposed
        /// and the old one reconnects, so the object kept is the one already known. The result then
        /// joins the connected list, ConnectEvent is published, and the other search results are
        /// disposed.
        /// </summary>
        public async Task ConnectAsync(IServo servo)
        {
            await servo.ConnectAsync();
            IServo retServo = null;
            //listview列表中有已连接过的同一servo,更新状态参数。
            var hasAddedServo = _disposedServos.FirstOrDefault(s => s.ServoNumber.ToString() == servo.ServoNumber.ToString() && s.Status == servo.Status);

            // Motors are cleared and refilled only when the collection is a List<IMotor>;
            // otherwise the old motor collection stays as it was.
            if (hasAddedServo != null)
            {
                (hasAddedServo.Motors as List<IMotor>)?.Clear();

                hasAddedServo.Status = servo.Status;
                hasAddedServo.Name = servo.Name;
                hasAddedServo.DspVersion = servo.DspVersion;
                hasAddedServo.CpldVersion = servo.CpldVersion;
                // Set to -1 so the monitor loop sees any later valid alarm code as new and
                // publishes it.
                hasAddedServo.CurrentAlarmID = -1;
                // With Advanced or Developer authority on the old object, 2008 is written to
                // register 46 through the new connection, before that connection is disposed.
                if (hasAddedServo.CurrentAuthority == Authority.Advanced || hasAddedServo.CurrentAuthority == Authority.Developer)
                {
                    await servo.WriteAsync(46u, 2008);
                }

                foreach (IMotor motor in servo.Motors)
                {
                    (hasAddedServo.Motors as List<IMotor>)?.Add(motor);
                }

                // Disposed only after its motors have been moved across to the old object.
                servo.Dispose();
                hasAddedServo.Reconnect();

                retServo = hasAddedServo;
            }
            else
            {
                retServo = servo;
            }

            ConnectEventArgs connectArgs = new ConnectEventArgs(true, retServo);
            // Added to the connected list before the event fires, so handlers and the monitor loop
            // can already find it.
            _containerProvider.Resolve<List<IServo>>().Add(retServo);

            _eventAggregator.GetEvent<ConnectEvent>().Publish(connectArgs);

            // Search results other than the connected drive are disposed here; the list keeps them
            // until the next search clears it.
            foreach (var s in _searchResults)
            {
                if (!Equals(retServo, s))
                {
                    s.Dispose();
                }
            }

            // USB drives run newMMTimerAndConfig only after the connect event has been published.
            if (retServo is USBServo uSBServo)
            {
                uSBServo.newMMTimerAndConfig();
            }
        }

        /// <summary>
        /// Returns the drive at the selected index when it is in range, otherwise the first
        /// connected drive, or null when none is connected: index 3 with two drives gives the
        /// first.
        /// </summary>
        public IServo GetCurrentServo()
        {
            IServo curretServo = null;
            List<IServo> servos = _containerProvider.Resolve<List<IServo>>();
            if (_index >= 0 && _index < _containerProvider.Resolve<List<IServo>>().Count)
            {
                curretServo = _containerProvider.Resolve<List<IServo>>()[_index];
            }
            else
            {
                if (servos.Count > 0)
                {
                    curretServo = servos[0];
                }
            }

            return curretServo;
        }

        //监控
        private void MonitorServos()
        {
            // The Task.Run finishes at the loop's first await; the loop keeps running on its own
            // after that.
            Task.Run(() =>
            {
                MonitorAsync();
            });
        }

        private async void MonitorAsync()
        {
            GetCurrentServo();

            // Never ends; each pass waits 50 ms and then walks the connected list, and an
            // exception is logged and abandons only the rest of that pass.
            while (true)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(50));

                    var servos = _containerProvider.Resolve<List<IServo>>();

                    for (int i = 0; i < servos.Count; i++)
                    {
                        var servo = servos[i];

                        // A drive that stops answering is recorded once per number in
                        // _disposedServos, removed from the list, set to None, announced as
                        // disconnected and disposed.
                        bool existing = await servo.ExistAsync();
                        if (!existing)
                        {
                            if (!_disposedServos.Exists(s => s.ServoNumber.ToString() == servo.ServoNumber.ToString()))
                            {
                                _disposedServos.Add(servo);
                            }

                            servos.Remove(servo);
                            // Steps back so the drive that Remove shifted into slot i is not
                            // skipped.
                            --i;

                            //置servo.status 为none，指示断开连接
                            servo.Status = ServoStatus.None;

                            // existing is false here, so the event reports a disconnect.
                            _containerProvider.Resolve<IEventAggregator>().GetEvent<ConnectEvent>().Publish(new ConnectEventArgs(existing, servo));

                            servo.Dispose();
                            _logger.Info("The servo has been disconnected!");
                            continue;
                        }

                        // Multi-axis drives read the alarm per axis, highest axis number first,
                        // and store the code on each axis; single-axis drives store it on the
                        // servo and report it with the first motor's axis info.
                        if (servo.Motors.Count() > 1)
                        {
                            foreach (IMotor motor in servo.Motors.OrderByDescending(s => s.AxisNumber))
                            {
                                var readResult = await servo.MultiAxisProvider.ReadAsync(servo.ServoConfig.OldServoCommands.Alarm_CurrentAlarmCommand, motor.AxisInfo);
                                // The low byte is the alarm number; it counts only when the check
                                // passes, and a change from the stored code is logged and
                                // published once.
                                if (CheckAlarmId(readResult))
                                {
                                    var id = (ushort)(readResult & 0xFF);
                                    if (motor.AxisInfo.CurrentAlarmID != id)
                                    {
                                        _logger.Info($"Now A.{id} appears.");
                                        motor.AxisInfo.CurrentAlarmID = id;
                                        _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmEvent>().Publish(new AlarmEventArgs(id, servo, motor.AxisInfo));
                                    }
                                }
                            }
                        }
                        else
                        {
                            var readResult = await servo.ReadAsync(servo.ServoConfig.OldServoCommands.Alarm_CurrentAlarmCommand);
                            if (CheckAlarmId(readResult))
                            {
                                var id = (ushort)(readResult & 0xFF);
                                if (servo.CurrentAlarmID != id)
                                {
                                    _logger.Info($"Now A.{id} appears.");
                                    servo.CurrentAlarmID = id;
                                    _containerProvider.Resolve<IEventAggregator>().GetEvent<AlarmEvent>().Publish(new AlarmEventArgs(id, servo, servo.Motors.First().AxisInfo));
                                }
                            }
                        }

                        // A nonzero value at 0xF07 sets PanelOp, while zero moves PanelOp back to
                        // Connected and leaves other statuses alone; ConnectEvent is published on
                        // every pass with whether the value was zero.
                        var readResult2 = await servo.ReadAsync(0xF07u);
                        if (readResult2 == 0 && servo.Status == ServoStatus.PanelOp)
                        {
                            servo.Status = ServoStatus.Connected;
                        }
                        else if (readResult2 != 0)
                        {
                            servo.Status = ServoStatus.PanelOp;
                        }

                        _containerProvider.Resolve<IEventAggregator>().GetEvent<ConnectEvent>().Publish(new ConnectEventArgs(readResult2 == 0, servo));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// Accepts a reading when its high byte equals the sum of the two hex digits of its low
        /// byte, ignoring bits above 16: 0x0A37 passes since 3 + 7 = 10 = 0x0A, while 0x0937 fails.
        /// </summary>
        private bool CheckAlarmId(int alarm)
        {
            var b1 = (ushort)((alarm & 0xFF00) >> 8);
            var b2 = (ushort)(alarm & 0xFF);

            if (((ushort)(((ushort)(b2 & 0xF)) + ((ushort)((b2 & 0xF0) >> 4)))) == b1)
            {
                return true;
            }

            return false;
        }

        private Dictionary<IAxis, int> alarmKeyValue = new Dictionary<IAxis, int>();
    }
}
