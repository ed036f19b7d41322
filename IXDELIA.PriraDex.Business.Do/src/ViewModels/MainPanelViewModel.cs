/*
 * Drives a digital-output allocation grid. Rows are output functions loaded as IOParameter
 * records, grid column 1 shows each row's reverse state, and the later columns are DO pins, so
 * selecting a cell assigns that function to that pin. On load, two device words are read for the
 * motor's axis: the Pn word, whose hex digits hold the row index for each pin SubNo, and a reverse
 * word with one bit per pin. They are remapped from the servo model's layout into a SubNo-indexed
 * layout, then painted and stored in Model.AllocationRecord. Confirm turns the records back into
 * the model's layout and writes both words to the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Do.Models;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Do.ViewModels
{
    /// <summary>
    /// Model holds the grid's row and column names, the two device words and AllocationRecord.
    /// AllocationRecord's keys are (row, grid column) pairs, and its values are the reverse bit for
    /// that pin.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MainPanelViewModel()
        {
            Model = new UIControlsModel();
            // The confirm command runs the download path in DoConfigDone; the cell command
            // receives a CellPosition from the grid.
            DoConfirmCommand = new RelayCommand(DoConfigCommand_OnExecute);
            DataGridCellSelectedCommand = new RelayCommand(OnDataGridCellSelectedCommand);
        }

        public int HashCode { get; set; }

        public ICommand DataGridCellSelectedCommand { get; }
        public ICommand DoConfirmCommand { get; }

        /// <summary>
        /// Created once in the constructor and getter-only, so callers can keep the reference.
        /// </summary>
        public UIControlsModel Model { get; }

        /// <summary>
        /// Reverse word exactly as last read from the device, before InitialPortState remaps
        /// Model.ReverseState; RecomponentPnReverseBit uses it as the base, so bits this panel does
        /// not manage are written back unchanged.
        /// </summary>
        private int _originReverseState;

        public void Dispose()
        {
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        /// <summary>
        /// The grid needs its rows and columns before InitialPortState paints cells, so the awaits
        /// keep this order. A null motor is accepted, but later steps read Model.Motor.AxisNumber;
        /// the resulting exceptions are caught and logged inside those steps.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;

            await InitialDataGridRowsColumns();

            DisplayPnAndPort();

            var initialResult = await InitialPortState();

            // A false result only comes from CheckPnData finding two pins that point at the same
            // row; exceptions inside InitialPortState are logged there and still return true.
            if (!initialResult)
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                    Properties.Resources.PnParameterErrorTip, Properties.Resources.Do);
        }

        /// <summary>
        /// Clears every recorded allocation and blanks the grid before reading the device again, so
        /// cells from the previous visit do not linger; unlike OnLoaded, the row and column lists
        /// are kept.
        /// </summary>
        public async void OnRender()
        {
            Model.AllocationRecord.Clear();
            ResetPortState();
            var initialResult = await InitialPortState();

            if (!initialResult)
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                    Properties.Resources.PnParameterErrorTip, Properties.Resources.Do);
        }

        /// <summary>
        /// Closing is never blocked.
        /// </summary>
        public bool PreviewClose()
        {
            return true;
        }

        /// <summary>
        /// When online, the state comes from the device and is checked for duplicate rows;
        /// otherwise a default layout is built. Then, for SubNo 0 to 3, hex digit i of PnData gives
        /// the row and bit i of ReverseState gives the reverse state.
        /// </summary>
        private async Task<bool> InitialPortState()
        {
            var initialResult = true;

            try
            {
                if (CurrentDevice.ServoStatus == ServoStatus.Online)
                {
                    try
                    {
                        await ReadPnDataAsync();
                        var reverseState = (uint)Model.ReverseState;
                        // specialReverseBits is turned into a 4-digit binary string with index 0
                        // first, so index 3 becomes bit 0 and index 0 stays 0. Each branch below
                        // moves the model's device bits into the positions that match SubNo.
                        var specialReverseBits = new uint[4];

                        if (CurrentDevice.ServoNumber.ToString().StartsWith("1_8")
                            || CurrentDevice.ServoNumber.ToString().StartsWith("1_4"))
                        {
                            // Device bit 0 goes to bit 1 and device bit 2 stays at bit 2. For
                            // example, a device word 0b0101 gives the string 0110 and ReverseState
                            // 6.
                            var b0 = reverseState.GetNumberBit(0, 2);
                            var b1 = reverseState.GetNumberBit(2, 2);
                            specialReverseBits[2] = b0;
                            specialReverseBits[1] = b1;

                            var specialReverseString = new StringBuilder();
                            specialReverseBits
                                .ForEach(b => specialReverseString.Append(b.ToString()));

                            Model.ReverseState = Convert.ToInt32(specialReverseString.ToString(), 2);
                        }
                        else if (CurrentDevice.ServoNumber.ToString().StartsWith("1_3"))
                        {
                            // Device bit 3 lands in bit 0, bit 0 in bit 1 and bit 2 in bit 2;
                            // RecomponentPnReverseBit applies the inverse mapping on write.
                            var b0 = reverseState.GetNumberBit(0, 2);
                            var b1 = reverseState.GetNumberBit(2, 2);
                            var b2 = reverseState.GetNumberBit(3, 2);
                            specialReverseBits[3] = b2;
                            specialReverseBits[2] = b0;
                            specialReverseBits[1] = b1;

                            var specialReverseString = new StringBuilder();
                            specialReverseBits
                                .ForEach(b => specialReverseString.Append(b.ToString()));

                            Model.ReverseState = Convert.ToInt32(specialReverseString.ToString(), 2);
                        }
                        else if (CurrentDevice.ServoConfiguration.ServoSeries == ServoSeries.Lvsj)
                        {
                            // Lvsj shifts device bits 1 to 3 down one place: device bit 1 becomes
                            // bit 0, bit 2 becomes bit 1 and bit 3 becomes bit 2.
                            var b0 = reverseState.GetNumberBit(1, 2);
                            var b1 = reverseState.GetNumberBit(2, 2);
                            var b2 = reverseState.GetNumberBit(3, 2);
                            specialReverseBits[1] = b2;
                            specialReverseBits[2] = b1;
                            specialReverseBits[3] = b0;

                            var specialReverseString = new StringBuilder();
                            specialReverseBits
                                .ForEach(b => specialReverseString.Append(b.ToString()));

                            Model.ReverseState = Convert.ToInt32(specialReverseString.ToString(), 2);
                        }
                        else if (CurrentDevice.ServoConfiguration.ServoSeries == ServoSeries.Lvlj)
                        {
                            // Lvlj uses two pins: device bit 1 becomes bit 0 and device bit 2
                            // becomes bit 1.
                            var b0 = reverseState.GetNumberBit(1, 2);
                            var b1 = reverseState.GetNumberBit(2, 2);
                            specialReverseBits[2] = b1;
                            specialReverseBits[3] = b0;

                            var specialReverseString = new StringBuilder();
                            specialReverseBits
                                .ForEach(b => specialReverseString.Append(b.ToString()));

                            Model.ReverseState = Convert.ToInt32(specialReverseString.ToString(), 2);
                        }
                        else
                        {
                            // Any other servo is rejected. The exception is logged by the catch
                            // below and rethrown to the outer catch, and InitialPortState still
                            // returns true, so OnLoaded shows no second message.
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                                Properties.Resources.DownloadFailed,
                                Properties.Resources.Do);

                            throw new NotSupportedException("Not support current servo now.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Read database failed.{0}", ex.Message);
                        throw;
                    }

                    // Only checked on the online path; duplicate digits would make two pins claim
                    // the same row.
                    initialResult = CheckPnData();
                }
                else
                {
                    // Offline, ColumnNames holds the allocation column plus one entry per pin, so
                    // Count - 1 is the pin count and arrayDimension is the number of 4-pin groups;
                    // for example, 3 pins give ceil(3 / 4) = 1.
                    var arrayDimension = Math.Ceiling((Model.ColumnNames.Count - 1) / (4d));
                    await InitalPnDataAndReverseState(Convert.ToInt32(arrayDimension));

                    // Group i builds hex digits 4i+3 down to 4i, so group 0 yields 0x3210, which
                    // assigns pin SubNo k to row k with every reverse bit clear. With more than
                    // one group, each pass overwrites PnData and the last group's value remains.
                    for (var i = 0; i < arrayDimension; i++)
                    {
                        var binaryString = new StringBuilder();
                        for (var j = 3; j >= 0; j--)
                        {
                            binaryString.Append((j + i * 4).ToString());
                        }

                        Model.PnData = Convert.ToInt32(binaryString.ToString(), 16);
                        Model.ReverseState = 0;
                    }
                }

                if (initialResult)
                {
                    // Painting needs the generated row containers, so wait for the grid first.
                    await WaitEsDataGridReady();
                    // deleteCount counts the SubNos from 0 to 3 that have no pin, so pin columns
                    // stay contiguous from grid column 2. For example, with pins at SubNo 1 and 2,
                    // SubNo 0 is skipped and they land in columns 2 and 3.
                    var deleteCount = 0;
                    for (var i = 0; i < 4; i++)
                    {
                        if (Model.AllDoPinParameters.Exists(p => p.SubNo == i))
                        {
                            // GetNumberBit is called with 16 for the Pn digit and 2 for the
                            // reverse bit, the same radixes SetNumberBit uses on the write path.
                            var displayValue = ((uint)Model.PnData).GetNumberBit(i, 16);
                            var state = ((uint)Model.ReverseState).GetNumberBit(i, 2);
                            ConfigDataGrid((int)displayValue, i + 2 - deleteCount, (ReverseState)(int)state);
                            Model.AllocationRecord.Add(new Tuple<int, int>((int)displayValue, i + 2 - deleteCount)
                                , state);
                        }
                        else
                        {
                            deleteCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from reading, remapping or painting end here, and the method returns
                // whatever initialResult held when the exception was thrown.
                Logger.Error("Get a error in InitialPortState:{0}", ex.Message);
            }

            return initialResult;
        }

        /// <summary>
        /// Reads the Pn word from the Do_Config1 address and the reverse word from Do_Config2 for
        /// the motor's axis, and keeps the raw reverse word because callers remap
        /// Model.ReverseState afterwards.
        /// </summary>
        private async Task ReadPnDataAsync()
        {
            Model.PnData = await Adapter.ReadAsync(
                CurrentDevice.ServoConfiguration
                    .ServoAddresses.Do_Config1Command.Address,
                Model.Motor.AxisNumber);

            Model.ReverseState = await Adapter.ReadAsync(
                CurrentDevice.ServoConfiguration
                    .ServoAddresses.Do_Config2Command.Address,
                Model.Motor.AxisNumber);

            _originReverseState = Model.ReverseState;
        }

        /// <summary>
        /// Blanks every pin column and the state column for every row, using grid column j + 1 for
        /// ColumnNames[j]. Passing None with a non-zero column also clears column 1 of that row.
        /// </summary>
        private void ResetPortState()
        {
            for (var i = 0; i < Model.RowNames.Count; i++)
            {
                for (var j = 0; j < Model.ColumnNames.Count; j++)
                {
                    ConfigDataGrid(i, j + 1, ReverseState.None);
                }
            }
        }

        /// <summary>
        /// For each SubNo 0 to 3 that has a pin, takes its hex digit of PnData at character index 3
        /// - SubNo, because the padded string puts the most significant digit first, and returns
        /// false if any digit repeats. With SubNo 0, 1 and 2, 0x0210 yields 0, 1, 2 and passes,
        /// while 0x0110 yields 0, 1, 1 and fails.
        /// </summary>
        private bool CheckPnData()
        {
            var hexPnData = Convert.ToString(Model.PnData, 16).PadLeft(4, '0');
            var hexArray = hexPnData.ToCharArray();
            var displayValueList = new StringBuilder();

            for (var i = 1; i <= hexPnData.Length; i++)
            {
                for (var j = (i - 1) * 4; j < i * 4; j++)
                {
                    if (Model.AllDoPinParameters.Exists(p => p.SubNo == j))
                        displayValueList.Append(hexArray[i * 4 - 1 - j]);
                }
            }

            return displayValueList.ToString().Length ==
                   displayValueList.ToString().ToCharArray().Distinct().Count();
        }

        /// <summary>
        /// Waits for the grid to be ready before the offline defaults are applied.
        /// </summary>
        private async Task InitalPnDataAndReverseState(int arrayDimension)
        {
            await WaitEsDataGridReady();
        }

        /// <summary>
        /// Builds one description line per pin in load order; for example, PrimaryNo 511 and SubNo
        /// 0 give "Pn511.0: " followed by the CorrespondingPort label and the pin name. Lines are
        /// appended, so each call adds a full set.
        /// </summary>
        private void DisplayPnAndPort()
        {
            try
            {
                var pinParameterItems = Model.AllDoPinParameters;

                for (var index = 0; index < pinParameterItems.Count; index++)
                {
                    var item = pinParameterItems[index];
                    var oneItem = new StringBuilder();
                    oneItem.AppendFormat("Pn{0}.{1}: {2}{3}", item.PrimaryNo, item.SubNo,
                        Properties.Resources.CorrespondingPort, item.Name);

                    Model.CorrespondenceBetweenPnAndPort.Add(oneItem.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Read database failed when try to get PinParameter items:{0}",
                    ex.Message);
            }
        }

        /// <summary>
        /// Loads rows from the DO IO parameters and columns from the DO pins for the current servo
        /// number, falling back to ServoNumber(1, 1, 1) when there is no device.
        /// </summary>
        private async Task InitialDataGridRowsColumns()
        {
            try
            {
                var initialMappers = new Dictionary<string, object>
                {
                    {"Type", IoConfigType.Do.ToString()}
                };

                var ioParameters = await
                    Model.IoDataProvider.GetItemsAsync<IOParameter>(
                        CurrentDevice?.ServoNumber ?? new ServoNumber(1, 1, 1),
                        initialMappers);

                // Each IO parameter becomes one row, and the row index is the value stored in a Pn
                // hex digit.
                ioParameters.ForEach(AddColumns);

                // Added before the pins, so pin columns follow it and start at grid column 2;
                // ValidatePortSelection and the offline default count pins as Count - 1.
                Model.ColumnNames.Add(Properties.Resources.DoViewAllocation);


                // Axis 1 of an Lvlj servo uses two fixed pins, Pn511 SubNo 0 and 1, whose SubNos
                // match the two digits the Lvlj branches read and write. If Model.Motor is null,
                // this line throws, the catch logs it, and no pin columns are added.
                if (Model.Motor.AxisNumber == 1 && CurrentDevice?.ServoConfiguration.ServoSeries == ServoSeries.Lvlj)
                {
                    var parameterItems = new List<PinParameter>();
                    var pins = new[] { "CN1: Pin31/32", "CN1: Pin35/36" };
                    for (var i = 0; i < pins.Length; i++)
                    {
                        var pinItem = new PinParameter
                        {
                            Name = pins[i],
                            PrimaryNo = 511,
                            SubNo = i,
                            Type = IoConfigType.Do
                        };

                        parameterItems.Add(pinItem);
                    }

                    Model.AllDoPinParameters = parameterItems;
                    pins.ForEach(AddColumns);
                }
                else
                {
                    var allDoPinParameters = await
                        Model.PinDataProvider
                            .GetItemsAsync<PinParameter>(
                                CurrentDevice?.ServoNumber ?? new ServoNumber(1, 1, 1),
                                initialMappers);

                    Model.AllDoPinParameters = allDoPinParameters;

                    allDoPinParameters.ForEach(AddColumns);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Get a error when initial datagird rows and columns:{0}.",
                    ex.Message);
            }
        }

        /// <summary>
        /// Despite the shared name, this overload adds a row label: the configured DONamePrefix
        /// followed by the parameter name.
        /// </summary>
        private void AddColumns(IOParameter r)
        {
            Model.RowNames.Add(Properties.Settings.Default.DONamePrefix + r.Name);
        }

        private void AddColumns(string pin)
        {
            Model.ColumnNames.Add(pin);
        }

        private void AddColumns(PinParameter c)
        {
            Model.ColumnNames.Add(c.Name);
        }

        /// <summary>
        /// Polls every 5 ms until the grid reports its item containers generated, and gives up
        /// after about 2000 ms; on timeout it returns without error and callers go on painting.
        /// </summary>
        private async Task WaitEsDataGridReady()
        {
            var stopwatch = Stopwatch.StartNew();
            do
            {
                if (Model.MainPanelViewInstance.OutputDataGrid.ItemContainerGenerator.Status ==
                    System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) //When DataGrid is ready
                    break;
                await Task.Delay(5);
            } while (stopwatch.ElapsedMilliseconds <= 2000);
        }

        /// <summary>
        /// async void so it fits RelayCommand's action; DoConfigDone catches its own exceptions.
        /// </summary>
        private async void DoConfigCommand_OnExecute()
        {
            await DoConfigDone();
        }

        /// <summary>
        /// ConfimEnabled is a re-entry guard: it stays cleared for the whole download and is set
        /// back on every exit path, including validation failures, offline or disconnected servos
        /// and exceptions. Validation runs before the connection checks, so an incomplete
        /// allocation is reported even when offline.
        /// </summary>
        private async Task DoConfigDone()
        {
            try
            {
                if (!Model.ConfimEnabled)
                    return;

                Model.ConfimEnabled = false;

                if (!ValidatePortSelection())
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                        Properties.Resources.DownloadFailedTip,
                        Properties.Resources.Do);

                    Model.ConfimEnabled = true;
                    return;
                }

                if (CurrentDevice.ServoStatus == ServoStatus.Offline)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning,
                        Properties.Resources.DownloadFailedWhenInOfflineTip,
                        Properties.Resources.Do);

                    Model.ConfimEnabled = true;
                    return;
                }

                if (CurrentDevice.ServoStatus == ServoStatus.Disconnect)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                        Properties.Resources.DownloadFailedWhenInDisconnected,
                        Properties.Resources.Do);
                    Model.ConfimEnabled = true;

                    return;
                }

                // Must run before the writes: it re-reads the device and patches this panel's
                // digits and bits into PnData and ReverseState, which the two writes then send.
                await RecomponentPnReverseBit();

                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Do_Config1Command.Address,
                    Model.PnData, Model.Motor.AxisNumber);

                await Adapter.WriteAsync(
                    CurrentDevice.ServoConfiguration.ServoAddresses.Do_Config2Command.Address,
                    Model.ReverseState, Model.Motor.AxisNumber);

                MessageBoxHelper.ShowMessageBox(WarningLevel.Progress,
                    Properties.Resources.DownloadSuccessfulTip,
                    Properties.Resources.Do);

                Model.ConfimEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                    Properties.Resources.DownloadFailed,
                    Properties.Resources.Do);
                Logger.Error("Can not Configure the Di pings' state {0}",
                    ex.Message);

                Model.ConfimEnabled = true;
            }
        }

        /// <summary>
        /// Copies AllocationRecord into a list, bubble-sorts it by grid column (Item2) and rebuilds
        /// a dictionary in that order, so entry 0 is the leftmost pin column. Records at columns 4,
        /// 2, 3 come out as 2, 3, 4.
        /// </summary>
        private Dictionary<Tuple<int, int>, uint> SortAllocationRecord()
        {
            var sortedAllocationRecordList = new List<KeyValuePair<Tuple<int, int>, uint>>();
            Model.AllocationRecord
                .ForEach(a => { sortedAllocationRecordList.Add(a); });

            for (var i = 0; i < sortedAllocationRecordList.Count; i++)
            {
                for (var j = 0; j < sortedAllocationRecordList.Count - 1 - i; j++)
                {
                    if (sortedAllocationRecordList[j].Key.Item2 >
                        sortedAllocationRecordList[j + 1].Key.Item2)
                    {
                        var temp = sortedAllocationRecordList[j];
                        sortedAllocationRecordList[j] = sortedAllocationRecordList[j + 1];
                        sortedAllocationRecordList[j + 1] = temp;
                    }
                }
            }

            var sortedAllocationRecord = new Dictionary<Tuple<int, int>, uint>();

            sortedAllocationRecordList
                .ForEach(a => { sortedAllocationRecord.Add(a.Key, a.Value); });

            return sortedAllocationRecord;
        }

        /// <summary>
        /// Starts from fresh device words so untouched digits and bits keep their device values. It
        /// writes the row index of the k-th sorted record into a Pn hex digit and its Value into a
        /// reverse bit, inverting InitialPortState's remap. ElementAt relies on the dictionary
        /// enumerating in insertion order. With fewer records than a branch reads, ElementAt throws
        /// into DoConfigDone's catch.
        /// </summary>
        private async Task RecomponentPnReverseBit()
        {
            var sortedAllocationRecord = SortAllocationRecord();

            await ReadPnDataAsync();

            // The reverse base is _originReverseState, which the ReadPnDataAsync call above has
            // just refreshed.
            uint newPnData = (uint)Model.PnData, newReverseState = (uint)_originReverseState;

            if (CurrentDevice.ServoNumber.ToString().StartsWith("1_8")
                || CurrentDevice.ServoNumber.ToString().StartsWith("1_4"))
            {
                // The first two pin columns go to Pn digits 1 and 2 and to reverse bits 0 and 2,
                // matching the read remap.
                Methods.SetNumberBit(ref newPnData, 1,
                    (uint)sortedAllocationRecord.ElementAt(0).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 2,
                    (uint)sortedAllocationRecord.ElementAt(1).Key.Item1, 16);

                Methods.SetNumberBit(ref newReverseState, 0,
                    sortedAllocationRecord.ElementAt(0).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 2,
                    sortedAllocationRecord.ElementAt(1).Value, 2);
            }
            else if (CurrentDevice.ServoNumber.ToString().StartsWith("1_3"))
            {
                // For example, sorted records (row 2, col 2) -> 0, (row 0, col 3) -> 1 and (row 1,
                // col 4) -> 0 set Pn digits 0, 1, 2 to 2, 0, 1, making the low 12 bits 0x102. They
                // also set reverse bit 3 to 0, bit 0 to 1 and bit 2 to 0.
                Methods.SetNumberBit(ref newPnData, 0,
                    (uint)sortedAllocationRecord.ElementAt(0).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 1,
                    (uint)sortedAllocationRecord.ElementAt(1).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 2,
                    (uint)sortedAllocationRecord.ElementAt(2).Key.Item1, 16);

                Methods.SetNumberBit(ref newReverseState, 3,
                    sortedAllocationRecord.ElementAt(0).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 0,
                    sortedAllocationRecord.ElementAt(1).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 2,
                    sortedAllocationRecord.ElementAt(2).Value, 2);
            }
            else if (CurrentDevice.ServoConfiguration.ServoSeries == ServoSeries.Lvsj)
            {
                // Lvsj writes the three columns into reverse bits 1, 2 and 3, the inverse of its
                // one-place shift on read.
                Methods.SetNumberBit(ref newPnData, 0,
                    (uint)sortedAllocationRecord.ElementAt(0).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 1,
                    (uint)sortedAllocationRecord.ElementAt(1).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 2,
                    (uint)sortedAllocationRecord.ElementAt(2).Key.Item1, 16);

                Methods.SetNumberBit(ref newReverseState, 1,
                    sortedAllocationRecord.ElementAt(0).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 2,
                    sortedAllocationRecord.ElementAt(1).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 3,
                    sortedAllocationRecord.ElementAt(2).Value, 2);
            }
            else if (CurrentDevice.ServoConfiguration.ServoSeries == ServoSeries.Lvlj)
            {
                // Lvlj writes two Pn digits and reverse bits 1 and 2.
                Methods.SetNumberBit(ref newPnData, 0,
                    (uint)sortedAllocationRecord.ElementAt(0).Key.Item1, 16);
                Methods.SetNumberBit(ref newPnData, 1,
                    (uint)sortedAllocationRecord.ElementAt(1).Key.Item1, 16);

                Methods.SetNumberBit(ref newReverseState, 1,
                    sortedAllocationRecord.ElementAt(0).Value, 2);
                Methods.SetNumberBit(ref newReverseState, 2,
                    sortedAllocationRecord.ElementAt(1).Value, 2);
            }
            else
            {
                throw new NotSupportedException("Not support current servo now.");
            }

            Model.PnData = (int)newPnData;
            Model.ReverseState = (int)newReverseState;
        }

        /// <summary>
        /// Column 0 only repaints its cell white, column 1 toggles the reverse value of the record
        /// for that row, and any other column changes the allocation. Records are matched by row
        /// alone, since a row holds at most one pin column.
        /// </summary>
        private void OnDataGridCellSelectedCommand(object cell)
        {
            try
            {
                if (cell is CellPosition selectedCell && selectedCell.ColumnIndex == 0)
                {
                    ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex,
                        ReverseState.None);
                    return;
                }

                if (cell is CellPosition selectedCellCell && selectedCellCell.ColumnIndex == 1)
                {
                    var hasAllocationRecord = false;

                    foreach (var a in Model.AllocationRecord)
                    {
                        if (a.Key.Item1.Equals(selectedCellCell.RowIndex))
                        {
                            // Flips between 0 and 1 and paints the stored value cast to
                            // ReverseState; the loop breaks at once, so it never continues over
                            // the changed dictionary.
                            Model.AllocationRecord[a.Key] = (uint)(a.Value == 1 ? 0 : 1);
                            ConfigDataGrid(selectedCellCell.RowIndex, selectedCellCell.ColumnIndex,
                                (ReverseState)Model.AllocationRecord[a.Key]);
                            hasAllocationRecord = true;
                            break;
                        }
                    }

                    // A row with no pin has no state to toggle, so its state cell is blanked.
                    if (!hasAllocationRecord)
                    {
                        ConfigDataGrid(selectedCellCell.RowIndex, selectedCellCell.ColumnIndex,
                            ReverseState.None);
                    }

                    return;
                }

                if (cell is CellPosition currentSelection)
                    UpdateAllocation(currentSelection);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Keeps one pin column per row and one row per pin column. Clicking a free cell with no
        /// conflicts selects it, and clicking a selected cell clears it. A conflicting record in
        /// the same column or row is removed and the clicked cell selected. A new selection always
        /// starts with reverse value 0 and is painted Normal.
        /// </summary>
        private void UpdateAllocation(CellPosition selectedCell)
        {
            Tuple<int, int> rowItemLastSelected = null, columnItemLastSelected = null;
            var isCurrentItemAlreadyExistsInAllocation = false;

            foreach (var a in Model.AllocationRecord)
            {
                // Another row already holds this pin column; it will be displaced.
                if (a.Key.Item1 != selectedCell.RowIndex && a.Key.Item2 == selectedCell.ColumnIndex)
                {
                    rowItemLastSelected = a.Key;
                    isCurrentItemAlreadyExistsInAllocation = true;
                }

                // This row already holds another pin column; it will be displaced.
                if (a.Key.Item1 == selectedCell.RowIndex && a.Key.Item2 != selectedCell.ColumnIndex)
                {
                    columnItemLastSelected = a.Key;
                    isCurrentItemAlreadyExistsInAllocation = true;
                }

                if (a.Key.Item1 == selectedCell.RowIndex && a.Key.Item2 == selectedCell.ColumnIndex)
                {
                    isCurrentItemAlreadyExistsInAllocation = true;
                }
            }

            if (!isCurrentItemAlreadyExistsInAllocation)
            {
                Model.AllocationRecord.Add(
                    new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex), 0);
                ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex,
                    ReverseState.Normal);
            }
            else
            {
                // Also runs when only a conflict was found; the key is absent then, and the block
                // below reselects the cell.
                Model.AllocationRecord.Remove(
                    new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex));
                ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex,
                    ReverseState.None);
            }

            // The clicked cell is painted last, because clearing columnItemLastSelected blanks
            // state column 1 of this same row and painting Normal afterwards restores it.
            if (rowItemLastSelected != null || columnItemLastSelected != null)
            {
                if (rowItemLastSelected != null)
                {
                    Model.AllocationRecord.Remove(rowItemLastSelected);
                    ConfigDataGrid(rowItemLastSelected.Item1, rowItemLastSelected.Item2,
                        ReverseState.None);
                }

                if (columnItemLastSelected != null)
                {
                    Model.AllocationRecord.Remove(columnItemLastSelected);
                    ConfigDataGrid(columnItemLastSelected.Item1, columnItemLastSelected.Item2,
                        ReverseState.None);
                }

                Model.AllocationRecord.Add(
                    new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex), 0);
                ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex,
                    ReverseState.Normal);
            }
        }

        /// <summary>
        /// Normal and Reversed colour the pin cell, put the row name in it, then set the label of
        /// the row's state column 1. None whitens the cell and, unless it is column 0, also blanks
        /// its content and the row's state column.
        /// </summary>
        private void ConfigDataGrid(int rowIndex, int columnIndex, ReverseState reverseState)
        {
            var esDataGrid = Model.MainPanelViewInstance.OutputDataGrid;

            switch (reverseState)
            {
                case ReverseState.Reversed:
                    esDataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors
                            .CornflowerBlue));
                    esDataGrid.SetContent(rowIndex, columnIndex, Model.RowNames[rowIndex]);
                    esDataGrid.SetBackground(rowIndex, 1,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors
                            .Chocolate));
                    esDataGrid.SetContent(rowIndex, 1, Properties.Resources.Reversed);
                    break;
                case ReverseState.Normal:
                    esDataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors
                            .CornflowerBlue));
                    esDataGrid.SetContent(rowIndex, columnIndex, Model.RowNames[rowIndex]);
                    esDataGrid.SetBackground(rowIndex, 1,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Aqua));
                    esDataGrid.SetContent(rowIndex, 1, Properties.Resources.Normal);
                    break;
                case ReverseState.None:
                    esDataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors
                            .White));

                    if (columnIndex != 0)
                    {
                        esDataGrid.SetBackground(rowIndex, 1,
                            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors
                                .White));
                        esDataGrid.SetContent(rowIndex, columnIndex, string.Empty);
                        esDataGrid.SetContent(rowIndex, 1, string.Empty);
                    }

                    break;
            }
        }

        /// <summary>
        /// Needs one record per pin column; Count - 1 leaves out the allocation column. Because
        /// UpdateAllocation keeps columns unique, equal counts mean every pin has a row.
        /// </summary>
        private bool ValidatePortSelection()
        {
            return Model.AllocationRecord.Count == Model.ColumnNames.Count - 1;
        }
    }
}
