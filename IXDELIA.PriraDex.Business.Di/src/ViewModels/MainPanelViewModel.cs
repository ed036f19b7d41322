/*
 * Drives a WPF grid that assigns input rows to servo ports and keeps the assignment in two pairs
 * of device words. One pair packs a row number per port as hexadecimal digits, and the other packs
 * a reverse flag per port as binary digits. Loading fills row and column names from the database,
 * then either reads the words from a connected servo or builds a default one-to-one mapping,
 * checks that no row repeats, and paints each port's cell. Cell clicks edit an in-memory record
 * keyed by (row, column). Confirm sorts that record by column, re-encodes it over freshly read
 * device words and writes all four words back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.Controls.UserControls;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Di.ViewModels
{
    public class MainPanelViewModel : IPanel
    {
        #region Properties

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public int HashCode { get; set; }

        public System.Windows.Input.ICommand DataGridSelectedCellsChangedCommand { get; }

        public System.Windows.Input.ICommand DiConfirmCommand { get; }

        /// <summary>
        /// Shared state for every step below: row and column names, the PnData and ReverseState
        /// word arrays, the AllocationRecord of (row, column) to state, and the view holding
        /// InputDataGrid.
        /// </summary>
        public Models.UIControlsModel Model { get; }

        /// <summary>
        /// Both public methods overwrite this with a fresh device read before reading it. A null
        /// read leaves it null.
        /// </summary>
        private int[] _pnData= new int[] {0x3210,0x7654};

        /// <summary>
        /// Only checked for null in SetPnByPortBitFromPageTurnZero, to decide whether the patch
        /// runs.
        /// </summary>
        private int[] _reverseData = new int[2];

        #endregion

        #region constructor

        public MainPanelViewModel()
        {
            Model = new Models.UIControlsModel();
            DiConfirmCommand = new RelayCommand(DiConfigCommand_OnExecute);
            DataGridSelectedCellsChangedCommand = new RelayCommand(OnDataGridCellSelected);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns eight values, four digits from each of the two read words, lowest digit first.
        /// If the read returns null, the list is empty.
        /// </summary>
        public async Task<List<uint>> GetPnBitData(uint axisNumber)
        {
            _pnData= await Adapter.ReadFromAsync((CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address),2,axisNumber);
            
            var bitPn = new List<uint>();
            if (_pnData != null)
                for (int i = 0; i <= 1; i++)
                    for (int j = 0; j <= 3; j++)
                    {
                        // GetNumberBit is used here as digit j in base 16, counted from the low
                        // end, which matches how UpdatePnDataFromTurnZero rebuilds words; for
                        // 0x3210 the loop yields 0, 1, 2, 3.
                        var bit3 =Methods.GetNumberBit((uint) _pnData[i], j, 16);
                        bitPn.Add(bit3);
                    }

            return bitPn;
        }

        /// <summary>
        /// Patches one port digit of the row-number words on the device to a fixed value picked by
        /// name, then writes both words back. data selects the digit across the two words: 0–3 in
        /// the first word, 4 and up in the second.
        /// </summary>
        public async Task SetPnByPortBitFromPageTurnZero(int data, string name, uint axisNumber)
        {
            var array = await Adapter.ReadFromAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address, 2,axisNumber);
            _pnData = array;
            // The reverse words serve only as a gate. If either read is null, the patch is
            // skipped, but the Pn words are still written back unchanged when only the reverse
            // read failed.
            _reverseData = await Adapter.ReadFromAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config3Command.Address, 2,axisNumber);

            if ((_pnData != null) && (_reverseData != null))
            {
                UpdatePnDataFromTurnZero(data, name, ref _pnData);
            }

            if (_pnData != null)
            {
                // The first word goes to Di_Config1 and the second to Di_Config2, so the single
                // two-word read at Di_Config1 supplies both addresses.
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address,
                    _pnData[0], axisNumber);
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config2Command.Address,
                    _pnData[1], axisNumber);
            }
            
        }

        public void Dispose()
        {
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        /// <summary>
        /// The row and column load runs beside DisplayPnAndPort and is awaited before
        /// InitialPortState starts; it also waits on the grid generator before drawing.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            // Must be set before InitialDataGridRowsColumns, which reads Model.Motor.AxisNumber.
            Model.Motor = motor;
            var rowsColumns = InitialDataGridRowsColumns();
            // This call is async void and cannot be awaited, so its two lists may still be filling
            // when InitialPortState starts.
            DisplayPnAndPort();
            await rowsColumns;
            // InitialPortState needs ColumnNames to give the port count, which is why rowsColumns
            // is awaited first. False means the device words failed the duplicate check.
            var dataState = await InitialPortState();
            if (!dataState)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Properties.Resources.PnParameterErrorTip,
                    Properties.Resources.Di);
            }
        }

        /// <summary>
        /// Repaints without reloading names. The record is emptied and each non-header cell is
        /// whitened before the words are read and painted again.
        /// </summary>
        public async void OnRender()
        {
            Model.AllocationRecord.Clear();
            ResetPortState();
            var dataState = await InitialPortState();
            if (!dataState)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Properties.Resources.PnParameterErrorTip,
                    Properties.Resources.Di);
            }
        }

        public bool PreviewClose()
        {
            return true;
        }

        #endregion

        #region Private Methods

        private async void DisplayPnAndPort()
        {
            try
            {
                var dic = new Dictionary<string, object> {{"Type", IoConfigType.DOCommandAssign.ToString()}};
                var items = await Model.PinDataProvider.GetItemsAsync<PinParameter>(
                    CurrentDevice?.ServoNumber, dic);
                var pnParameters = items;
                // The first list takes the extra item when the count is odd. For example, five
                // items give middle 3: items 0–2 go to list 1 and items 3–4 to list 2. Errors are
                // only logged.
                var middle = pnParameters.Count%2 == 0 ? pnParameters.Count/2 : pnParameters.Count/2 + 1;
                for (var j = 0; j < pnParameters.Count; j++)
                {
                    var para = pnParameters[j];
                    var pnPortSb = new StringBuilder();
                    pnPortSb.AppendFormat("Pn{0}.{1}: {2}{3}", para.PrimaryNo, para.SubNo, Properties.Resources.CorrespondingPort, para.Name);
                    if (j < middle)
                    {
                        Model.CorrespondenceBetweenPnAndPort1.Add(pnPortSb.ToString());
                    }
                    else
                    {
                        Model.CorrespondenceBetweenPnAndPort2.Add(pnPortSb.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Read database failed when try to get PinParameter items in Di:{0}", e.Message);
            }
        }

        /// <summary>
        /// Returns false only when CheckPnData rejects the device words. An exception is logged and
        /// the current result is returned, so a failure before the check reports success and shows
        /// no message.
        /// </summary>
        private async Task<bool> InitialPortState()
        {
            var initialResult = true;
            try
            {
                if (CurrentDevice.ServoStatus == ServoStatus.Connected)
                {
                    await ReadPnData();
                    initialResult = CheckPnData();
                }
                else
                {
                    // ColumnNames.Count - 1 is the port count, because the first name is the
                    // allocation header. One word holds four ports, so five ports give ceil(5/4) =
                    // 2 words.
                    var arrayDimension = Math.Ceiling((Model.ColumnNames.Count - 1)*1.0/4);
                    await InitalPnDataAndReverseState((Convert.ToInt32(arrayDimension)));
                    for (var i = 0; i < arrayDimension; i++)
                    {
                        var sb = new StringBuilder();
                        // Builds the default one-to-one mapping by writing digits from high to
                        // low. With i = 0 the text "3210" is parsed as 0x3210, so port m maps to
                        // row m; with i = 1 it is 0x7654.
                        for (int j = 3; j >= 0; j--)
                        {
                            sb.Append((j + i*4));
                        }
                        Model.PnData[i] = Convert.ToInt32(sb.ToString(), 16);
                        // The offline default marks no port as reversed.
                        Model.ReverseState[i] = 0;
                    }
                }

                if (initialResult)
                {
                    // Waits so the cells exist before painting. The wait gives up after about two
                    // seconds without reporting anything.
                    await WaitEsDataGridReady();
                    var m = 0;
                    for (var i = 0; i < Model.PnData.Length; i++)
                    {
                        for (var j = 0; j < 4; j++)
                        {
                            // Stops after the last port, so unused digits in the last word are
                            // ignored.
                            if (m >= Model.ColumnNames.Count - 1)
                                break;
                            var pin = Methods.GetNumberBit((uint) Model.PnData[i], j, 16);
                            var reverseState = Methods.GetNumberBit((uint) Model.ReverseState[i], j, 2);
                            // Port m sits in grid column m + 2, because column 0 holds row headers
                            // and column 1 holds the state. The digit itself is the row index.
                            ConfigDataGrid((int) pin, m + 2, (ReverseState) reverseState);
                            // The key is (row, column) and the value is the raw reverse digit.
                            // DiConfigDone rebuilds the device words from these entries.
                            Model.AllocationRecord.Add(new Tuple<int, int>((int) pin, m + 2), reverseState);

                            m++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Initial Di DataGrid failed:{0}", e.Message);
            }
            return initialResult;
        }

        /// <summary>
        /// Reads two words from each address into the Model arrays. Used at load and again before
        /// confirm, so confirm starts from current device values.
        /// </summary>
        private async Task ReadPnData()
        {
            Model.PnData = await Adapter.ReadFromAsync(
                CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address, 2, Model.Motor.AxisNumber);
            Model.ReverseState = await Adapter.ReadFromAsync(
                CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config3Command.Address, 2, Model.Motor.AxisNumber);
        }

        /// <summary>
        ///     Clear DataGrid's port state except for the row header and column header.
        /// </summary>
        private void ResetPortState()
        {
            // j + 1 spans columns 1 through ColumnNames.Count. That covers the state column and
            // every port column, since the last port sits at column Count.
            for (var i = 0; i < Model.RowNames.Count; i++)
            {
                for (var j = 0; j < Model.ColumnNames.Count; j++)
                {
                    ConfigDataGrid(i, j + 1, ReverseState.None);
                }
            }
        }

        /// <summary>
        ///     Verify that PnData is correct
        /// </summary>
        /// <returns></returns>
        private bool CheckPnData()
        {
            string hexPndata = "";
            // Each word becomes at least four hex digits, and the groups are concatenated. For
            // {0x3210, 0x7654} this gives "32107654".
            Model.PnData.ForEach(pn => hexPndata += Convert.ToString(pn, 16).PadLeft(4, '0'));
            var subAry = hexPndata.ToCharArray();
            int j = 0;
            var sb = new StringBuilder();
            for (int i = 1; i <= hexPndata.Length; i++)
            {
                // Reads each group of four from right to left, so digits arrive lowest first, in
                // port order. With five ports, "0123" is collected, then "4".
                for (int m = i*4 - 1; m >= (i - 1)*4; m--)
                {
                    j++;
                    sb.Append(subAry[m]);

                    // Returns as soon as one digit per port is collected and is true when they are
                    // all distinct. For example, "01234" passes, but giving row 2 to two ports
                    // fails. With zero or one port, the first digit alone decides, and it returns
                    // true.
                    if (j >= Model.ColumnNames.Count - 1)
                    {
                        var p = sb.ToString().ToCharArray();
                        return sb.ToString().Length == p.Distinct().Count();
                    }
                }
            }
            // An empty PnData gives no digits, reaches here, and counts as invalid.
            return false;
        }

        private async Task InitalPnDataAndReverseState(int arrayDimension)
        {
            // Waits for the grid before sizing the arrays to one word per four ports; both start
            // zero-filled.
            await WaitEsDataGridReady();
            Model.PnData = new int[Convert.ToInt32(arrayDimension)];
            Model.ReverseState = new int[Convert.ToInt32(arrayDimension)];
        }

        private async Task WaitEsDataGridReady()
        {
            // Polls every 5 ms until containers are generated or 2000 ms have passed. It returns
            // silently either way, so callers may paint into an unfinished grid.
            var watcher = Stopwatch.StartNew();
            do
            {
                if (Model.MainPanelViewInstance.InputDataGrid.ItemContainerGenerator.Status ==
                    System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    break;
                }
                await Task.Delay(5);
            } while (watcher.ElapsedMilliseconds <= 2000.0);
        }

        private void ConfigDataGrid(int rowIndex, int columnIndex, ReverseState reverseState)
        {
            var dataGrid = Model.MainPanelViewInstance.InputDataGrid;
            // Yes and No mark the port cell with the row's name, then set column 1's colour and
            // text for that row. When columnIndex is 1 itself, the second pair of calls overwrites
            // the first, so column 1 shows only the state.
            switch (reverseState)
            {
                case ReverseState.Yes:
                    dataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.CornflowerBlue));
                    dataGrid.SetContent(rowIndex, columnIndex, Model.RowNames[rowIndex]);
                    dataGrid.SetBackground(rowIndex, 1,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Chocolate));
                    dataGrid.SetContent(rowIndex, 1, Properties.Resources.Reversed);
                    break;
                case ReverseState.No:
                    dataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.CornflowerBlue));
                    dataGrid.SetContent(rowIndex, columnIndex, Model.RowNames[rowIndex]);
                    dataGrid.SetBackground(rowIndex, 1, 
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Aqua));
                    dataGrid.SetContent(rowIndex, 1, Properties.Resources.Normal);
                    break;
                case ReverseState.None:
                    dataGrid.SetBackground(rowIndex, columnIndex,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White));
                    // Column 0 holds row names, so a None there only whitens the cell and keeps
                    // its text. For other columns, None also blanks the cell and the row's state
                    // cell.
                    if (columnIndex != 0)
                    {
                        dataGrid.SetBackground(rowIndex, 1,
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White));
                        dataGrid.SetContent(rowIndex, columnIndex, "");
                        dataGrid.SetContent(rowIndex, 1, "");
                    }
                    break;
            }
        }

        private async Task InitialDataGridRowsColumns()
        {
            try
            {
                // Row names come from IO parameters with the configured prefix. Column names come
                // next: the allocation header first, then one name per port. A missing current
                // device falls back to ServoNumber(1, 1, 1).
                var dic = new Dictionary<string, object> { { "Type", IoConfigType.DOCommandAssign.ToString() } };
                var ioParameters = await Model.IoDataProvider.GetItemsAsync<IOParameter>(
                    CurrentDevice?.ServoNumber ?? new ServoNumber(1, 1, 1), dic);
                ioParameters.ForEach(g => Model.RowNames.Add(Properties.Settings.Default.DINamePrefix + g.Name));

                Model.ColumnNames.Add(Properties.Resources.DiViewAllocation);

                // Axis 1 on the ESMI series uses five fixed port labels instead of the database
                // pin names.
                if (Model.Motor.AxisNumber == 1 && CurrentDevice?.ServoConfiguration.ServoSeries == ServoSeries.ESMI)
                {
                    string[] portArray = {"CN1: Pin24", "CN1: Pin23", "CN1: Pin22", "CN1: Pin21", "CN1: Pin20"};
                    portArray.ForEach(pin => Model.ColumnNames.Add(pin));
                    return;
                }

                var items = await Model.PinDataProvider.GetItemsAsync<Global.Shared.Models.PinParameter>(
                    CurrentDevice?.ServoNumber ?? new ServoNumber(1, 1, 1), dic);
                items.ForEach(para => Model.ColumnNames.Add(para.Name));
            }
            catch (Exception e)
            {
                Logger.Error("Read database failed when get PinParamter and IOParameter in Di:{0}", e.Message);
            }
        }

        private void UpdatePnDataFromTurnZero(int bit, string name, ref int[] Pn)
        {
            // Digits 0–3 come from word 0 and higher indexes from word 1, offset by 4. The target
            // digit is replaced and the word is rebuilt lowest digit first. For example, 0x3210
            // with bit 2 and "SHOM" gives digits 0, 1, 13, 3, which is 0x3D10.
            uint[] pinArray = new uint[4];
            if (bit <= 3)
            {
                for (int i = 0; i <= 3; i++)
                {
                    // Reads from the _pnData field but writes through Pn; the only caller passes
                    // that same field by ref.
                    pinArray[i] = Methods.GetNumberBit((uint)_pnData[0], i, 16);
                }
                if (name == "SHOM")
                {
                    pinArray[bit] = 13;
                }
                else
                {
                    pinArray[bit] = 14;
                }
                Pn[0] = (int)pinArray[0] + (int)pinArray[1] * 16 + (int)pinArray[2] * 16 * 16 + (int)pinArray[3] * 16 * 16 * 16;
            }
            else
            {
                for (int i = 0; i <= 3; i++)
                {
                    pinArray[i] = Methods.GetNumberBit((uint)_pnData[1], i, 16);
                }
                if (name == "SHOM")
                {
                    pinArray[bit - 4] = 13;
                }
                else
                {
                    pinArray[bit - 4] = 14;
                }
                Pn[1] = (int)pinArray[0] + (int)pinArray[1] * 16 + (int)pinArray[2] * 16 * 16 +
                        (int)pinArray[3] * 16 * 16 * 16;
            }
        }

        /// <summary>
        /// Command handlers return void, so this wrapper is async void. DiConfigDone catches its
        /// own exceptions.
        /// </summary>
        private async void DiConfigCommand_OnExecute(object e)
        {
            await DiConfigDone();
        }

        private bool ValidatePortSelection()
        {
            // UpdateAllocation replaces any other record in the same row or column. So a count
            // equal to the port count means each port column has one row.
            return Model.AllocationRecord.Count == Model.ColumnNames.Count - 1;
        }

        private async Task DiConfigDone()
        {
            try
            {
                // ConfimEnabled works as a busy flag: a second confirm while one is running
                // returns at once. Each later exit path sets it back to true.
                if (!Model.ConfimEnabled) return;
                Model.ConfimEnabled = false;
                if (!ValidatePortSelection())
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Properties.Resources.DownloadFailedTip,
                        Properties.Resources.Di);
                    Model.ConfimEnabled = true;
                    return;
                }
                if (CurrentDevice.ServoStatus == ServoStatus.DisconnectedToServerWhenOffline)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning,
                        Properties.Resources.DownloadFailedWhenInOfflineTip, Properties.Resources.Di);
                    Model.ConfimEnabled = true;
                    return;
                }
                if (CurrentDevice.ServoStatus == ServoStatus.Disconnected)
                {
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error,
                        Properties.Resources.DownloadFailedWhenInDisconnected, Properties.Resources.Di);
                    Model.ConfimEnabled = true;
                    return;
                }

                // Sorting by column puts records in port order, which the digit packing relies on.
                var allocationRecord = SortAllocationRecord();
                await UpdatePnDataAndReverseStateAsync(allocationRecord);
                // Row numbers go to Config1 and Config2, reverse flags to Config3 and Config4. A
                // failure partway shows the error message after any earlier writes have already
                // been sent.
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config1Command.Address,
                    Model.PnData[0], Model.Motor.AxisNumber);
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config2Command.Address,
                    Model.PnData[1], Model.Motor.AxisNumber);
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config3Command.Address,
                    Model.ReverseState[0], Model.Motor.AxisNumber);
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Di_Config4Command.Address,
                    Model.ReverseState[1], Model.Motor.AxisNumber);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information,
                        Properties.Resources.DownloadSuccessfulTip, Properties.Resources.Di);
                Model.ConfimEnabled = true;
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Properties.Resources.DownloadFailed,
                    Properties.Resources.Di);
                Logger.Error("Can not Configure the Di pings' state {0}", e.Message);
                Model.ConfimEnabled = true;
            }
        }

        /// <summary>
        /// Sort the items list by The items column's index, because The items may be in disorder when displayed on the DataGrid
        /// </summary>
        /// <returns></returns>
        private IOrderedEnumerable<KeyValuePair<Tuple<int, int>, uint>> SortAllocationRecord()
        {
            // OrderBy is deferred, so each enumeration re-sorts the dictionary as it is at that
            // moment.
            return Model.AllocationRecord.OrderBy(record => record.Key.Item2);
        }

        private async Task UpdatePnDataAndReverseStateAsync(
            IOrderedEnumerable<KeyValuePair<Tuple<int, int>, uint>> allocationRecord)
        {
            // Packs the sorted record into text, one character per port, then parses it four
            // characters at a time into the word arrays.
            var pnDatas = new StringBuilder();
            var reverseStates = new StringBuilder();

            //combine the PnData and reverseState  
            allocationRecord.ForEach(
                p => pnDatas.Append(Convert.ToString((p.Key).Item1, 16)));
            // State values are appended as text. The base-2 parse in GetSubData needs each value
            // to be 0 or 1; otherwise it throws, and DiConfigDone reports the failure.
            allocationRecord.ForEach(p => reverseStates.Append(p.Value));

            // Five ports give "01234", which needs ceil(5/4) = 2 words.
            var dimension = (int) Math.Ceiling(pnDatas.Length*1.0/4);
            var formatedPnData = pnDatas.ToString();
            var formatedReverseState = reverseStates.ToString();

            // Re-reading first means digits past the last assigned port keep their device values.
            await ReadPnData();
            for (var i = 0; i < dimension; i++)
            {
                // The last group may be shorter. With five ports, group 0 has width 4 and group 1
                // has width 1.
                var subDataCount = formatedPnData.Length - i*4 < 4 ? formatedPnData.Length - i*4 : 4;
                // "0123" is reversed and parsed as 0x3210. Group 1, "4", parses as 4 and lands in
                // digit 0 of word 1.
                var subPnData = GetSubData(formatedPnData, i, subDataCount, 16);
                var subReverseState = GetSubData(formatedReverseState, i, subDataCount, 2);
                for (var j = i*4; j < formatedPnData.Length && j < i*4 + 4; j++)
                {
                    var subPnDataBitIndex = j - i*4;
                    // A property cannot be passed by ref, so each array is aliased in a local.
                    // SetSubData only writes elements, so the Model arrays change in place.
                    var temp1 = Model.PnData;
                    SetSubData(i, subPnDataBitIndex, subPnData, 16, ref temp1);
                    var temp2 = Model.ReverseState;
                    SetSubData(i, subPnDataBitIndex, subReverseState, 2, ref temp2);
                }
            }
        }

        private void SetSubData(int dimensionIndex, int subPnDataBitIndex, uint subPnData, int dataBase, ref int[] dataArray)
        {
            // Copies one digit from subPnData into the same position of the stored word and leaves
            // the other digits as read. For example, digit 4 at position 0 of 0x7659 gives 0x7654.
            var subData = Methods.GetNumberBit(subPnData, subPnDataBitIndex, dataBase);
            var tmpData = (uint) dataArray[dimensionIndex];
            Methods.SetNumberBit(ref tmpData, subPnDataBitIndex, subData, dataBase);
            dataArray[dimensionIndex] = (int) tmpData;
        }

        private uint GetSubData(string data, int i, int subDataWidth, int dataBase)
        {
            // Takes width characters from offset i*4 and reverses them, so the first port becomes
            // the lowest digit, then parses them in the given base.
            var array = data.Substring(i*4, subDataWidth).ToCharArray();
            Array.Reverse(array);
            return Convert.ToUInt32(new string(array), dataBase);
        }

        private void OnDataGridCellSelected(object cell)
        {
            try
            {
                // Column 0 is a header, column 1 toggles the row's state, and any other column
                // edits the port assignment.
                var selectedCell = cell as CellPosition;
                
                // The row header column should not respond to the cell selected event.
                if (selectedCell?.ColumnIndex == 0)
                {
                    ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, ReverseState.None);
                    return;
                }

                if (selectedCell?.ColumnIndex == 1)
                {
                    //The ReverseState model  cell should respond to the cell selected event. 
                    var hasRecord = false;
                    // Only the first record for the row is toggled: Yes becomes No, and any other
                    // value becomes Yes. The break leaves the loop right after the dictionary is
                    // written, before the enumerator advances.
                    foreach (var record in Model.AllocationRecord.Where(record => record.Key.Item1.Equals(selectedCell.RowIndex)))
                    {
                        Model.AllocationRecord[record.Key] = record.Value == (uint)ReverseState.Yes ? (uint)ReverseState.No : (uint)ReverseState.Yes;
                        ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, (ReverseState)Model.AllocationRecord[record.Key]);
                        hasRecord = true;
                        break;
                    }
                    // A row with no assigned port just has its state cell cleared.
                    if (!hasRecord)
                    {
                        ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, ReverseState.None);
                    }
                    return;
                }
                
                if (selectedCell != null) UpdateAllocation(selectedCell);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        private void UpdateAllocation(CellPosition selectedCell)
        {
            Tuple<int, int> lastSelectedRowCell = null;
            Tuple<int, int> lastSelectedColumnCell = null;

            var hasRecord = false;

            // The scan finds three things: another row holding this port, another port held by
            // this row, and the clicked cell itself.
            foreach (var record in Model.AllocationRecord)
            {
                if (record.Key.Item1 != selectedCell.RowIndex && record.Key.Item2 == selectedCell.ColumnIndex)
                {
                    lastSelectedRowCell = record.Key;
                    hasRecord = true;
                }

                if (record.Key.Item1 == selectedCell.RowIndex && record.Key.Item2 != selectedCell.ColumnIndex)
                {
                    lastSelectedColumnCell = record.Key;
                    hasRecord = true;
                }

                if (record.Key.Item1 == selectedCell.RowIndex && record.Key.Item2 == selectedCell.ColumnIndex)
                {
                    hasRecord = true;
                }
            }
            // A free cell with no conflicts is assigned with state No.
            if (!hasRecord)
            {
                Model.AllocationRecord.Add(new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex),
                    (uint) ReverseState.No);
                ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, ReverseState.No);
            }
            else
            {
                //If the selected cell at the same with the last selected column or row cell, remove the record and redraw DataGrid
                Model.AllocationRecord.Remove(new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex));
                // Clicking an assigned cell unassigns it. Removing by a new Tuple works because
                // Tuple compares by value, and the removal does nothing when only conflicts
                // matched.
                ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, ReverseState.None);
            }

            // Returns here after a plain assign or unassign.
            if (lastSelectedRowCell == null && lastSelectedColumnCell == null) return;

            //When to update allocation, it means that the newly selection and the lastSelectedRow OR the lastSelectedColumn have been found before.
            if (lastSelectedRowCell != null)
            {
                // Example: row 3 holds column 4, and the user clicks (5, 4). (3, 4) is removed and
                // cleared, and any other port of row 5 is cleared too. (5, 4) is then added as No,
                // so an earlier Reversed state on row 5 is lost.
                Model.AllocationRecord.Remove(lastSelectedRowCell);
                ConfigDataGrid(lastSelectedRowCell.Item1, lastSelectedRowCell.Item2, ReverseState.None);
            }

            if (lastSelectedColumnCell != null)
            {
                Model.AllocationRecord.Remove(lastSelectedColumnCell);
                ConfigDataGrid(lastSelectedColumnCell.Item1, lastSelectedColumnCell.Item2, ReverseState.None);
            }
            Model.AllocationRecord.Add(new Tuple<int, int>(selectedCell.RowIndex, selectedCell.ColumnIndex),
                (uint)ReverseState.No);
            // Redraw the last selection and the newly selection.
            ConfigDataGrid(selectedCell.RowIndex, selectedCell.ColumnIndex, ReverseState.No);
        }
        #endregion
    }
}
