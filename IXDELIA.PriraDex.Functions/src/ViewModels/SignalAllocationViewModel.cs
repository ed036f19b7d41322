/*
 * Lets the user assign IO signals of one configuration type to device pins and writes that
 * assignment back to the servo. Rows are the signals and Columns the pins. On navigation, each
 * pin's packed parameter is read into deviceHexValues and each state parameter into
 * stateBinaryValues, and InitMap combines both into DataGridMap. Apply packs the edited map back
 * into parameter words, values before states, and downloads them to the servo or the current axis.
 * A failed connection or a failed load closes the document.
 */
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public abstract class SignalAllocationViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest
    {
        protected IServo _servo;
        private readonly IoConfigType _ioConfigType;

        private List<IOParameter> _rows;
        public List<IOParameter> Rows
        {
            get => _rows;
            set
            {
                // SetProperty returns true only for a new reference, so RowNames is rebuilt only
                // then, each name with a leading slash.
                if (SetProperty(ref _rows, value))
                {
                    var rowNames = new List<string>();
                    _rows.ForEach(r => rowNames.Add("/" + r.Name));
                    RowNames = rowNames;
                }
            }
        }

        private List<string> _rowNames;
        public List<string> RowNames { get => _rowNames; set => SetProperty(ref _rowNames, value); }

        private List<PinParameter> _columns;
        public List<PinParameter> Columns
        {
            get => _columns;
            set
            {
                // Besides plain names, PnPorts labels each pin by parameter and sub-number:
                // PrimaryNo 5, SubNo 2 and name X give "Pn5.2: X".
                if (SetProperty(ref _columns, value))
                {
                    var columnNames = new List<string>();
                    _columns.ForEach(c => columnNames.Add(c.Name));
                    ColumnNames = columnNames;

                    var CNames = new List<string>();
                    _columns.ForEach(c => CNames.Add($"Pn{c.PrimaryNo}.{c.SubNo}: {c.Name}"));
                    PnPorts = CNames;
                }
            }
        }
        private ICanUpdateIoConfigStatus _canUpdateIoConfigStatus;
        public ICanUpdateIoConfigStatus CanUpdateIoConfigStatus
        {
            get => _canUpdateIoConfigStatus;
            set => SetProperty(ref _canUpdateIoConfigStatus, value);
        }
        private List<string> _columnNames;
        public List<string> ColumnNames { get => _columnNames; set => SetProperty(ref _columnNames, value); }

        /// <summary>
        /// One row per signal: [i,0] is the 1-based index into Columns, or -1 when unassigned, and
        /// [i,1] is the polarity flag; Apply treats only 1 as state bit 0.
        /// </summary>
        private int[,] _dataGridMap;
        public int[,] DataGridMap
        {
            get => _dataGridMap;
            set
            {
                SetProperty(ref _dataGridMap, value);
                // Raised on every assignment, even an unchanged one, so Apply rechecks the
                // mapping; ApplyCommand already exists by then because the constructor creates it.
                ApplyCommand.RaiseCanExecuteChanged();
            }

        }

        public DelegateCommand ApplyCommand { get; private set; }

        /// <summary>
        /// Key is (parameter number, digit position with 0 least significant), value is the row
        /// index held in that digit.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> deviceHexValues = new Dictionary<Tuple<int, int>, int>();
        /// <summary>
        /// Key is (state parameter number, bit position with 0 least significant), value is that
        /// bit.
        /// </summary>
        private Dictionary<Tuple<int, int>, int> stateBinaryValues = new Dictionary<Tuple<int, int>, int>();

        private List<string> _pnPorts;
        public List<string> PnPorts { get => _pnPorts; set => SetProperty(ref _pnPorts, value); }

        public SignalAllocationViewModel(IContainerProvider containerProvider, IoConfigType ioConfigType) : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            _ioConfigType = ioConfigType;
            ApplyCommand = new DelegateCommand(Apply, CanApply);

            _canUpdateConfigs = _containerProvider.Resolve<List<ICanUpdateIoConfigStatus>>();

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        private List<ICanUpdateIoConfigStatus> _canUpdateConfigs;
        private async void OnConnect(ConnectEventArgs args)
        {

            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);

                if (_canUpdateConfigs == null)
                    return;
                // Picks the status provider whose IoType matches and whose ServoNo equals this
                // servo's number string.
                var viewModel = _canUpdateConfigs.FirstOrDefault(s => s.IoType == _ioConfigType && _servo.ServoNumber.ToString() == s.ServoNo);
                if (viewModel != null)
                    CanUpdateIoConfigStatus = viewModel;
            }
            // A failed connection of this servo closes the document. The close is raised through
            // the dispatcher so it runs on the UI thread.
            if (!args.Successful && args.ConnectedServo.Equals(_servo))
            {
                Application.Current.Dispatcher.Invoke(() => CloseRequested?.Invoke(this, EventArgs.Empty));
            }
        }



        /// <summary>
        /// Enabled only when the number of rows with a pin equals the number of pins; if two pins
        /// name the same row, fewer rows are assigned and Apply stays disabled.
        /// </summary>
        private bool CanApply()
        {
            if (DataGridMap != null)
            {
                var usedData = 0;
                for (var i = 0; i < DataGridMap.GetLength(0); i++)
                {
                    if (DataGridMap[i, 0] != -1)
                    {
                        usedData++;
                    }
                }
                return usedData == ColumnNames.Count;
            }
            return false;
        }


        /// <summary>
        /// Values are written before states; an exception stops the sequence, so a failed value
        /// write leaves states unsent, and its message is shown.
        /// </summary>
        private async void Apply()
        {
            try
            {
                await ApplyValueAsync();
                await ApplyStateAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts every parameter word at 0 and then adds each position's row index times
        /// base^position. Example in hexadecimal mode: a pin at SubNo 2 assigned to row 5 adds 5 ×
        /// 16² = 1280.
        /// </summary>
        async Task ApplyValueAsync()
        {
            var values = new Dictionary<int, int>();

            for (var i = 0; i < Columns.Count; i++)
            {
                values[Columns[i].PrimaryNo] = 0;
            }
            // Same dictionary as the field, not a copy: assigned positions are overwritten, and
            // positions no pin uses keep the value last read.
            var dictionary = deviceHexValues;

            for (var j = 0; j < DataGridMap.GetLength(0); j++)
            {
                if (DataGridMap[j, 0] != -1)
                {
                    var column = Columns[DataGridMap[j, 0] - 1];
                    dictionary[new Tuple<int, int>(column.PrimaryNo, column.SubNo)] = j;
                }
            }

            // Digit packing applies unless the servo number is 10_2_1, 12_2_1 or 5_2_1024, or
            // contains 10_5; those use one byte per position. Ai always uses digits.
            // ReadValueHexAsync applies the same test, so reads and writes agree.
            if ((_servo.ServoNumber.ToString() != "10_2_1" && _servo.ServoNumber.ToString() != "12_2_1" && !_servo.ServoNumber.ToString().Contains("10_5") && _servo.ServoNumber.ToString() != "5_2_1024") || _ioConfigType == IoConfigType.Ai)
            {
                foreach (var data in dictionary)
                {
                    values[data.Key.Item1] += data.Value * (int)Math.Pow(16, data.Key.Item2);
                }
            }
            else
            {
                foreach (var data in dictionary)
                {
                    values[data.Key.Item1] += data.Value * (int)Math.Pow(256, data.Key.Item2);
                }
            }

            // Each word is downloaded in turn, either directly or through the multi-axis provider
            // for the current axis.
            if (_servo.SupportMultiAxies == false)
            {
                foreach (var data in values)
                {
                    await _servo.Download(data.Key, data.Value);
                }
            }
            else
            {
                foreach (var data in values)
                {
                    await _servo.MultiAxisProvider.Download(data.Key, data.Value, CurAxis);
                }
            }

        }

        /// <summary>
        /// Packs state bits with base 2: a flag of 1 becomes bit 0, any other flag becomes bit 1.
        /// Flags -1 at SubNo 0 and 1 at SubNo 3 give 1·2⁰ + 0·2³ = 1.
        /// </summary>
        async Task ApplyStateAsync()
        {
            var values = new Dictionary<int, int>();

            for (var i = 0; i < Columns.Count; i++)
            {
                values[Columns[i].StatePrimaryNo] = 0;
            }
            // Shares the field, so bits that no pin uses keep what ReadStateAsync read.
            var dictionary = stateBinaryValues;

            for (var j = 0; j < DataGridMap.GetLength(0); j++)
            {
                if (DataGridMap[j, 0] != -1)
                {
                    var column = Columns[DataGridMap[j, 0] - 1];
                    dictionary[new Tuple<int, int>(column.StatePrimaryNo, column.StateSubNo)] = DataGridMap[j, 1] == 1 ? 0 : 1;
                }
            }

            foreach (var data in dictionary)
            {
                values[data.Key.Item1] += data.Value * (int)Math.Pow(2, data.Key.Item2);
            }


            if (_servo.SupportMultiAxies == false)
            {
                foreach (var data in values)
                {
                    await _servo.Download(data.Key, data.Value);
                }
            }
            else
            {
                foreach (var data in values)
                {
                    await _servo.MultiAxisProvider.Download(data.Key, data.Value, CurAxis);
                }
            }
        }

        /// <summary>
        /// Columns must exist before the reads, which iterate Columns, and both reads must finish
        /// before InitMap looks them up.
        /// </summary>
        private async Task InitAsync()
        {
            await InitRowsColumnsAsync();
            await ReadValueHexAsync();
            await ReadStateAsync();
            InitMap();
        }

        public event EventHandler CloseRequested;

        private async Task InitRowsColumnsAsync()
        {
            // Rows are not filtered by axis; on multi-axis servos, only the current axis's pins
            // become columns.
            Rows = _servo.IOParameters.Where(p => p.Type == _ioConfigType).ToList();
            if (_servo.SupportMultiAxies == false)
            {
                Columns = _servo.PinParameters.Where(p => p.Type == _ioConfigType).ToList();
            }
            else
            {
                Columns = _servo.PinParameters.Where(s => s.AxisNumber == CurAxis.AxisNumber).Where(p => p.Type == _ioConfigType).ToList();
            }
        }

        private async Task ReadValueHexAsync()
        {

            // Cleared so entries from an earlier navigation do not survive a re-read.
            deviceHexValues.Clear();

            //Get number of corresponding params
            var pn = new List<int>();
            foreach (var column in Columns)
            {
                if (!pn.Contains(column.PrimaryNo))
                    pn.Add(column.PrimaryNo);
            }
            var parameters = new List<Parameter>();

            // First throws when no base parameter, one without SubNo, has that number;
            // OnNavigatedTo catches this and closes the document.
            pn.ForEach(n =>
            {
                var param = _servo.Parameters.First(a => a.PrimaryNo == n && !a.SubNo.HasValue);
                parameters.Add(param);
            });

            foreach (var parameter in parameters)
            {
                int value;



                if (_servo.SupportMultiAxies == false)
                {
                    value = await _servo.Upload(parameter);
                }
                else
                {
                    value = await _servo.MultiAxisProvider.Upload(parameter, CurAxis);
                }


                if ((_servo.ServoNumber.ToString() != "10_2_1" && _servo.ServoNumber.ToString() != "12_2_1" && !_servo.ServoNumber.ToString().Contains("10_5") && _servo.ServoNumber.ToString() != "5_2_1024") || _ioConfigType == IoConfigType.Ai)
                {
                    // Four hexadecimal digits read from the right: 0x0321 pads to "0321", giving
                    // positions 0 to 3 the values 1, 2, 3 and 0.
                    var nHex = Convert.ToString(value, 16).PadLeft(4, '0').ToCharArray();
                    for (var j = 0; j < 4; j++)
                    {
                        deviceHexValues[new Tuple<int, int>(parameter.PrimaryNo, j)] = Convert.ToInt32(nHex[3 - j].ToString(), 16);
                    }
                }
                else
                {
                    // Eight characters split into bytes from the right: k = (3 - j) * 2, so
                    // position 0 takes characters 6 and 7, and 0x04030201 gives 1, 2, 3, 4.
                    var nHex = Convert.ToString(value, 16).PadLeft(8, '0').ToCharArray();
                    for (var j = 0; j < 4; j++)
                    {
                        var k = (3 - j) * 2;
                        var dtHex = nHex[k].ToString() + nHex[k + 1].ToString();
                        deviceHexValues[new Tuple<int, int>(parameter.PrimaryNo, j)] = Convert.ToInt32(dtHex, 16);
                    }
                }



            }


        }

        private async Task ReadStateAsync()
        {
            stateBinaryValues.Clear();

            //Get number of corresponding params
            var pns = new List<int>();
            foreach (var column in Columns)
            {
                if (!pns.Contains(column.StatePrimaryNo))
                    pns.Add(column.StatePrimaryNo);
            }
            var parameters = new List<Parameter>();

            pns.ForEach(pn =>
            {
                parameters.Add(
                    _servo.Parameters.First(a => a.PrimaryNo == pn && !a.SubNo.HasValue)
                );
            });

            foreach (var parameter in parameters)
            {
                int value;
                if (_servo.SupportMultiAxies == false)
                {
                    value = await _servo.Upload(parameter);
                }
                else
                {
                    value = await _servo.MultiAxisProvider.Upload(parameter, CurAxis);
                }

                // Low four bits from the right: 5 pads to "0101", giving bits 0 to 3 the values 1,
                // 0, 1, 0. Parsing a single 0 or 1 as hexadecimal gives the same digit.
                var nBinary = Convert.ToString(value, 2).PadLeft(4, '0').ToCharArray();
                for (var j = 0; j < 4; j++)
                {
                    stateBinaryValues[new Tuple<int, int>(parameter.PrimaryNo, j)] = Convert.ToInt32(nBinary[3 - j].ToString(), 16);
                }
            }
        }

        private void InitMap()
        {
            var map = new int[Rows.Count, 2];

            for (var i = 0; i < map.GetLength(0); i++)
            {
                map[i, 0] = -1;
                map[i, 1] = 0;
            }

            // The digit read for each pin names the row it drives, and that row gets the pin's
            // 1-based index. A digit at or beyond Rows.Count throws, and when two pins name one
            // row the later pin wins.
            for (var i = 0; i < Columns.Count; i++)
            {
                map[deviceHexValues[new Tuple<int, int>(Columns[i].PrimaryNo, Columns[i].SubNo)], 0] = i + 1;
                map[deviceHexValues[new Tuple<int, int>(Columns[i].PrimaryNo, Columns[i].SubNo)], 1] = 1;
            }

            // State bit 0 gives flag 1 and bit 1 gives flag -1; rows without a pin keep flag 0.
            for (var i = 0; i < map.GetLength(0); i++)
            {
                if (map[i, 0] != -1)
                {
                    var column = Columns[map[i, 0] - 1];
                    map[i, 1] = stateBinaryValues[new Tuple<int, int>(column.StatePrimaryNo, column.StateSubNo)] == 0 ? 1 : -1;
                }
            }

            DataGridMap = map;
        }



        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }


        /// <summary>
        /// The first visit builds rows and columns, and later visits only re-read and rebuild the
        /// map. _loaded is set only after success, so a failure repeats the full init. Any
        /// exception closes the document on the UI thread.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (!_loaded)
                {
                    await InitAsync();
                    _loaded = true;
                }
                else
                {
                    await ReadValueHexAsync();
                    await ReadStateAsync();
                    InitMap();
                }
            }
            catch (Exception)
            {
                Application.Current.Dispatcher.Invoke(() => CloseRequested?.Invoke(this, EventArgs.Empty));
            }
        }

    }
}
