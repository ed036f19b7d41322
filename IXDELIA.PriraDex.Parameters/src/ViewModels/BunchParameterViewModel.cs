/*
 * Drives a parameter page that reads and writes servo parameters on EtherCAT slaves. UpdateDevice
 * runs ScanDevice on a worker thread. ScanDevice keeps the first WinPcap adapter whose
 * BeckHoffMaster finds slaves, then builds a tree of slaves grouped by model name on the UI
 * thread. Choosing a tree node maps its series to a ServoNumber and loads that series' parameter
 * table through the base class. SDO reads and writes look up each Pn number's object index and
 * length in _ado, built at construction from the XML file named by ECConfigFilePath. _currentServo
 * is the shared state that loading, reading, writing and importing all check first, and Clear
 * releases the master on rescan or page close.
 */
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using Ixdelia.EcMasterSharp;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using SharpPcap;
using SharpPcap.LibPcap;
using SharpPcap.WinPcap;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Models.Events;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class BunchParameterViewModel:ParameterViewModel, Prism.Regions.INavigationAware, IDocumentCloseAware
    {
        /// <summary>
        /// Resolved once at construction; its Name becomes _servoName and its ServoNumber is passed
        /// to CheckIfCanImport during import.
        /// </summary>
        private IServo _servo;
        private NLog.Logger _logger;
        private bool _findSlave;
        private string _tableName;
        private bool _IsUpdate;
        /// <summary>
        /// Master on the adapter kept by the last scan; null before any scan, after Clear, or when
        /// no adapter had slaves.
        /// </summary>
        private BeckHoffMaster _master;
        private ICaptureDevice _device;
        /// <summary>
        /// Series chosen in the tree; while null, parameter loading clears the table and reads,
        /// writes and imports do nothing.
        /// </summary>
        private ServoNumber _currentServo;
        private List<NetworkInterface> _adapters;
        private Authority _authority;
        /// <summary>
        /// Per series, maps a Pn number to its SDO object description; filled once by
        /// InitECAdoCollection in the constructor.
        /// </summary>
        private Dictionary<ServoSeries, Dictionary<int, ECAdoModel>> _ado = new Dictionary<ServoSeries, Dictionary<int, ECAdoModel>>();
        public ICommand UpdateDeviceCommand { get; }

        /// <summary>
        /// True while a scan runs, so UpdateDevice ignores repeated commands until the scan ends.
        /// </summary>
        public bool IsUpdate {
            get { return _IsUpdate; }
            set { SetProperty(ref _IsUpdate, value); }
        }

        private ObservableCollection<TreeViewModel> _model = new ObservableCollection<TreeViewModel>();
        public ObservableCollection<TreeViewModel> TreeModels {
            get { return _model; }
            set { SetProperty(ref _model, value); }
        }

        public Authority Authority
        {
            get { return _authority; }
            // Bypasses SetProperty, so no change notification is raised here; the base reacts
            // through OnUserAuthorityEditChanged instead.
            set { _authority = value; OnUserAuthorityEditChanged(); }
        }

        public string TableName {
            get{ return _tableName; }
            set { SetProperty(ref _tableName, value); }
        }
        public InteractionRequest<INotification> InteractionRequestAddSelection { get; } = new InteractionRequest<INotification>();
        public BunchParameterViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _logger = containerProvider.Resolve<NLog.Logger>();
            _servoName = _servo.Name;
            TitleKey = "Advance_Bunch_Parameter";
            Icon = XamlEnum.BunchParametersModeIcon;
            UpdateDeviceCommand = new Prism.Commands.DelegateCommand(UpdateDevice);
            Model.ShowSecondaryParameters = false;
            // Reads the EtherCAT description file synchronously; any error in it is rethrown, so a
            // missing or malformed file makes construction fail.
            InitECAdoCollection();
            // The event carries the authority as an int, which AuthorityChanged casts straight to
            // Authority.
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(AuthorityChanged);
        }

        private void AuthorityChanged(int obj)
        {
            Authority = (Authority)obj;
        }

        private async void UpdateDevice()
        {
            if (IsUpdate) return;
            IsUpdate = true;
            // ConfigureAwait(false) lets the following reset of IsUpdate run on a thread-pool
            // thread rather than the UI thread.
            await Task.Run(() => { ScanDevice(); }).ConfigureAwait(false);
            IsUpdate = false;
        }

        public override bool OnClosing(Prism.Regions.IRegion region)
        {
            // Closes the master and adapter and always allows the page to close.
            Clear();
            return true;
        }

        /// <summary>
        /// The chosen node is handed over through the container's shared List&lt;TreeViewModel&gt;,
        /// cleared and refilled with one item, because the raised notification itself is null.
        /// </summary>
        private void RaseMethod(TreeViewModel model) {
            var selection = _containerProvider.Resolve<List<TreeViewModel>>();
            selection.Clear();
            selection.Add(model);
            InteractionRequestAddSelection.Raise(null);
        }

        private void InitTreeModel() {
            if (_master == null) return;
            ClearTree();
            Dictionary<string,TreeViewModel> groups = new Dictionary<string, TreeViewModel>();
            foreach (var item in _master.Slaves) {
                var start = item.SlaveName.IndexOf('(');
                var end = item.SlaveName.IndexOf(')');
                // The model name is the text between the first '(' and first ')': "X (A B)" gives
                // "A B". With no parentheses both indexes are -1, so Take(-1) yields an empty name
                // and the slave is skipped below.
                var modelName = new string(item.SlaveName.Skip(start + 1).Take(end - start - 1).ToArray());
                var words = modelName.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                ServoSeries series;
                if (words.Length < 2 || !Enum.TryParse(words[1], out series)) continue;
                TreeViewModel group = null;
                if (!groups.ContainsKey(modelName)) {
                    group = new TreeViewModel();
                    group.Name = modelName;
                    group.Children = new ObservableCollection<TreeViewModel>();
                    group.IsGroup = true;
                    group.RaseEvent += RaseMethod;
                    group.ChooseEvent += SlaveNode_ChooseEvent;
                    TreeModels.Add(group);
                    groups.Add(modelName, group);
                }
                // Read back from the dictionary so new and existing groups follow the same path.
                group = groups[modelName];
                TreeViewModel node = new TreeViewModel();
                node.IsGroup = false;
                node.Parent = group;
                node.Index = item.SlaveIndex;
                SlaveModel model = new SlaveModel();
                model.Index = node.Index;
                // The second space-separated word of the model name must parse as a ServoSeries;
                // "FD 536S_F"-style input gives "536S_F"; slaves with fewer than two words or an
                // unknown series are skipped above.
                model.SlaveType = series;
                node.Tag = model;
                // Named from the slave index, so slave 3 shows as "Slave3".
                node.Name = $"Slave{node.Index}";
                node.RaseEvent += RaseMethod;
                node.ChooseEvent += SlaveNode_ChooseEvent;
                group.Children.Add(node);
            }
        }

        /// <summary>
        /// A group choice acts on its first child; a group with no children clears the parameter
        /// table and table name.
        /// </summary>
        private void SlaveNode_ChooseEvent(TreeViewModel model) {
            TreeViewModel node = null;
            ServoNumber number = null;
            if (!model.IsGroup) {
                node = model;
            } else {
                foreach (var item in model.Children) {
                    node = item;
                    break;
                }
            }
            if(node==null) {
                Model.Parameters.Clear();
                TableName = "";
                return;
            }
            switch (node.Tag.SlaveType) {
                case ServoSeries.FD536S_F:
                    number = new ServoNumber();
                    number.Series = ServoSeries.FD536S_F;
                    number.SubSeries = 1;
                    number.ParametersVersion = 1;
                    break;
                case ServoSeries.FD544S_F:
                    number = new ServoNumber();
                    number.Series = ServoSeries.FD544S_F;
                    number.SubSeries = 1;
                    number.ParametersVersion = 1;
                    break;
                case ServoSeries.FD632P:
                    number = new ServoNumber();
                    number.Series = ServoSeries.FD632P;
                    number.SubSeries = 1;
                    number.ParametersVersion = 1;
                    break;
                case ServoSeries.MD500:
                    break;
                case ServoSeries.MD580:
                    break;
                default:
                    break;
            }
            
            // When a group's model maps to no ServoNumber (MD500, MD580 or any other series),
            // number stays null and the choice is ignored, so only FD536S_F, FD544S_F and
            // FD632P reach the parameter load.
            if (number == null) return;
            // Reloads only on the first choice, a different series (compared by ToString), or an
            // empty table; choosing another slave of the same series keeps loaded values. Passing
            // null is fine because the override below uses _currentServo.
            if (_currentServo == null || _currentServo.ToString() != number.ToString() || Model.Parameters.Count == 0) {
                _currentServo = number;
                LoadParametersFromDatabaseAsync(null);
                TableName = _currentServo.Series.ToString();
            }
        }

        /// <summary>
        /// Detaches RaseEvent handlers through the whole tree before clearing; Dispatcher.Invoke
        /// runs the clear synchronously whether called from the UI thread or a worker.
        /// </summary>
        private void ClearTree() {
            if (TreeModels == null) return;
            foreach (var item in TreeModels) {
                ClearTreeInternal(item);
            }
            Application.Current.Dispatcher.Invoke(() => { TreeModels.Clear(); });
        }

        private void ClearTreeInternal(TreeViewModel node) {
            node.RaseEvent -= RaseMethod;
            if (node.Children != null) {
                foreach (var item in node.Children) {
                    ClearTreeInternal(item);
                }
            }
        }

        private void Clear() {
            _device?.Close();
            _master?.Close();
            _device = null;
            _master = null;
        }

        /// <summary>
        /// Runs on a worker thread. Adapters that are not WinPcapDevice or have no addresses are
        /// passed over, a master with zero slaves is closed together with its adapter, and any
        /// exception is logged before the next adapter is tried. The loop stops at the first
        /// adapter with slaves.
        /// </summary>
        private void ScanDevice() {
            Clear();
            foreach (var item in CaptureDeviceList.Instance) {
                try {
                    WinPcapDevice device = item as WinPcapDevice;
                    if (device == null) continue;
                    if(!device.Opened) device.Open();
                    if(device.Addresses==null||device.Addresses.Count==0) continue;
                    BeckHoffMaster master = new BeckHoffMaster();
                    master.MacId = item.MacAddress.GetAddressBytes();
                    master.EniFilePath = "ED3L_ED3S_ENI.xml";
                    master.EniFilePath = ConfigurationManager.AppSettings["ECCEniFilePath"];
                    master.Init();
                    if(master.Slaves.Count()==0) {
                        master.Close();
                        device.Close();
                        continue;
                    }
                    _master = master;
                    // Attached only to the kept master, so a Broken state on it raises the offline
                    // message.
                    _master.StateChangeNotify += _master_StateChangeNotify;
                    // INIT is requested before OP; reads and writes below only proceed once
                    // GetCurrentState reports OP.
                    _master.SetSlaveState(0, SlaveState.INIT);
                    _master.SetSlaveState(0, SlaveState.OP);
                    break;
                } catch (Exception ex) {
                    _logger.Error(ex);
                    continue;
                }
            }
            // With no master the message box is shown from the worker thread, and the tree and
            // table are then cleared on the UI thread.
            if(_master==null) {
                MessageBox.Show("未扫描到从站信息!");
                Application.Current.Dispatcher.Invoke(() => {
                    ClearTree();
                    Model.Parameters.Clear();
                });
                return;
            }
            Application.Current.Dispatcher.Invoke(InitTreeModel);
        }

        /// <summary>
        /// Ignores its argument and always loads the table for _currentServo, showing secondary
        /// parameters once that load is requested.
        /// </summary>
        protected override void LoadParametersFromDatabaseAsync(ServoNumber servoNumber)
        {
            if(_currentServo==null)
            {
                Model.Parameters.Clear();
                return;
            }
            base.LoadParametersFromDatabaseAsync(_currentServo);
            Model.ShowSecondaryParameters = true;
        }

        /// <summary>
        /// Returns the chosen slave of the current series with the lowest Index; indices 5, 2, 7
        /// give 2, and on a tie the strict comparison keeps the first found.
        /// </summary>
        private TreeViewModel SearchMinIndex() {
            List<TreeViewModel> candicates = new List<TreeViewModel>();
            foreach (var item in TreeModels) {
                FindMinIndexSlave(item, candicates);
            }
            if (candicates.Count == 0) return null;
            TreeViewModel median = null;
            foreach (var item in candicates) {
                if (median == null || median.Index > item.Index) {
                    median = item;
                }
            }
            return median;
        }

        /// <summary>
        /// Reads come from that single slave; if no slave of the current series is chosen nothing
        /// is read.
        /// </summary>
        protected override async Task ReadParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token)
        {
            var node = SearchMinIndex();
            if (node == null) return;
            await ReadParametersByEc(node.Tag, parameters,token);
        }

        private async Task ReadParametersByEc(SlaveModel model, IEnumerable<Parameter> parameters,CancellationToken token) {
            // Nothing is read unless the master is in OP, a series is chosen and the description
            // file had objects for that series.
            if (_master == null || _master.GetCurrentState() != SlaveState.OP || _currentServo == null) return;
            if (!_ado.ContainsKey(_currentServo.Series.Value)) return;
            var query = _ado[_currentServo.Series.Value];
            foreach (var item in parameters) {
                try {
                    // Child parameters are skipped; only top-level Pn numbers map to SDO objects.
                    if (item.Parent != null) continue;
                    if (!query.ContainsKey(item.PrimaryNo)) { item.HasError = true; continue; }
                    var member = query[item.PrimaryNo];
                    // A fresh buffer per read sized from the object description; shorter objects
                    // are padded to 4 bytes before BitConverter.ToInt32 below, and a 2-byte Int16
                    // value is then read as signed.
                    member.data = new byte[member.Length];
                    if (!_master.ReadSdo((ushort)model.Index,(ushort)member.MainIndex ,(ushort)member.SubIndex,member.data)) {
                        item.HasError = true;
                        continue;
                    }
                    int value;
                    switch (item.PrimaryNo) {
                        default:
                            // A 2-byte read of FE FF is padded to FE FF 00 00, giving 65534, which
                            // the Int16 case turns into -2.
                            value= BitConverter.ToInt32(member.data.Concat(new byte[4]).Take(4).ToArray(), 0);
                            if (member.Length == 2 && item.DataType == DataType.Int16) value = (short)value;
                            break;
                    }
                    item.Value = value;
                } catch (Exception ex) {
                    // Any failure flags only this parameter and the loop moves on to the next one.
                    item.HasError = true;
                }
            }
        }

        private void FindMinIndexSlave(TreeViewModel model,List<TreeViewModel> candicates) {
            // Returns at once when _findSlave is set, leaving the candidate list empty.
            if (_findSlave || _currentServo == null) return;
            if (model.IsGroup) {
                foreach (var item in model.Children) {
                    FindMinIndexSlave(item, candicates);
                }
            }
            // Only nodes with a Tag, of the current series and marked chosen become candidates.
            if(model.Tag !=null) {
                if (model.Tag.SlaveType == _currentServo.Series && model.Choose) {
                    candicates.Add(model);
                }
            }
        }

        /// <summary>
        /// Collects every chosen leaf slave of the current series; unchosen slaves and other series
        /// are left out of writes.
        /// </summary>
        private void GetDownLoadSlaves(TreeViewModel model, List<SlaveModel> targets) {
            if (_currentServo == null) return;
            if (model.IsGroup) {
                foreach (var item in model.Children) {
                    GetDownLoadSlaves(item, targets);
                }
            } else {
                if (model.Choose) {
                    if (model.Tag.SlaveType == _currentServo.Series) {
                        targets.Add(model.Tag);
                    }
                }
            }
        }
        private void InitECAdoCollection() {
            var stream = new FileStream(ConfigurationManager.AppSettings["ECConfigFilePath"], FileMode.Open, FileAccess.Read);
            XmlSerializer serializer = new XmlSerializer(typeof(EtherCATInfo));
            var config = (EtherCATInfo)serializer.Deserialize(stream);
            foreach (var item in config.Descriptions.Devices) {
                try {
                    // The series is the second space-separated word of the device type; an unknown
                    // word makes Enum.Parse throw, which the catch below rethrows.
                    ServoSeries series = (ServoSeries)Enum.Parse(typeof(ServoSeries), item.Type.Value.Split(' ')[1]);
                    if (!_ado.ContainsKey(series)) {
                        Dictionary<int, ECAdoModel> subDictionary = new Dictionary<int, ECAdoModel>();
                        _ado.Add(series, subDictionary);
                    }
                    foreach (var obj in item.Profile.Dictionary.Objects) {
                        if (obj.Name.Contains("Pn") || obj.Name.Contains("PN")) {
                            ECAdoModel model = new ECAdoModel();
                            int pnId;
                            // Spaces are removed and characters three to five are parsed as the Pn
                            // number, so "Pn 012 Gain" gives "012" and then 12; names whose digits
                            // don't parse are skipped.
                            if (int.TryParse(new string(obj.Name.Replace(" ", "").Skip(2).Take(3).ToArray()), out pnId)) {
                                model.PnNo = pnId;
                                model.SubIndex = 0;
                                // "#x2000" becomes "0X2000", which base-16 conversion reads as
                                // 8192.
                                model.MainIndex = Convert.ToInt32(obj.Index.Replace("#x", "0X"), 16);
                                // Byte length from the bit size, so 16 bits gives 2 and 32 bits
                                // gives 4.
                                model.Length = (byte)(obj.BitSize / 8);
                                model.Desc = obj.Name;
                                // A repeated Pn number within one series makes Add throw, which
                                // the catch rethrows.
                                _ado[series].Add(model.PnNo, model);
                            }
                        }
                    }
                } catch (Exception) {

                    throw;
                }
            }
        }

        protected override async Task WriteParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token, bool needWriteToAllAxes = false) {
            try {
                List<SlaveModel> targets = new List<SlaveModel>();
                foreach (var item in TreeModels) {
                    GetDownLoadSlaves(item, targets);
                }
                // With no chosen slave of the current series nothing is written.
                if (targets.Count == 0) return;
                if (_master == null || _master.GetCurrentState() != SlaveState.OP || _currentServo == null) return;
                if (!_ado.ContainsKey(_currentServo.Series.Value)) return;
                var query = _ado[_currentServo.Series.Value];
                foreach (var item in parameters) {
                    try {
                        if (item.Parent != null) continue;
                        if (!query.ContainsKey(item.PrimaryNo)) { item.HasError = true; continue; }
                        // Parameters with no value or already flagged as errors are left untouched
                        // on the device.
                        if (item.Value == null || item.HasError) continue;
                        var member = query[item.PrimaryNo];
                        // Every value is written as a little-endian int cut to the object's
                        // declared length.
                        member.data =BitConverter.GetBytes((int)item.EditValue.Value).Take(member.Length).ToArray();
                        foreach (var model in targets) {
                            // A failed SDO write is logged per slave and does not flag the
                            // parameter, so other slaves still receive it.
                            if (!_master.WriteSdo((ushort)model.Index, (ushort)member.MainIndex, (ushort)member.SubIndex, member.data)) {
                                _logger.Error($"write ec error while writing {item.PrimaryNo}:{item.Value} in slave{model.Index}");
                            }
                        }
                    } catch (Exception) {
                        item.HasError = true;
                    }
                }
            } catch (TaskCanceledException) {
                _logger.Info("ec writing task was canceled!");
                return;
            }
        }

        /// <summary>
        /// Saved files are named by the chosen series, or empty before any choice.
        /// </summary>
        protected override string GetSaveServoName()
        {
            if(_currentServo==null)
            {
                return "";
            }
            return _currentServo.Series.ToString();
        }

        protected override void ActualImportDataFile(string filePath) {
            try {
                var fileParams = GetSaveParameters(filePath);
                ServoNumber currentServo = _servo.ServoNumber;
                ServoNumber dataFileServoNumber = fileParams.ServoNumber;

                // The CheckIfCanImport override below checks against _currentServo, not the
                // ServoNumber passed here.
                if (!CheckIfCanImport(currentServo, dataFileServoNumber))
                    return;

                foreach (var parameter in Model.Parameters) {
                    if (parameter.SubNo.HasValue) {
                        continue;
                    }
                    // File values are matched to top-level parameters by Address; parameters
                    // absent from the file keep their current values.
                    var dataFileParameterValue = fileParams.ParameterValues.Find(x => x.Address == parameter.Address);
                    if (dataFileParameterValue != null) {
                        // EditString is set before Value, so a value rejected as out of range
                        // still leaves the file's text shown while the parameter is flagged.
                        parameter.EditString = Methods.ConvertNumberToReadableString(dataFileParameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);
                        try {
                            parameter.Value = dataFileParameterValue.Value;
                        }
                        catch (ArgumentOutOfRangeException ex) {
                            _logger.Error(ex, $"Pn{parameter.PrimaryNo} {parameter.Name} value is {dataFileParameterValue.Value} in importing data file out of range.");
                            parameter.HasError = true;
                        }
                        // Records that the import touched an Advanced parameter.
                        if (parameter.Authority == Authority.Advanced) {
                            _haveAdvancedPara = true;
                        }
                    }
                }
                // Runs only after all matched parameters are applied; the early return and every
                // catch below skip it.
                UpdataParametersCache();
            } catch (InvalidOperationException ex) {
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                _interactionRequest.Raise(new Notification {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NotAValidParametersDataFile")
                });
            } catch (JsonReaderException ex) {
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                _interactionRequest.Raise(new Notification {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NotAValidParametersDataFile")
                });
            } catch (TaskCanceledException ex) {
                _logger.Error(ex, ex.Message);
            } catch (Exception ex) {
                _logger.Error(ex, "Failed to load parameters from xml file.");
            }
        }

        public override void ImportDataFile() {
            // Importing does nothing until a series has been chosen in the tree.
            if (_currentServo == null) return;
            base.ImportDataFile();
        }

        /// <summary>
        /// Ignores the caller's servo number and checks the file against the chosen series; with
        /// none chosen the import is refused.
        /// </summary>
        protected override bool CheckIfCanImport(ServoNumber currentServoNumber, ServoNumber dataFileServoNumber) {
            if (_currentServo == null) return false;
            return base.CheckIfCanImport(_currentServo, dataFileServoNumber);
        }

        private void _master_StateChangeNotify(object arg1, SlaveState arg2) {
            // Only the Broken state is reported to the user; other state changes are ignored.
            if (arg2 == SlaveState.Broken) {
                MessageBox.Show("设备掉线!");
            }
        }
    }
}
