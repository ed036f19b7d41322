/*
 * Polls the selected servo's monitor registers and writes decoded values into MonitorParameter
 * rows, which the view shows grouped by parent and axis. A SelectedServoChangedEvent cancels the
 * running poll, reloads the rows from the SQLite data service once per motor, and builds a
 * per-axis list of register ranges in keyValuePairs. It then starts a background loop that reads
 * those ranges and decodes the values into the rows. Polling runs only while _visible is set,
 * which OnNavigatedTo and ToggleMonitorTask change. Each start replaces _cts, so cancelling the
 * previous token ends the previous loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Interfaces;
using static IXDELIA.PriraDex.Models.Methods;
using IXDELIA.PriraDex.Monitor.Converters;
using IXDELIA.PriraDex.Monitor.DataModels.Models;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using NLog;
using OxyPlot;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using IXDELIA.Controls.XamlIcon;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    /// <summary>
    /// Represents the view model for monitor servo states.
    /// </summary>
    public class StatusMonitorViewModel : BindableBase, IDocumentViewModel, IDocumentCloseRequest, IAnchorableViewModel, INavigationAware
    {
        private readonly Logger _logger;
        /// <summary>
        /// Source for the token of the current polling loop. Every restart cancels and replaces it,
        /// so an old loop sees cancellation at its next check.
        /// </summary>
        private CancellationTokenSource _cts;
        private EventHandler _servoConnectedEventHandler;
        private ILocalizationManager _localizationManager;
        private IContainerProvider _containerProvider;
        private IServo _servo;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Raised when loading monitor rows fails, so the view can show a localized database error.
        /// </summary>
        private readonly InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private bool _loaded;
        private string _titleKeyParam;
        private string _cultureName;
        /// <summary>
        /// Cleared to empty for servos without multi-axis support, and when the sub-series 2
        /// channel row is dropped.
        /// </summary>
        private string _format = "#{0}";
        private string _groupformat = "0";
        /// <summary>
        /// Gates StartMonitoring: while false, no polling task is created.
        /// </summary>
        private bool _visible;
        private readonly string _dataMonitorKey = "DataMonitor";
        public string DataMonitorKey
        {
            get
            {
                return _dataMonitorKey;
            }
        }
        public  string Groupformat
        {
            get
            {
                return _groupformat;
            }
            set
            {
                SetProperty(ref _groupformat, value);
            }
        }


        public event EventHandler CloseRequested;
        public string Format
        {
            get
            {
                return _format;
            }
            set
            {
                SetProperty(ref _format, value);
            }
        }

        public string CultureName
        {
            get
            {
                return _cultureName;
            }
            set
            {
                SetProperty(ref _cultureName, value);
            }
        }

        public InteractionRequest<INotification> InteractionRequest
        {
            get
            {
                return _interactionRequest;
            }
        }

        /// <summary>
        /// Localization key that ResetMonitorItems also uses as the title of its error
        /// notification.
        /// </summary>
        public string TitleKey { get; }
        public System.Windows.Input.ICommand OnLoadedCommand { get; }
        public string Tooltip { get; }
        public XamlEnum Icon { get; }
        public StatusMonitorModel Model { get; }
        /// <summary>
        /// Holds the same row objects as Model.Items, added and removed in step with it.
        /// </summary>
        public ObservableCollection<MonitorParameter> Items { get; }
        public bool CanHide { get; }
        public bool CanAutoHide { get; } = true;
        public string TitleKeyParam
        {
            get
            {
                return _titleKeyParam;
            }
            set
            {
                SetProperty(ref _titleKeyParam, value);
            }
        }
        /// <summary>
        /// For each axis, the ordered (start address, register count) ranges read every cycle.
        /// GetIndex turns an axis into its position in this dictionary's enumeration, and the loop
        /// multiplies that position by the group size to find the axis's rows.
        /// </summary>
        Dictionary<IAxis, List<Tuple<int, int>>> keyValuePairs = new Dictionary<IAxis, List<Tuple<int, int>>>();
        /// <summary>
        /// Overwritten with each motor's freshly loaded list, so after a reset it holds the list of
        /// the last motor.
        /// </summary>
        List<MonitorParameter> monitors = new List<MonitorParameter>();
        public StatusMonitorViewModel(IContainerProvider containerProvider, IEventAggregator eventAggregator)
        {
            _containerProvider = containerProvider;
            // _containerProvider must be assigned before this and the logger resolve below.
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<LocalizedEvent>().Subscribe(OnLocalized);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
            _logger = _containerProvider.Resolve<Logger>();
            TitleKey = "Monitor_StatusMonitorFormat";
            TitleKeyParam = "";
            
            OnLoadedCommand = new DelegateCommand(OnLoaded);
            // Closing the document cancels the current polling loop through this handler.
            CloseRequested += StatusMonitorViewModel_CloseRequested;
            _cts = new CancellationTokenSource();
            Model = new StatusMonitorModel();
            Items = new ObservableCollection<MonitorParameter>();
            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(OnSelectedServoChangedEvent);
        }


        /// <summary>
        /// Runs as async void, so exceptions escaping here are not observed by the publisher. The
        /// running loop is cancelled first, whatever the index.
        /// </summary>
        private async void OnSelectedServoChangedEvent(int index)
        {
            _cts.Cancel();
            var servos = _containerProvider.Resolve<List<IServo>>();
            // With no servos the title and rows are cleared, and the cancelled source stays in
            // place until a later start replaces it.
            if (servos.Count == 0)
            {
                TitleKeyParam = string.Empty;
                Model.Items.Clear();
                return;
            }
            // An index of -1 leaves polling stopped and the current rows in place.
            if (index != -1)
            {
                _cts = new CancellationTokenSource();
                _servo = servos[index];
                TitleKeyParam = $"- {_servo.Name}";
                if (!_servo.SupportMultiAxies)
                {
                    Format = "";
                }
                // The ranges must be rebuilt before the loop starts, because the loop reads
                // keyValuePairs and indexes Model.Items by axis.
                await ResetMonitorItems();
                StartMonitoring(_cts.Token);
            }
        }

        private void OnConnected(Models.Connection.ConnectEventArgs args)
        {
            // Polling stops only when the connect attempt failed and the servo reports
            // Disconnected.
            if (!args.Successful && _servo.Status == ServoStatus.Disconnected)
            {
                StopMonitoringAsync();
            }
        }

        private void OnLocalized(LocalizedEventArgs args)
        {
            CultureName = args.CultureName;
        }

        private void StatusMonitorViewModel_CloseRequested(object sender, EventArgs e)
        {
            _cts.Cancel();
        }

        /// <summary>
        /// Only sets a flag; StopMonitoringAsync clears it again.
        /// </summary>
        private void OnLoaded()
        {
            if (!_loaded)
            {
                _loaded = true;
            }
        }

        /// <summary>
        /// The view passes in its grouping collection here; the private overload below clears and
        /// refills the same instance.
        /// </summary>
        public void SetDataItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
        {
            Model.DataItemsGroupDescriptionsForMainPanel = groupDescriptions;
        }
        public void SetIoItemsGroupDescriptions(ObservableCollection<GroupDescription> groupDescriptions)
        {
            Model.IoItemsGroupDescriptionsForMainPanel = groupDescriptions;
        }
        /// <summary>
        /// Rebuilds the grouping: IO rows by parent name, then by axis number when there are
        /// several axes; data rows by axis number only on multi-axis servos.
        /// </summary>
        private void SetIoItemsGroupDescriptions(bool isMultiAxis)
        {
            Model.IoItemsGroupDescriptionsForMainPanel.Clear();
            Model.DataItemsGroupDescriptionsForMainPanel.Clear();
            // The new descriptions are added on the UI thread through a synchronous Invoke. If
            // Application.Current is null, the collections are left empty.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                PropertyGroupDescription g0 = new PropertyGroupDescription()
                {
                    Converter = new ParentNameConverter(),
                    PropertyName = "Parent"
                };
                Model.IoItemsGroupDescriptionsForMainPanel.Add(g0);
                if (isMultiAxis)
                {
                    Model.IoItemsGroupDescriptionsForMainPanel.Add(new PropertyGroupDescription("AxisNumber"));
                    Model.DataItemsGroupDescriptionsForMainPanel.Add(new PropertyGroupDescription("AxisNumber"));
                }
            });
        }
        private async Task ResetMonitorItems()
        {
            // The servo from ServoProvider only decides the grouping; the rows themselves are
            // loaded for _servo.
            var servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            SetIoItemsGroupDescriptions(servo.SupportMultiAxies);
            try
            {
                // InvokeAsync with an async lambda yields an operation whose result is the
                // lambda's Task. The outer await gets that Task and the inner await waits for
                // loading to finish, so database errors reach the catch below.
                await await Application.Current.Dispatcher.InvokeAsync(async () => 
                {
                   Model.Items.Clear();
                   Items.Clear();
                   keyValuePairs.Clear();
                   // Each motor gets its own call to the data service with the same servo number,
                   // and every returned row is stamped with that motor's axis number.
                   foreach (var motor in _servo.Motors)
                   {
                       List<MonitorParameter> dataModels = await IXDELIA.PriraDex.Data.Sqlite.DataService.DataService.GetItemsAsync<MonitorParameter>(_servo.ServoNumber.ToString());

                       dataModels.Sort();
                       // Sorting before linking keeps rows in address order, and the range
                       // building and the decoding cursor in the loop both rely on that order.
                       dataModels.LinkParentAndChildren();
                       monitors = dataModels;
                       foreach (var dataModel in dataModels)
                       {
                           dataModel.AxisNumber=motor.AxisNumber;
                           // Each registered copy process can adjust the row from the live servo
                           // before it is shown.
                           foreach (var process in _containerProvider.Resolve<List<IParameterCopyProcess<MonitorParameter>>>())
                           {
                               process.Process(dataModel, _servo);
                           }
                           Model.Items.Add(dataModel);
                           Items.Add(dataModel);
                           if (_servo.SupportMultiAxies)
                           {
                               // On multi-axis sub-series 2 servos, the channel row with primary
                               // number 12 is removed for axis 1 only.
                               if (_servo.ServoNumber.SubSeries == 2 && dataModel.Type == MonitorParameterType.Channel && motor.AxisNumber == 1 && dataModel.PrimaryNo == 12)
                               {
                                   Model.Items.Remove(dataModel);
                                   Items.Remove(dataModel);
                                   Format = "";
                               }
                              
                           }
                       }  
                       // Applies the same exclusion to the list used for ranges, so that axis
                       // reads no register for the removed row.
                       var monitors1 = new List<MonitorParameter>();
                       foreach (var dataModel in dataModels)
                       {
                           if (_servo.SupportMultiAxies)
                           {
                               if (_servo.ServoNumber.SubSeries == 2)
                               {
                                   if (dataModel.Type == MonitorParameterType.Channel && motor.AxisNumber==1 && dataModel.PrimaryNo == 12)
                                   {
                                       continue;
                                   }
                                   monitors1.Add(dataModel);
                               }
                               else
                               {
                                   monitors1.Add(dataModel);
                               }
                           }
                           else
                           {
                               monitors1.Add(dataModel);
                           }
                       }
                       List<Tuple<int, int>> keyValuePair = new List<Tuple<int, int>>();
                       // Only top-level rows (SubNo null) create ranges, one per distinct address,
                       // using the first row seen there. Example: a Status row at 100 with two
                       // children gives (100, 2); a later AndBy row at 100 adds nothing; a Channel
                       // row at 200 gives (200, 1).
                       foreach (var item in monitors1)
                       {
                           if (item.SubNo == null)
                           {
                               if (!keyValuePair.Exists(c => c.Item1 == item.Address))
                               {
                                   int count = 1;
                                   if (item.Type == MonitorParameterType.Status)
                                   {
                                       count = item.Children.Count == 0 ? 1 : item.Children.Count;
                                   }
                                   keyValuePair.Add(Tuple.Create<int, int>(item.Address, count));
                               }
                           }
                       }
                       // Keys are the motors' AxisInfo objects. A repeated key throws here and
                       // ends up in the catch as a database error.
                       keyValuePairs.Add(motor.AxisInfo, keyValuePair);
                   }
                });
                
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to load monitor parameters.");
                _interactionRequest.Raise(new Notification()
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DatabaseError")
                });
            }
        }
        /// <summary>
        /// Linear scan over the dictionary's enumeration order, comparing keys by reference.
        /// Example: with three axes, the second key gives 1. Returns -1 when the axis is not a key.
        /// </summary>
        public int GetIndex(Dictionary<IAxis, List<Tuple<int, int>>> keyValuePairs, IAxis axis)
        {
            for (int i = 0; i < keyValuePairs.Count; i++)
            {
                if (keyValuePairs.Skip(i).First().Key == axis)
                {
                    return i;
                }
            }
            return -1;
        }
        private async Task Liner2ddMotorAsync()
        {
            // Applies only to these two servo number strings. The first of two registers read from
            // 2106 picks the unit pair.
            if (_servo.ServoNumber.ToString() == "10_3_1" || _servo.ServoNumber.ToString() == "10_3_0")
            {
                var resultLinerValue = await _servo.ReadRangeAsync(2106, 2);
                // Rows are selected by their current unit, so later cycles can switch them back
                // and forth between the two pairs. Rows with other units are never touched.
                var speedMonitors = Model.Items.Where(s => s.Unit == "r/min" || s.Unit == "mm/s").ToList();
                var positionMonitors = Model.Items.Where(s => s.Unit == "1Pluse" || s.Unit == "0.1um").ToList();
                // An empty read gives 0 through FirstOrDefault, which takes the else branch.
                if (resultLinerValue.FirstOrDefault() == 1)
                {
                    speedMonitors.ForEach(s =>
                    {
                        s.Unit = "r/min";
                    });
                    positionMonitors.ForEach(s =>
                    {
                        s.Unit = "1Pluse";
                    });
                }
                else
                {
                    speedMonitors.ForEach(s =>
                    {
                        s.Unit = "mm/s";
                    });
                    positionMonitors.ForEach(s =>
                    {
                        s.Unit = "0.1um";
                    });
                }
            }

        }
        /// <summary>
        /// Returns at once when not visible. Otherwise it starts a background loop bound to the
        /// given token; if the token is already cancelled, Task.Run does not run the loop.
        /// </summary>
        private void StartMonitoring(CancellationToken token)
        {
            if (!_visible)
            {
                return;
            }
            Task.Run(async () =>
            {
                // OnIsEVersion is not awaited, so it runs alongside the first polling cycles.
                if(!_servo.Name.Contains("ED3L"))
                {
                    OnIsEVersion();
                }
                var items = Model.Items;
                List<int> valList = new List<int>();
                while (true)
                {
                    // The only exit from the loop: cancellation is checked once at the top of each
                    // cycle.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    try
                    {
                        // Units are refreshed at the start of every cycle, before any axis is
                        // read.
                        await Liner2ddMotorAsync();
                        foreach (var dic in keyValuePairs)
                        {
                            var cur = dic.Key;
                            var keyValuePair = dic.Value;
                            int indexs = GetIndex(keyValuePairs, cur);
                            valList.Clear();
                            // Rows are grouped by axis number in order of first appearance, and
                            // the group count is taken from the position equal to this axis's
                            // number. The key is cast to IMotor, so each AxisInfo key must be one.
                            // A number past the last group throws, and the error is logged like
                            // any other.
                            int parameterNo = Model.Items.GroupBy(s => s.AxisNumber).ToDictionary(g => g.Key, g => g.ToList()).ToList()[Convert.ToInt32(((IMotor)cur).AxisNumber)].Value.Count;
                            foreach (var pair in keyValuePair)
                            {
                                IEnumerable<int> vals = null;
                                if (_servo.SupportMultiAxies)
                                {
                                    // Multi-axis servos are read through MultiAxisProvider for the
                                    // given axis; others use a plain range read.
                                    vals = await _servo.MultiAxisProvider.ReadRangeAsync((uint)pair.Item1, (uint)pair.Item2, cur);
                                }
                                else
                                {
                                    vals = await _servo.ReadRangeAsync((uint)pair.Item1, (uint)pair.Item2);
                                }
                                valList.AddRange(vals);
                                // An empty read is padded with one zero per expected register, so
                                // the offsets of later rows stay aligned. A short but non-empty
                                // read is not padded.
                                if (vals.ToList().Count == 0)
                                {
                                    for (int i = 0; i < pair.Item2; i++)
                                    {
                                        valList.Add(0);
                                    }
                                }
                            }
                            // j is the cursor into valList; each branch below advances it by the
                            // number of registers its row consumed.
                            int j = 0;
                            //取出每个测点的参数个数
                            for (int i = 0; i < parameterNo; i++)
                            {
                                // Uses the size of the first axis group as the stride between
                                // axes. Example: two axes of 30 rows each, axis position 1 and i =
                                // 4 gives row 34.
                                int groupSize = Model.Items.GroupBy(s => s.AxisNumber).ToDictionary(g => g.Key, g => g.ToList()).FirstOrDefault().Value.Count;
                                int index = i + indexs * groupSize;
                                if (items[index].Type == MonitorParameterType.Status)
                                {
                                    if (items[index].SubNo == null)
                                    {

                                        switch (items[index].CalculateMethod)
                                        {
                                            case RawValueCalculateMethod.NoCalculation:
                                                // A row without a mask consumes one register.
                                                if (items[index].AndBy == null)
                                                {
                                                    items[index].Int64Value = valList[j];
                                                    j++;
                                                }
                                                else
                                                {
                                                    // A masked row moves the cursor only when the next
                                                    // row has a different address, so consecutive rows
                                                    // at one address decode the same register with
                                                    // different masks. The last row in the list does not
                                                    // move it.
                                                    items[index].Int64Value = ExtractAndBy(valList[j], (int)items[index].AndBy);
                                                    if (index < (items.Count - 1))
                                                    {
                                                        if (items[index].Address != items[index + 1].Address)
                                                        {
                                                            j++;
                                                        }
                                                    }
                                                }
                                                break;
                                            case RawValueCalculateMethod.CombineByMultiplyBy10000:
                                                // Throwing here aborts the rest of the cycle; the
                                                // error is logged and the next cycle starts without
                                                // the 100 ms delay.
                                                throw new NotSupportedException("Not support the calculate method: RawValueCalculateMethod.CombineByMultiplyBy10000.");
                                            case RawValueCalculateMethod.CombineByGreateThan0xFFFF:
                                                // Two registers, low word first, form a 32-bit
                                                // value, and the cursor moves by 2.
                                                ushort in1 = (ushort)valList[j];
                                                ushort high = (ushort)valList[++j];
                                                j++;
                                                items[index].Int64Value = Methods.CombineTwo16Bits(high, in1);
                                                break;
                                            case RawValueCalculateMethod.CombineByGreateThan0xFFFFFFFF:
                                                // Four registers, lowest word first, form a 64-bit
                                                // value, and the cursor moves by 4.
                                                ushort in2 = (ushort)valList[j];
                                                ushort high1 = (ushort)valList[++j];
                                                ushort high2 = (ushort)valList[++j];
                                                ushort high3 = (ushort)valList[++j];
                                                j++;
                                                items[index].Int64Value = CombineFour16Bits(high3, high2, high1, in2);
                                                break;
                                            default:
                                                throw new ArgumentOutOfRangeException();
                                        }
                                    }
                                }
                                // A Channel parent consumes one register, and each child takes the
                                // bit at its SubNo. Child rows themselves are skipped by the SubNo
                                // checks and get their values only from the parent.
                                if (items[index].Type == MonitorParameterType.Channel)
                                {
                                    if (items[index].SubNo == null)
                                    {
                                        foreach (var child in items[index].Children)
                                        {
                                            child.Int64Value = Methods.GetNumberBit((ushort)valList[j], child.SubNo.Value, 2);
                                        }
                                        j++;
                                    }
                                }
                            }
                            // The pause comes after every axis, so two axes make a cycle of at
                            // least 200 ms. Cancellation during the wait throws
                            // TaskCanceledException, which is logged, and the loop then exits at
                            // the next check.
                            await Task.Delay(TimeSpan.FromMilliseconds(100),
                                token);
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        _logger.Warn("Monitor task was canceled.");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Error occurred while monitoring parameters.");
                    }

                }

            }, token);
        }
        /// <summary>
        /// Cancels the loop and leaves a fresh, unused source; nothing is restarted here.
        /// </summary>
        private async void StopMonitoringAsync()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            _loaded = false;
        }

        /// <summary>
        /// Masks the value and shifts right by the mask's trailing zeros, counted from the binary
        /// text. Example: 180 (10110100) masked with 48 (110000) gives 48, which has four trailing
        /// zeros, so the result is 3. A null value gives 0, and a zero result stays 0.
        /// </summary>
        private long ExtractAndBy(long? orginValue, int andByValue)
        {
            if (orginValue == null)
            {
                return 0;
            }            
            long value = (long)orginValue & (long)andByValue;
            var valueRev = Enumerable.Reverse(Convert.ToString(value, 2).ToArray());
            int j = valueRev.TakeWhile(t => t == '0').Count();
            return value >> j;
        }

        /// <summary>
        /// Acts as a toggle: a visible monitor is hidden and its loop cancelled, and a hidden one
        /// gets a new source and starts polling. Listeners are told after either change.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (_visible)
            {
                _visible = false;
                _cts?.Cancel();
            }
            else
            {
                _cts = new CancellationTokenSource();
                _visible = true;
                StartMonitoring(_cts.Token);
            }
            OnToggleVisibleEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// 工具条中监视器是否为E系伺服
        /// </summary>
        private async void OnIsEVersion()
        {
            // Writes 2008 to register 46, then reads the two registers of parameter 885. The first
            // value is the low word and the second is the high word. When bit 2 of the combined
            // value is 1, monitoring is turned off for rows with Id 57 to 59.
            try
            {
                if (_servo == null)
                {
                    return;
                }
                await _servo.WriteAsync(46, 2008);
                var parameter885 = _servo.Parameters.FirstOrDefault(p => p.PrimaryNo == 885);
                if (parameter885 != null)
                {
                    var parameters885 = (await _servo.ReadRangeAsync((uint)parameter885.Address, 2)).ToList();
                    if (Methods.GetNumberBit((uint)Methods.CombineTwo16Bits((ushort)parameters885[1], (ushort)parameters885[0]), 2, 16) == 1)
                    {
                        foreach (MonitorParameter model in this.Model.Items)
                        {
                            if (model.Id > 56 && model.Id < 60)
                            {
                                model.IsMonitoring = false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a read of fewer than two values, ends up here and is only
                // logged.
                _logger.Error($"Error occurred while judge if current servo is E version.", e.Message);
            }
        }


        /// <summary>
        /// Returning true makes navigation reuse this instance, which is why OnNavigatedTo toggles
        /// its visibility.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public bool IsVisible { get; }

        /// <summary>
        /// event between servoMonitor and this
        /// </summary>
        public event EventHandler OnToggleVisibleEvent;
        /// <summary>
        /// Starts or stops the monitoring task.
        /// </summary>
        /// <param name="shouldMonitor">Whether monitoring should run.</param>   
        public void ToggleMonitorTask(bool shouldMonitor)
        {
            // Starting always cancels and replaces the previous source first, so at most one loop
            // follows the current token. Stopping only cancels it.
            _visible = shouldMonitor;
            if (shouldMonitor)
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                StartMonitoring(_cts.Token);
                return;
            }
            _cts?.Cancel();
        }
}
    class RangeDataModel
    {
        public int Address { get; set; }
        public int Count { get; set; }
        public List<int> Data { get; set; }
    }
}
