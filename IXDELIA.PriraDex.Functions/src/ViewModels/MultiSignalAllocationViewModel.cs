/*
 * Shows a grid that assigns each pin parameter of one IO type to an IO signal number and an active
 * state, reads the current assignment from the servo, and writes it back. Navigation drives the
 * read path: the first visit loads Rows and Columns, then ReadValueHexAsync and ReadStateAsync
 * fill two shared dictionaries keyed by (axis, primary number, sub number), and InitMap turns them
 * into DataGridMap and AxisNumberProperty. Apply reverses this: it writes grid values into the
 * same dictionaries, packs the digits of each primary number into one integer, and downloads it
 * for each axis. Columns must be set before any read or map step, since every loop indexes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;

using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility;
using IXDELIA.PriraDex.Utility.Interfaces;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    /// <summary>
    /// IO 信号分配通用
    /// </summary>
    public class MultiSignalAllocationViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest
    {
        // IO 类型
        private readonly IoConfigType _ioConfigType;

        // 应用按钮可用状态
        private bool _canApply;

        // IO 状态刷新接口集合
        private List<ICanUpdateIoConfigStatus> _canUpdateConfigs;

        // 缓存 PinParameter 名称集合
        private List<string> _columnNames;

        // 缓存 PinParameter 集合
        private List<PinParameter> _columns;

        // 刷新 Config 状态接口
        private ICanUpdateIoConfigStatus _canUpdateIoConfigStatus;

        // Pn 端子集合
        private List<string> _pnPorts;

        // 缓存 IOParameter 名称集合
        private List<string> _rowNames;

        // 缓存 IOParameter 集合
        private List<IOParameter> _rows;

        // 二维数组模型 行为 Pn 端子，第0列为映射的IO端子，第1列为有效状态
        private int[,] _dataGridMap;

        // 判断Pn是否被映射ioIn或 ioOut 的端子
        // -1表示默认，0表示ioIn，1表示ioOut
        private int[] _axisNumberProperty;

        // 交换数据 行为 Pn端子，列为IO端子
        private int[,] _dataGridMaps;

        #region 属性

        /// <summary>
        /// ApplyCommand observes this value through ObservesCanExecute, so each assignment
        /// re-evaluates whether Apply can run; the DataGridMap setter is what recomputes it.
        /// </summary>
        public bool CanApplyProperty
        {
            get => _canApply;
            set => SetProperty(ref _canApply, value);
        }

        #endregion

        #region 命令

        public DelegateCommand ApplyCommand { get; }

        #endregion

        // 该字典代表设备端十六进制值
        private readonly Dictionary<Tuple<int, int, int>, int> deviceHexValues = new Dictionary<Tuple<int, int, int>, int>();

        // 该字典代表设备端二进制值
        private readonly Dictionary<Tuple<int, int, int>, int> stateBinaryValues = new Dictionary<Tuple<int, int, int>, int>();

        #region 构造

        /// <summary>
        /// Resolves the current servo and reads its Name immediately, so a current servo must exist
        /// when the page is built; ConnectEvent is subscribed here so connection changes reach
        /// OnConnect.
        /// </summary>
        public MultiSignalAllocationViewModel(IContainerProvider containerProvider, IoConfigType ioConfigType) :
            base(containerProvider)
        {
            // 从 容器 获取 当前驱动器
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            // 获取驱动器名称
            _servoName = _servo.Name;
            // 赋值 IO类型
            _ioConfigType = ioConfigType;

            // 初始化命令
            ApplyCommand = new DelegateCommand(Apply).ObservesCanExecute(() => CanApplyProperty);

            // All registered status refreshers are kept; OnConnect later picks the one that
            // matches this IO type and servo number.
            _canUpdateConfigs = containerProvider.Resolve<List<ICanUpdateIoConfigStatus>>();
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        #endregion

        #region 事件方法

        public event EventHandler CloseRequested;

        /// <summary>
        /// A matching servo event refreshes the servo reference and the status refresher. A
        /// failed connection of this servo closes this page.
        /// </summary>
        private async void OnConnect(ConnectEventArgs args)
        {
            // Only events for this page's servo are handled, and events for other servos pass both
            // checks untouched.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);

                if (_canUpdateConfigs == null) return;

                // Picks the first refresher of this IO type whose ServoNo equals the servo number
                // text.
                var refresher = _canUpdateConfigs.FirstOrDefault(s =>
                    s.IoType == _ioConfigType && _servo.ServoNumber.ToString() == s.ServoNo);

                if (refresher != null)
                    CanUpdateIoConfigStatus = refresher;
            }

            // Invoke marshals the close request onto the UI thread's dispatcher.
            if (!args.Successful && args.ConnectedServo.Equals(_servo))
                Application.Current.Dispatcher.Invoke(() => CloseRequested?.Invoke(this, EventArgs.Empty));
        }

        // 检查是否可以应用操作
        private bool CanApply()
        {
            // Apply is enabled only when the number of rows with an assigned signal (column 0 not
            // -1) equals the pin count; with 4 pins and one row at -1, the count is 3, which is
            // not 4, so Apply is disabled. A null map also disables it.
            if (DataGridMap != null)
            {
                var realLen = 0;
                for (var i = 0; i < DataGridMap.GetLength(0); i++)
                {
                    if (DataGridMap[i, 0] != -1)
                        realLen++;
                }
                return realLen == ColumnNames.Count;
            }
            return false;
        }

        // 应用按钮的命令
        private async void Apply()
        {
            // Values are written before states; an exception from either step stops the sequence
            // and appears in a message box, so after a value failure the states are not written.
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

        // 应用有效状态
        private async Task ApplyStateAsync()
        {
            // Each (axis, state primary number) starts at 0, so the sum below builds the whole
            // word from its bits.
            var stateMap = new Dictionary<Tuple<int, int>, int>();

            for (var i = 0; i < Columns.Count; i++)
            {
                stateMap[new Tuple<int, int>(Columns[i].AxisNumber, Columns[i].StatePrimaryNo)] = 0;
            }

            // Writes into the shared stateBinaryValues, so bits that ReadStateAsync read for
            // unassigned pins are kept, and only assigned pins overwrite their bit.
            var data = stateBinaryValues;
            for (var i = 0; i < DataGridMap.GetLength(0); i++)
            {
                if (DataGridMap[i, 0] != -1)
                {
                    var pin = Columns[i];
                    // Grid state 1 becomes bit 0 and any other state becomes bit 1, the reverse of
                    // InitMap.
                    data[new Tuple<int, int, int>(pin.AxisNumber, pin.StatePrimaryNo, pin.StateSubNo)] = DataGridMap[i, 1] == 1 ? 0 : 1;
                }
            }

            foreach (var pair in data)
            {
                // Each state sub number is a bit position: bits sub0=1 and sub2=1 give 1 + 4 = 5.
                stateMap[new Tuple<int, int>(pair.Key.Item1, pair.Key.Item2)] += pair.Value * (int)Math.Pow(2, pair.Key.Item3);
            }

            foreach (var pair in stateMap)
            {
                // First throws if no motor has this axis number.
                var pAxis = Servo.Motors.Where(a => a.AxisNumber == pair.Key.Item1).First().AxisInfo;
                await _servo.MultiAxisProvider.Download(pair.Key.Item2, pair.Value, pAxis);
            }
        }

        // 应用值
        private async Task ApplyValueAsync()
        {
            // Same reset as the state path, but keyed by each pin's value primary number.
            var pnMap = new Dictionary<Tuple<int, int>, int>();

            for (var i = 0; i < Columns.Count; i++)
            {
                pnMap[new Tuple<int, int>(Columns[i].AxisNumber, Columns[i].PrimaryNo)] = 0;
            }

            var data = deviceHexValues;
            for (var i = 0; i < DataGridMap.GetLength(0); i++)
            {
                var pin = Columns[i];
                // Pins flagged 1 get 64 added back, which undoes the subtraction InitMap made for
                // values above 63.
                if (AxisNumberProperty[i] == 1)
                {
                    data[new Tuple<int, int, int>(pin.AxisNumber, pin.PrimaryNo, pin.SubNo)] = DataGridMap[i, 0] + 64;
                }
                else
                {
                    data[new Tuple<int, int, int>(pin.AxisNumber, pin.PrimaryNo, pin.SubNo)] = DataGridMap[i, 0];
                }
            }

            // Output words pack one hex digit per sub number (weight 16^sub), and inputs pack one
            // byte per sub number (weight 256^sub), matching how ReadValueHexAsync split them;
            // with sub0=3 and sub1=5, an output gives 3 + 80 = 83 and an input gives 3 + 1280 =
            // 1283.
            if (_ioConfigType == IoConfigType.Output)
            {
                foreach (var pair in data)
                {
                    pnMap[new Tuple<int, int>(pair.Key.Item1, pair.Key.Item2)] += pair.Value * (int)Math.Pow(16, pair.Key.Item3);
                }
            }
            else
            {
                foreach (var pair in data)
                {
                    pnMap[new Tuple<int, int>(pair.Key.Item1, pair.Key.Item2)] += pair.Value * (int)Math.Pow(256, pair.Key.Item3);
                }
            }

            foreach (var pair in pnMap)
            {
                var pAxis = Servo.Motors.Where(a => a.AxisNumber == pair.Key.Item1).First().AxisInfo;
                await _servo.MultiAxisProvider.Download(pair.Key.Item2, pair.Value, pAxis);
            }
        }

        #endregion


        #region 界面 向 VM 通知的属性

        // 缓存 PinParameter 名称集合
        public List<string> ColumnNames
        {
            get => _columnNames;
            set => SetProperty(ref _columnNames, value);
        }

        // 缓存 PinParameter 集合
        public List<PinParameter> Columns
        {
            get => _columns;
            set
            {
                // The derived lists are rebuilt only when the reference changes; ColumnNames feeds
                // the count in CanApply, and PnPorts gives labels such as "Pn3.1: name" from the
                // primary and sub numbers.
                if (SetProperty(ref _columns, value))
                {
                    var temp = new List<string>();
                    _columns.ForEach(c => temp.Add(c.Name));
                    ColumnNames = temp;

                    temp = new List<string>();
                    _columns.ForEach(c => temp.Add($"Pn{c.PrimaryNo}.{c.SubNo}: {c.Name}"));
                    PnPorts = temp;
                }
            }
        }

        // 刷新 Config 状态接口
        public ICanUpdateIoConfigStatus CanUpdateIoConfigStatus
        {
            get => _canUpdateIoConfigStatus;
            set => SetProperty(ref _canUpdateIoConfigStatus, value);
        }

        // Pn 端子集合
        public List<string> PnPorts
        {
            get => _pnPorts;
            set => SetProperty(ref _pnPorts, value);
        }

        // 缓存 IOParameter 名称集合
        public List<string> RowNames
        {
            get => _rowNames;
            set => SetProperty(ref _rowNames, value);
        }

        // 缓存 IOParameter 集合
        public List<IOParameter> Rows
        {
            get => _rows;
            set
            {
                // RowNames puts a slash in front of each IO parameter name.
                if (SetProperty(ref _rows, value))
                {
                    var temp = new List<string>();
                    _rows.ForEach(r => temp.Add("/" + r.Name));
                    RowNames = temp;
                }
            }
        }

        // 二维数组模型 行为 Pn 端子，第0列为映射的IO端子，第1列为有效状态
        public int[,] DataGridMap
        {
            get => _dataGridMap;
            set
            {
                // CanApply runs on every assignment, even when SetProperty sees the same array
                // reference, so the Apply state follows each map replacement.
                SetProperty(ref _dataGridMap, value);
                CanApplyProperty = CanApply();
            }
        }

        // 判断Pn是否被映射ioIn或 ioOut 的端子
        // -1表示默认，0表示ioIn，1表示ioOut
        public int[] AxisNumberProperty
        {
            get => _axisNumberProperty;
            set => SetProperty(ref _axisNumberProperty, value);
        }

        // 交换数据 行为 Pn端子，列为IO端子
        public int[,] DataGridMaps
        {
            get => _dataGridMaps;
            set => SetProperty(ref _dataGridMaps, value);
        }
        #endregion

        #region 导航回调

        public override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The page is reused unless the current servo is a different one; a null current servo
            // also counts as a match, because null?.Equals yields null, which is not false.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) != false;
        }

        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the first visit loads Rows and Columns; later visits re-read the device values
            // and rebuild the map while keeping the existing pin lists.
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

        #endregion

        #region 导航至

        // 初始化
        private async Task InitAsync()
        {
            await InitRowsColumnsAsync();
            await ReadValueHexAsync();
            await ReadStateAsync();
            InitMap();
        }

        /// <summary>
        /// Setting Columns here also fills ColumnNames and PnPorts through its setter.
        /// </summary>
        private async Task InitRowsColumnsAsync()
        {
            // 获取参数
            Rows = _servo.IOParameters.Where(p => p.Type == _ioConfigType).ToList();
            Columns = _servo.PinParameters.Where(p => p.Type == _ioConfigType).ToList();
        }

        // 获取端子当前总线的值，默认格式为十六进制
        private async Task ReadValueHexAsync()
        {
            // Cleared first, so entries from an earlier read or from a previous Apply do not
            // remain.
            deviceHexValues.Clear();

            // Several pins can share a primary number, so each (axis, primary) pair is uploaded
            // once; Tuple compares by value, so Contains finds duplicates.
            var primaries = new List<Tuple<int, int>>();
            foreach (var pin in Columns)
            {
                if (!primaries.Contains(new Tuple<int, int>(pin.AxisNumber, pin.PrimaryNo)))
                {
                    primaries.Add(new Tuple<int, int>(pin.AxisNumber, pin.PrimaryNo));
                }
            }

            var parameters = new List<Parameter>();
            foreach (var p in primaries)
            {
                // The base parameter of a primary number is the one without a sub number; First
                // throws if none exists.
                var target = _servo.Parameters.First(a => a.PrimaryNo == p.Item2 && !a.SubNo.HasValue && a.AxisNo == p.Item1);
                parameters.Add(target);
            }

            foreach (var parameter in parameters)
            {
                var pAxis = Servo.Motors.Where(a => a.AxisNumber == parameter.AxisNo).First().AxisInfo;
                var request = await _servo.MultiAxisProvider.Upload(parameter, pAxis);
                if (_ioConfigType == IoConfigType.Output)
                {
                    // Output words are split into four hex digits, with sub i taking the i-th
                    // digit from the right: 0x1A2B gives sub0=0xB, sub1=0x2, sub2=0xA and
                    // sub3=0x1.
                    var hexData = Convert.ToString(request, 16).PadLeft(4, '0').ToCharArray();

                    for (var i = 0; i < 4; i++)
                    {
                        deviceHexValues[new Tuple<int, int, int>(parameter.AxisNo, parameter.PrimaryNo, i)] = Convert.ToInt32(hexData[3 - i].ToString(), 16);
                    }
                }
                else
                {
                    // Input words are padded to eight hex digits and split into four bytes, with
                    // sub i taking the i-th byte from the right: 0x00010203 gives sub0=3, sub1=2,
                    // sub2=1 and sub3=0.
                    var paddedHex = Convert.ToString(request, 16).PadLeft(8, '0').ToCharArray();

                    for (var i = 0; i < 4; i++)
                    {
                        var highIndex = (3 - i) * 2;
                        var hex = paddedHex[highIndex] + "" + paddedHex[highIndex + 1];
                        deviceHexValues[new Tuple<int, int, int>(parameter.AxisNo, parameter.PrimaryNo, i)] = Convert.ToInt32(hex, 16);
                    }
                }
            }
        }

        // 获取端子当前总线的值，保存为二进制
        private async Task ReadStateAsync()
        {
            stateBinaryValues.Clear();

            var primaries = new List<Tuple<int, int>>();
            foreach (var pin in Columns)
            {
                // State bits are keyed by StatePrimaryNo rather than PrimaryNo, so they can come
                // from a different parameter than the values.
                if (!primaries.Contains(new Tuple<int, int>(pin.AxisNumber, pin.StatePrimaryNo)))
                {
                    primaries.Add(new Tuple<int, int>(pin.AxisNumber, pin.StatePrimaryNo));
                }
            }

            var parameters = new List<Parameter>();
            foreach (var p in primaries)
            {
                var target = _servo.Parameters.Where(a => a.AxisNo == p.Item1 && a.PrimaryNo == p.Item2 && !a.SubNo.HasValue).First();
                parameters.Add(target);
            }

            foreach (var parameter in parameters)
            {
                var pAxis = Servo.Motors.Where(a => a.AxisNumber == parameter.AxisNo).First().AxisInfo;
                // The uploaded value is written in binary and padded to four digits, and bit i is
                // taken from the right: 5 (0101) gives sub0=1, sub1=0, sub2=1 and sub3=0.
                var binaryData = Convert.ToString(
                    await _servo.MultiAxisProvider.Upload(parameter, pAxis), 2)
                    .PadLeft(4, '0').ToCharArray();
                for (var i = 0; i < 4; i++)
                {
                    stateBinaryValues[new Tuple<int, int, int>(parameter.AxisNo, parameter.PrimaryNo, i)] = Convert.ToInt32(binaryData[3 - i].ToString(), 16);
                }
            }
        }

        // 初始化 IO端子 与 PN端子 的映射表
        private void InitMap()
        {
            // Every row starts unassigned (-1) with state 0 before the device values are applied.
            var map = new int[Columns.Count, 2];
            var axisNumberPropertys = new int[Columns.Count];
            for (var i = 0; i < map.GetLength(0); i++)
            {
                map[i, 0] = -1;
                map[i, 1] = 0;
            }

            for (var i = 0; i < Columns.Count; i++)
            {
                var data = deviceHexValues[new Tuple<int, int, int>(Columns[i].AxisNumber, Columns[i].PrimaryNo, Columns[i].SubNo)];
                // Values 0 to 26 are used as they are with flag 0, and values above 63 lose 64
                // with flag 1, so 70 becomes signal 6 with flag 1; values 27 to 63 leave the row
                // at -1 with the flag at its default 0.
                if (data < 27)
                {
                    map[i, 0] = data;
                    axisNumberPropertys[i] = 0;
                }
                else if (data > 63)
                {
                    map[i, 0] = data - 64;
                    axisNumberPropertys[i] = 1;
                }
                // Every row gets state 1 here; assigned rows are overwritten below, and unassigned
                // rows keep 1.
                map[i, 1] = 1;
            }

            for (var i = 0; i < map.GetLength(0); i++)
            {
                if (map[i, 0] != -1)
                {
                    var pin = Columns[i];
                    // Bit 0 shows as state 1 and bit 1 as -1, the inverse of the mapping in
                    // ApplyStateAsync.
                    map[i, 1] = stateBinaryValues[new Tuple<int, int, int>(pin.AxisNumber, pin.StatePrimaryNo, pin.StateSubNo)] == 0 ? 1 : -1;
                }
            }

            // The DataGridMap setter recomputes CanApplyProperty, and this happens before
            // AxisNumberProperty is replaced.
            DataGridMap = map;
            AxisNumberProperty = axisNumberPropertys;
        }

        #endregion

        #region 过滤
        // 过滤 Rows
        private bool TypeFilterRows(IOParameter p)
        {
            // Same type test that InitRowsColumnsAsync applies inline when it selects Rows.
            return p.Type == _ioConfigType;
        }

        // 过滤 Columns
        private bool TypeFilterColumns(PinParameter p)
        {
            // Same type test that InitRowsColumnsAsync applies inline when it selects Columns.
            return p.Type == _ioConfigType;
        }
        #endregion
    }
}
