/*
 * Drives a servo parameter editor: it loads parameter definitions for the connected servo from the
 * data source, keeps those the user's authority allows, sorts them into hundreds-based groups, and
 * decides which rows the view shows from the search keyword, difference-only, sub-parameter, group
 * and recipe settings. Reads and writes run on a thread-pool task that groups addresses into
 * Packet runs with Packet.Compress and transfers each run over a USB servo (two 16-bit words per
 * parameter) or a serial servo. Results go into each parameter's Value (the parent's Value for
 * sub-parameters) and into Model.ParametersCache. Each transfer starts with Stop, which cancels
 * the previous CancellationTokenSource and creates the one whose token the packet loops poll.
 * Import and export cover XML parameter files, a JSON payload inside .bin files and XML recipe
 * files, and _buttonClicked keeps the bulk read, write and reset commands from overlapping.
 */
using IXDELIA.PriraDex.DataSource.Helper;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterViewModel : DocumentViewModel, INavigationAware, IDocumentCloseRequest
    {
        /// <summary>
        /// Carries error notices and yes/no confirmations to the view; callers read
        /// Confirmation.Confirmed right after Raise returns.
        /// </summary>
        protected InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        /// <summary>
        /// In this class it is raised only for the success notice after the last packet of a
        /// download.
        /// </summary>
        protected InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();

        public Visibility DebugVisibility { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// While this stays Collapsed, UpdateParameterVisibility hides every parameter whose
        /// IsInRecipe is false.
        /// </summary>
        private Visibility _recipeVisibility = Visibility.Collapsed;
        /// <summary>
        /// Set once in the constructor and not reassigned in this class; every read, write, import
        /// and range check talks to this servo and uses its Name, Status, authority and axis
        /// support.
        /// </summary>
        protected IServo _connectedServo;

        /// <summary>
        /// Replaced by Stop before each read or write; it is null until the first Stop, so
        /// _cts.Token may only be taken after Stop has run.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds the servo number from an imported file when the servo is offline or monitoring, so
        /// definitions are loaded for the file's servo number instead of the connected one.
        /// </summary>
        private ServoNumber _currentServoNumber;
        private bool _dataHasBeenSaved;
        /// <summary>
        /// Whitespace-separated search tokens; refreshed only when SearchKeyword is non-empty and
        /// read only under the same condition, so an old value is never consulted.
        /// </summary>
        private MatchCollection _matches;
        /// <summary>
        /// Set while a read-all, write-all, write-to-all-axes or reset command is awaited; another
        /// click on any of them returns at once instead of starting an overlapping transfer.
        /// </summary>
        private bool _buttonClicked;

        /// <summary>
        /// Order matters: Model must exist before definitions are loaded into Model.Parameters, and
        /// GenerateGroups and the visibility pass both read that filled collection.
        /// </summary>
        public ParameterViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            this._connectedServo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _connectedServo.Name;

            Model = new ParameterEditorModel();
            LoadParametersFromDatabaseAsync(_connectedServo.ServoNumber);

            GenerateGroups(Model.Parameters);
            UpdateAllParametersVisibility();

            ReadAllParametersCommand = new RelayCommand(ReadAllParametersCommand_OnExecute);
            ReadSelectedParametersCommand = new RelayCommand(ReadSelectedParametersAsync);
            WriteAllParametersCommand = new RelayCommand(WriteAllParametersCommand_OnExecute);
            WriteAllParametersToAllAxesCommand = new RelayCommand(WriteAllParametersToAllAxesCommand_OnExecute);
            WriteSelectedParametersCommand = new RelayCommand(WriteSelectedParameters);
            WriteSelectedParametersToAllAxesCommand = new RelayCommand(WriteSelectedParametersToAllAxes);

            ShowDifferenceOnlyPropertyChangedCommand = new RelayCommand(ShowDifferenceOnlyPropertyChangedCommand_OnExecute);
            OpenResetParametersDialogCommand = new RelayCommand(OpenResetParametersDialogCommand_OnExecute);
            ShowSecondaryParametersPropertyChangedCommand = new RelayCommand(ShowSecondaryParametersPropertyChangedCommand_OnExecute);

            StopCommand = new RelayCommand(StopCommand_OnExecute);
            ImportDataFileCommand = new RelayCommand(ImportDataFile);
            SaveDataFileCommand = new RelayCommand(SaveDataFile);
            SaveParaRecipeCommand = new RelayCommand(SaveParaRecipe);
            ImportParaRecipeCommand = new RelayCommand(ImportParaRecipe);
            CheckParametersRangeCommand = new RelayCommand(CheckParametersRange);

            Model.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Only a SearchKeyword change re-filters here; the difference-only and secondary-parameter
        /// switches re-filter through their own commands.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ParameterEditorModel.SearchKeyword))
            {
                UpdateAllParametersVisibility();
            }
        }

        /// <summary>
        /// The setter raises the change notice but does not re-run the filter; callers must call
        /// UpdateAllParametersVisibility for a new recipe view to take effect.
        /// </summary>
        public Visibility RecipeVisibility
        {
            get => _recipeVisibility;
            set
            {
                this._recipeVisibility = value;
                RaisePropertyChanged("RecipeVisibility");
            }
        }

        public IInteractionRequest InteractionRequest => _interactionRequest;
        public InteractionRequest<Notification> InteractionNormalRequest => _interactionNormalRequest;
        /// <summary>
        /// Enumerates Motors on every read, so it follows the servo's current motor list.
        /// </summary>
        public int AxesCount => _connectedServo.Motors.Count();
        public ParameterEditorModel Model { get; private set; }

        /// <summary>
        /// -1 selects all groups; it is also the first entry GenerateGroups puts into ParaGroups.
        /// </summary>
        private int _currentGroup = -1;
        public int CurrentGroup
        {
            get => _currentGroup;
            // UpdateAllParametersVisibility runs even when SetProperty finds the value unchanged,
            // so assigning the same group still re-filters.
            set
            {
                SetProperty(ref _currentGroup, value);
                UpdateAllParametersVisibility();
            }
        }
        /// <summary>
        /// Holds -1 followed by the start of each hundreds block that has at least one parameter;
        /// GenerateGroups replaces the whole collection.
        /// </summary>
        public ObservableCollection<int> ParaGroups { get; set; }

        public ICommand ReadAllParametersCommand { get; }
        public ICommand ReadSelectedParametersCommand { get; }
        public ICommand WriteAllParametersCommand { get; }
        public ICommand WriteSelectedParametersCommand { get; }
        public ICommand WriteSelectedParametersToAllAxesCommand { get; }
        public ICommand WriteAllParametersToAllAxesCommand { get; }

        public ICommand StopCommand { get; }
        public ICommand OpenResetParametersDialogCommand { get; }

        public ICommand ShowDifferenceOnlyPropertyChangedCommand { get; }
        public ICommand ShowSecondaryParametersPropertyChangedCommand { get; }

        public ICommand ImportDataFileCommand { get; }
        public ICommand SaveDataFileCommand { get; }
        public ICommand SaveParaRecipeCommand { get; }
        public ICommand ImportParaRecipeCommand { get; }
        public ICommand CheckParametersRangeCommand { get; }

        /// <summary>
        /// Bound to the selected rows, so items must be an IList of Parameter. Reads them, then
        /// shows one notice if any selected parameter or its parent ended with HasError.
        /// </summary>
        public async void ReadSelectedParametersAsync(object items)
        {
            var selectedItems = ((IList)items).Cast<Parameter>();
            await ReadParametersAsync(selectedItems);
            // The parent is checked as well because a sub-parameter shares its parent's address
            // and its value is read into the parent.
            if (selectedItems.Any(p => p.HasError || (p.Parent as Parameter)?.HasError == true))
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSomeParameters") });
                return;
            }
        }
        /// <summary>
        /// Writes only to the current axis unless needWriteParametersToAllAxes is true; transfer
        /// errors are caught and reported inside WriteParametersAsync.
        /// </summary>
        public async Task WriteSelectedParametersAsync(IEnumerable<Parameter> parameters, bool needWriteParametersToAllAxes = false)
        {
            await WriteParametersAsync(parameters, needWriteParametersToAllAxes);
        }

        /// <summary>
        /// Command handler that writes the selected rows to the current axis only.
        /// </summary>
        private async void WriteSelectedParameters(object items)
        {
            var selectedItems = (items as IList).Cast<Parameter>();
            await WriteSelectedParametersAsync(selectedItems);
        }

        /// <summary>
        /// Same as WriteSelectedParameters, but each packet is sent to every motor's axis.
        /// </summary>
        private async void WriteSelectedParametersToAllAxes(object items)
        {
            var selectedItems = (items as IList).Cast<Parameter>();
            await WriteSelectedParametersAsync(selectedItems, true);
        }

        /// <summary>
        /// Runs synchronously: loads definitions for servoNumber, drops the 210–214 block unless
        /// the servo name contains "AHA" or "EMA", sorts, links sub-parameters to their parents and
        /// swaps the result into Model.Parameters. A null servoNumber changes nothing; an exception
        /// is only logged, leaving the list unchanged or partly rebuilt depending on where it
        /// failed.
        /// </summary>
        protected virtual void LoadParametersFromDatabaseAsync(ServoNumber servoNumber)
        {
            if (servoNumber != null)
            {
                try
                {
                    var items = GetItems(servoNumber.ToString(), _connectedServo);
                    if (!_connectedServo.Name.Contains("AHA") && !_connectedServo.Name.Contains("EMA"))
                    {
                        items.RemoveAll(HVersionOnlyPara);
                    }
                    // Sorting comes before LinkParentAndChildren, and the linked Parent/Children
                    // tree is what the read and write code walks.
                    items.Sort();
                    items.LinkParentAndChildren();
                    // Handlers are detached before Clear so replaced parameters stop calling back
                    // into this view model; each new parameter is then attached.
                    Model.Parameters.ForEach(parameter => parameter.PropertyChanged -= Parameter_OnPropertyChanged);
                    Model.Parameters.Clear();
                    items.ForEach(Model.Parameters.Add);
                    Model.Parameters.ForEach(parameter => parameter.PropertyChanged += Parameter_OnPropertyChanged);
                    // Must follow the swap because it stamps the flag onto the parameters now in
                    // Model.Parameters.
                    UpdateParamterValueCheckEnabled();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to load paramters: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Builds model Parameters from the data-source rows for servoNumber, keeping all of them
        /// for Advanced or Manufacturer authority and only General ones for any other authority. On
        /// a multi-axis servo each kept parameter is tagged with the current axis number and passed
        /// through every registered IParameterCopyProcess.
        /// </summary>
        private List<Parameter> GetItems(string servoNumber, IServo servo)
        {
            Func<IXDELIA.PriraDex.Models.DataModels.Parameter, bool> predicate;

            switch (_connectedServo.CurrentAuthority)
            {
                case Authority.Advanced:
                case Authority.Manufacturer:
                    predicate = (x) => true;
                    break;

                default:
                    predicate = (x) => x.Authority == Authority.General;
                    break;
            }
            var parameters = new List<IXDELIA.PriraDex.Models.DataModels.Parameter>();
            var paramters = IXDELIA.PriraDex.DataSource.Helper.DataBinHelper.GetItemsAsync<DataSource.Model.Parameter>(servoNumber, _connectedServo);
            foreach (var p in paramters)
            {
                // Only definition fields are copied here; Value, EditValue and AxisNo are not set
                // at this point.
                IXDELIA.PriraDex.Models.DataModels.Parameter parameter = new IXDELIA.PriraDex.Models.DataModels.Parameter()
                {
                    PrimaryNo = p.PrimaryNo,
                    SubNo = p.SubNo,
                    Authority = p.Authority,
                    DataType = p.DataType,
                    Name = p.Name,
                    MinValue = p.MinValue,
                    MaxValue = p.MaxValue,
                    DefaultValue = p.DefaultValue,
                    Unit = p.Unit,
                    Address = p.Address,
                    Description = p.Description,
                    IsInRecipe = p.IsInRecipe,
                    NeedRestart = p.NeedRestart
                };
                parameters.Add(parameter);
            }
            // The authority filter is applied after conversion, so rows of every authority are
            // converted first.
            var list = parameters.Where(predicate).ToList();

            if (_connectedServo.SupportMultiAxies)
            {
                list.ForEach(s => s.AxisNo = (int)CurAxis.AxisNumber);
                foreach (var item in list)
                {
                    // The process list is resolved from the container for each parameter, and each
                    // process runs on it in list order.
                    foreach (var process in _containerProvider.Resolve<List<IParameterCopyProcess<Parameter>>>())
                    {
                        process.Process(item, _connectedServo);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// True for PrimaryNo 210 through 214 inclusive; e.g. 212 is removed for other servos,
        /// while 209 and 215 stay.
        /// </summary>
        private bool HVersionOnlyPara(IXDELIA.PriraDex.Models.DataModels.Parameter obj)
        {
            if (obj.PrimaryNo >= 210 && obj.PrimaryNo <= 214)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Range checks on set values are turned off only for a Manufacturer user on an Online
        /// servo; e.g. Manufacturer offline or Advanced online still checks.
        /// </summary>
        private void UpdateParamterValueCheckEnabled()
        {
            bool needCheckSetValueInRange = !(_connectedServo.CurrentAuthority == Authority.Manufacturer && _connectedServo.Status == ServoStatus.Online);
            Model.Parameters.ForEach(p => p.NeedCheckSetValueInRange = needCheckSetValueInRange);
        }
        /// <summary>
        /// Puts each PrimaryNo into the hundreds block it falls in, adding each block once in the
        /// order it is first met; e.g. 5, 103 and 150 give -1, 0, 100. Numbers 800–999 share block
        /// 800, and 1000 or above get no block.
        /// </summary>
        private void GenerateGroups(ObservableCollection<Parameter> parameters)
        {
            // -1 is added first, so the "all groups" choice is always the first entry, which
            // OnUserAuthorityEditChanged relies on through FirstOrDefault.
            ParaGroups = new ObservableCollection<int>() { -1 };
            foreach (var item in parameters)
            {
                int primaryNo = item.PrimaryNo;
                if (primaryNo < 100)
                {
                    if (!ParaGroups.Contains(0))
                    {
                        ParaGroups.Add(0);
                    }
                    continue;
                }
                if (primaryNo < 200)
                {
                    if (!ParaGroups.Contains(100))
                    {
                        ParaGroups.Add(100);
                    }
                    continue;
                }
                if (primaryNo < 300)
                {
                    if (!ParaGroups.Contains(200))
                    {
                        ParaGroups.Add(200);
                    }
                    continue;
                }
                if (primaryNo < 400)
                {
                    if (!ParaGroups.Contains(300))
                    {
                        ParaGroups.Add(300);
                    }
                    continue;
                }
                if (primaryNo < 500)
                {
                    if (!ParaGroups.Contains(400))
                    {
                        ParaGroups.Add(400);
                    }
                    continue;
                }
                if (primaryNo < 600)
                {
                    if (!ParaGroups.Contains(500))
                    {
                        ParaGroups.Add(500);
                    }
                    continue;
                }
                if (primaryNo < 700)
                {
                    if (!ParaGroups.Contains(600))
                    {
                        ParaGroups.Add(600);
                    }
                    continue;
                }
                if (primaryNo < 800)
                {
                    if (!ParaGroups.Contains(700))
                    {
                        ParaGroups.Add(700);
                    }
                    continue;
                }
                // 900–999 fall in here too; UpdateParameterVisibility shows them when group 800 is
                // selected.
                if (primaryNo < 1000)
                {
                    if (!ParaGroups.Contains(800))
                    {
                        ParaGroups.Add(800);
                    }
                    continue;
                }
            }
            // A new collection instance was assigned, so the view needs this notice to rebind.
            RaisePropertyChanged("ParaGroups");
        }

        /// <summary>
        /// Reacts to edits on single parameters: a changed EditString re-filters just that
        /// parameter, because the difference-only filter compares its edit value with the default.
        /// </summary>
        private void Parameter_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Parameter.EditString):
                    UpdateParameterVisibility(sender as IXDELIA.PriraDex.Models.DataModels.Parameter);
                    break;

                // A change to the recipe flag or to visibility can both alter Model.AllInRecipe,
                // so the model is told to raise it again.
                case nameof(Parameter.IsInRecipe):
                case nameof(Parameter.IsVisible):
                    Model.OnPropertyChanged(nameof(Model.AllInRecipe));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns at once while another guarded command runs; the flag is cleared only after the
        /// read completes.
        /// </summary>
        private async void ReadAllParametersCommand_OnExecute(object e)
        {
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            await ReadAllParametersAsync();
            _buttonClicked = false;
        }

        /// <summary>
        /// Reads every parameter in Model.Parameters and shows one failure notice if any ended with
        /// HasError; also used to refresh values after a reset.
        /// </summary>
        private async Task ReadAllParametersAsync()
        {
            await ReadParametersAsync(Model.Parameters);
            if (Model.Parameters.Any(p => p.HasError))
            {
                _logger.Error("Failed to read some parameters.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadSomeParameters") });
            }
        }

        /// <summary>
        /// Wraps the packet reader in a thread-pool task: it cancels any running transfer through
        /// Stop, refreshes servo and motor names, runs the helper with the fresh token, then
        /// spreads error flags. Failure notices go through the dispatcher because this code runs
        /// off the UI thread.
        /// </summary>
        private async Task ReadParametersAsync(IEnumerable<Parameter> parameters)
        {
            await Task.Run(async () =>
            {
                Model.BusyIndicatorHeader = _localizationManager.GetString("UploadingTip");
                Model.IsBusy = true;
                ReportProgress(0d);
                // Stop replaces _cts, so a transfer still running sees its old token cancelled
                // while this read gets the new one.
                Stop();
                SetServoAndMotorName();

                // Materialised once so the helper and the error pass below work on the same
                // parameter instances.
                IList<Parameter> parametersList = parameters as IList<Parameter> ?? parameters.ToList();
                try
                {
                    await ReadParametersAsyncHelper(parametersList, _cts.Token);
                }
                catch (TimeoutException)
                {
                    // A timeout ends the read without a notice, only clearing the busy flag; the
                    // finally block still spreads error flags.
                    Model.IsBusy = false;
                    return;
                }
                catch
                {
                    // Application.Current is checked for null, so no notice is attempted when
                    // there is no application object.
                    Application.Current?.Dispatcher.InvokeAsync(() =>
                    {
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToReadParameters") });
                    });
                }
                finally
                {
                    // Errors are spread by address: if a parameter, any of its children or its
                    // parent failed, every entry in Model.Parameters with that address gets
                    // HasError, since a parent and its sub-parameters share one address.
                    foreach (var p in parametersList)
                    {
                        bool childHasError = p.Children?.Any(c => (c as Parameter).HasError) ?? false;
                        if (p.HasError || childHasError || ((p.Parent as Parameter)?.HasError ?? false))
                        {
                            Model.Parameters.Where(t => t.Address == p.Address).ForEach(t => t.HasError = true);
                        }
                    }
                }
                Model.IsBusy = false;
            });
        }

        /// <summary>
        /// Reads values in packets: each Packet is a run of parameter addresses whose Neighbors
        /// follow it, fetched with one range read. Results go into Value of top-level parameters,
        /// or of the parent for sub-parameters, and out-of-range values set HasError. The finally
        /// block copies every read value into Model.ParametersCache, even after cancellation or an
        /// exception.
        /// </summary>
        protected virtual async Task ReadParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token)
        {
            List<Parameter> parametersList = parameters.ToList();
            try
            {
                foreach (var p in parametersList)
                {
                    // Values are cleared first, so a parameter that is not read this time
                    // (cancelled or failed) cannot keep an old value and be cached as fresh.
                    p.ClearValue();
                }

                List<Packet> packets;
                if (_connectedServo is USBServo)
                {
                    // USB and serial servos are compressed with different settings; any other
                    // servo type is rejected with NotImplementedException.
                    packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, 0)), 2, 5).ToList();
                }
                else if (_connectedServo is SerialServo)
                {
                    packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, 0))).ToList();
                }
                else
                {
                    throw new NotImplementedException();
                }

                // Progress advances after every packet, skipped ones included, because
                // ReportProgress sits in finally; e.g. 4 packets report 0, 0.25, 0.5 and 0.75.
                for (int i = 0; i < packets.Count; i++)
                {
                    // Cancellation is checked once per packet. Only a Monitoring servo gets the
                    // remaining packets marked as errors; with any other status the loop just
                    // stops and those values stay cleared.
                    if (token.IsCancellationRequested)
                    {
                        _logger.Info($"Read parameters task has been canceled,current servo status is {_connectedServo.Status}.");
                        if (_connectedServo.Status == ServoStatus.Monitoring)
                        {
                            for (int j = i; j < packets.Count; j++)
                            {
                                var index = j;
                                parametersList.Where(p => p.Address == (long)packets[index].Address).ForEach(p => p.HasError = true);
                                packets[j].Neighbors.ForEach(n => parametersList.Where(p => p.Address == (long)n.Address).ForEach(p => p.HasError = true));
                            }
                        }
                        break;
                    }
                    Packet packet = packets[i];
                    try
                    {
                        int[] values = null;
                        try
                        {
                            // One register per parameter in the run, doubled for USB where each
                            // parameter spans two 16-bit addresses; e.g. a packet with 2 neighbors
                            // reads 3 registers on serial and 6 on USB.
                            uint count = (uint)(packet.Neighbors.Count + 1);
                            if (_connectedServo is USBServo)
                            {
                                count *= 2;
                            }

                            if (_connectedServo.SupportMultiAxies)
                            {
                                // Multi-axis servos are read through MultiAxisProvider for the
                                // axis in CurAxis.
                                values = (await _connectedServo.MultiAxisProvider.ReadRangeAsync(packet.Address, count, CurAxis)).ToArray();
                            }
                            else
                            {
                                values = (await _connectedServo.ReadRangeAsync(packet.Address, count)).ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            // When the batch read fails, every address in the packet is retried
                            // singly with Upload; a parameter whose upload fails gets HasError and
                            // the rest are still tried.
                            List<uint> packetAddresses = new List<uint>
                            {
                                packet.Address
                            };
                            packet.Neighbors.ForEach(na => packetAddresses.Add(na.Address));

                            //read batch failed,read once
                            foreach (var pa in packetAddresses)
                            {
                                Parameter targetParam = parametersList.First(p => p.Address == (long)pa);
                                try
                                {
                                    targetParam.Value = await _connectedServo.Upload(targetParam);
                                }
                                catch
                                {
                                    targetParam.HasError = true;
                                }
                            }
                            // continue skips the batch assignment below but still runs the finally
                            // that reports progress.
                            continue;
                        }
                        List<int> packValues = new List<int>();
                        if (_connectedServo is USBServo)
                        {
                            // USB words are combined in pairs: the word at index j (address+1) is
                            // passed first and the one at j-1 (the parameter's address) second,
                            // mirroring the write path that puts GetLow16Bit at the address and
                            // GetHigh16Bit at address+1. E.g. 6 words give 3 values from pairs
                            // (0,1), (2,3), (4,5).
                            for (int j = 1; j < values.Length; j += 2)
                            {
                                int u = Methods.CombineTwo16Bits((ushort)values[j], (ushort)values[j - 1]);
                                packValues.Add(u);
                            }
                        }
                        else
                        {
                            values.ForEach(v => packValues.Add(v));
                        }
                        // packValues[0] belongs to the packet's own address and packValues[k] to
                        // Neighbors[k-1], the order in which the range was requested.
                        packet.Value = packValues[0];
                        for (int j = 0; j < packet.Neighbors.Count; j++)
                        {
                            packet.Neighbors[j].Value = packValues[j + 1];
                        }

                        // set main paramter value
                        var foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == (long)packet.Address);
                        // No top-level parameter at this address means the address belongs to
                        // sub-parameters, so the value is stored on their parent, which holds the
                        // value for the whole address.
                        if (foundParameter != null)
                        {
                            try
                            {
                                foundParameter.Value = packet.Value;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                foundParameter.HasError = true;
                            }
                        }
                        else
                        {
                            // set sub paramter value
                            var parent = parametersList.Find(x => x.Address == (long)packet.Address);
                            if (parent.Parent is Parameter p)
                            {
                                try
                                {
                                    p.Value = packet.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    p.HasError = true;
                                }
                            }
                        }

                        // Neighbors follow the same rule as the packet head: a top-level parameter
                        // first, otherwise the sub-parameter's parent.
                        foreach (var neighbor in packet.Neighbors)
                        {
                            var targetParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == (long)neighbor.Address);
                            if (targetParameter != null)
                            {
                                try
                                {
                                    targetParameter.Value = neighbor.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    targetParameter.HasError = true;
                                }
                            }
                            else
                            {
                                var pr = parametersList.Find(x => x.Address == (long)neighbor.Address);
                                if (pr.Parent is Parameter c)
                                {
                                    try
                                    {
                                        c.Value = neighbor.Value;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        c.HasError = true;
                                    }
                                }
                            }
                        }
                        values = null;
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        _logger.Error(ex, $"Servo value is illegal.");
                    }
                    catch (IOException ex)
                    {
                        _logger.Error(ex, $"Failed to read parameters.");
                    }
                    finally
                    {
                        // Progress counts packets, not parameters.
                        ReportProgress((double)i / (double)packets.Count);
                    }
                }
            }
            finally
            {
                // Runs even if the loop was cancelled or threw; parameters left without a value
                // after the clearing at the start are skipped.
                parametersList.ForEach(p =>
                {
                    if (p.Value.HasValue)
                    {
                        // A sub-parameter caches its parent's value under its own address, which
                        // is the shared address.
                        long? v = p.SubNo == null ? p.Value : p.Parent.Value;
                        // The cache is a list of single-entry dictionaries keyed by address; the
                        // first one holding the address is updated, otherwise a new one is
                        // appended.
                        var cache = Model.ParametersCache.FirstOrDefault(pc => pc.Keys.Contains(p.Address));
                        if (cache != null)
                        {
                            cache[p.Address] = v;
                        }
                        else
                        {
                            Model.ParametersCache.Add(new Dictionary<int, long?> { { p.Address, v } });
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Writes every parameter in Model.Parameters to the current axis, guarded by
        /// _buttonClicked.
        /// </summary>
        private async void WriteAllParametersCommand_OnExecute(object e)
        {
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            await WriteAllParametersAsync();
            _buttonClicked = false;
        }

        /// <summary>
        /// Writes every parameter once per motor axis; guarded like the other bulk commands.
        /// </summary>
        private async void WriteAllParametersToAllAxesCommand_OnExecute()
        {
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            await WriteParametersAsync(Model.Parameters, true);
            _buttonClicked = false;
        }

        private async Task WriteAllParametersAsync()
        {
            await WriteParametersAsync(Model.Parameters);
        }

        /// <summary>
        /// Runs the packet writer in a thread-pool task after Stop, which cancels any transfer and
        /// supplies the new _cts. Exceptions from the helper reach the catch, which runs after the
        /// await on the caller's context, clears IsBusy, logs and shows a failure notice.
        /// </summary>
        private async Task WriteParametersAsync(IEnumerable<Parameter> parameters, bool needWriteToAllAxes = false)
        {
            try
            {
                await Task.Run(async () =>
                {
                    Stop();
                    ReportProgress(0.0);
                    SetServoAndMotorName();

                    await WriteParametersAsyncHelper(parameters, _cts.Token, needWriteToAllAxes);
                    Model.IsBusy = false;
                });
            }
            catch (Exception e)
            {
                Model.IsBusy = false;
                _logger.Error(e, "Failed to write parameters.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToWriteParameters") });
            }
        }

        /// <summary>
        /// Writes the parameters that have an EditValue in packets, then copies the written edit
        /// values into Value and into Model.ParametersCache. An ArgumentOutOfRangeException is
        /// rethrown for non-manufacturer users and swallowed by the empty catch, which skips the
        /// rest of that packet's bookkeeping. Any other exception marks all remaining packets as
        /// failed and is rethrown to WriteParametersAsync.
        /// </summary>
        protected virtual async Task WriteParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token, bool needWriteToAllAxes = false)
        {
            Model.BusyIndicatorHeader = _localizationManager.GetString("DownloadingTip");
            Model.IsBusy = true;
            // Parameters without an edit value are not sent; if none are left, a notice is shown
            // and nothing is written.
            List<Parameter> parametersList = parameters.Where(x => x.EditValue != null).ToList();
            if (parametersList.Count <= 0)
            {
                Model.IsBusy = false;
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NothingToBeDownloaded") });
                return;
            }

            List<Packet> packets;
            if (_connectedServo is USBServo)
            {
                // A sub-parameter sends its parent's EditValue when the parent has one, because
                // they share the address and the parent holds the combined value; otherwise its
                // own EditValue is used.
                packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, (x.Parent as Parameter)?.EditValue ?? x.EditValue.Value)), 2, 5).ToList();
            }
            else if (_connectedServo is SerialServo)
            {
                packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, (x.Parent as Parameter)?.EditValue ?? x.EditValue.Value))).ToList();
            }
            else
            {
                throw new NotImplementedException();
            }

            // Cancellation is checked only between packets, so a packet that has started is
            // finished.
            for (int i = 0; i < packets.Count; i++)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                var packet = packets[i];
                try
                {
                    // additionalCount is the number of register writes: one per parameter, doubled
                    // for USB.
                    int additionalCount = packet.Neighbors.Count + 1;
                    int neighborCount = packet.Neighbors.Count;
                    if (_connectedServo is USBServo)
                    {
                        // for usb servo,one para occupy two address
                        additionalCount *= 2;
                        // Layout for a packet with 2 neighbors: indices 0 and 1 hold the head's
                        // low and high words at Address and Address+1, 2 and 3 the first
                        // neighbor's, 4 and 5 the second neighbor's.
                        Tuple<uint, int>[] data = new Tuple<uint, int>[additionalCount];
                        ushort low16Bit = packet.Value.GetLow16Bit();
                        ushort high16Bit = packet.Value.GetHigh16Bit();
                        data[0] = Tuple.Create(packet.Address, (int)low16Bit);
                        data[1] = Tuple.Create(packet.Address + 1, (int)high16Bit);
                        for (int j = 0; j < packet.Neighbors.Count; j++)
                        {
                            ushort low16bit2 = packet.Neighbors[j].Value.GetLow16Bit();
                            ushort high16bit2 = packet.Neighbors[j].Value.GetHigh16Bit();
                            data[(j + 1) * 2] = Tuple.Create(packet.Neighbors[j].Address, (int)low16bit2);
                            data[(j + 1) * 2 + 1] = Tuple.Create(packet.Neighbors[j].Address + 1, (int)high16bit2);
                        }
                        // With all axes, each motor gets its own write; a failing axis is logged
                        // and flags the packet's parameters, but the loop moves on and the values
                        // below are still committed.
                        if (needWriteToAllAxes)
                        {
                            // On a servo without multi-axis support, the same range is written
                            // once per motor to the single endpoint.
                            foreach (var motor in _connectedServo.Motors)
                            {
                                try
                                {
                                    if (_connectedServo.SupportMultiAxies)
                                    {
                                        await _connectedServo.MultiAxisProvider.WriteRangeAsync(data, _cts, motor.AxisInfo);
                                    }
                                    else
                                    {
                                        await _connectedServo.WriteRangeAsync(data, _cts);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, $"Failed to write {string.Join(" ", data.Select(p => p.Item2))} to {string.Join(" ", data.Select(p => p.Item1))} in axis {motor.AxisNumber}");
                                    foreach (var t in data)
                                    {
                                        parametersList.Where(p => p.Address == (long)t.Item1).ForEach(p => { p.HasError = true; });
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                if (_connectedServo.SupportMultiAxies)
                                {
                                    await _connectedServo.MultiAxisProvider.WriteRangeAsync(data, _cts, CurAxis);
                                }
                                else
                                {
                                    await _connectedServo.WriteRangeAsync(data, _cts);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, $"Failed to write " + string.Join(" ", data.Select(p => p.Item2)) + $" to " + string.Join(" ", data.Select(p => p.Item1)));
                                foreach (var t in data)
                                {
                                    parametersList.Where(p => p.Address == (long)t.Item1).ForEach(p => p.HasError = true);
                                }
                                // When the single-axis write fails, on USB and serial alike, the
                                // packet is skipped, so its parameters keep their previous Value;
                                // the finally still reports progress.
                                continue;
                            }
                        }
                    }
                    else if (_connectedServo is SerialServo)
                    {
                        // Serial servos take one register per parameter, so the array is the head
                        // followed by the neighbors in order.
                        Tuple<uint, int>[] data = new Tuple<uint, int>[additionalCount];
                        data[0] = Tuple.Create(packet.Address, (int)(packet.Value));
                        for (int j = 0; j < neighborCount; j++)
                        {
                            data[j + 1] = Tuple.Create(packet.Neighbors[j].Address, (int)(packet.Neighbors[j].Value));
                        }
                        if (needWriteToAllAxes)
                        {
                            foreach (var motor in _connectedServo.Motors)
                            {
                                try
                                {
                                    if (_connectedServo.SupportMultiAxies)
                                    {
                                        await _connectedServo.MultiAxisProvider.WriteRangeAsync(data, _cts, motor.AxisInfo);
                                    }
                                    else
                                    {
                                        await _connectedServo.WriteRangeAsync(data, _cts);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, $"Failed to write " + string.Join(" ", data.Select(p => p.Item2)) + $" to " + string.Join(" ", data.Select(p => p.Item1)) + $" in axis {motor.AxisNumber}");
                                    foreach (var t in data)
                                    {
                                        parametersList.Where(p => p.Address == (long)t.Item1).ForEach(p => { p.HasError = true; });
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                if (_connectedServo.SupportMultiAxies)
                                {
                                    await _connectedServo.MultiAxisProvider.WriteRangeAsync(data, _cts, CurAxis);
                                }
                                else
                                {
                                    await _connectedServo.WriteRangeAsync(data, _cts);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, $"Failed to write " + string.Join(" ", data.Select(p => p.Item2)) + $" to " + string.Join(" ", data.Select(p => p.Item1)));
                                foreach (var t in data)
                                {
                                    parametersList.Where(p => p.Address == (long)t.Item1).ForEach(p => p.HasError = true);
                                }
                                continue;
                            }
                        }
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                    // After a successful write the edit value becomes the confirmed Value, first
                    // for the packet head, then for each neighbor.
                    Parameter foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == (long)packet.Address);
                    long? foundParameterParentValue = null;
                    if (foundParameter != null)
                    {
                        try
                        {
                            foundParameter.Value = foundParameter.EditValue;
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            // Manufacturer users keep going past an out-of-range value; for others
                            // the rethrow reaches the empty catch below and the rest of this
                            // packet is skipped.
                            if (_connectedServo.CurrentAuthority != Authority.Manufacturer)
                            {
                                throw ex;
                            }
                        }
                        foundParameterParentValue = foundParameter.Value;
                    }
                    else
                    {
                        // No top-level parameter here means the address belongs to sub-parameters,
                        // so the parent's EditValue is committed instead.
                        foundParameter = parametersList.Find(x => x.Address == (long)packet.Address);
                        var parent = foundParameter.Parent as IXDELIA.PriraDex.Models.DataModels.Parameter;
                        if (parent != null && parent.EditValue != null)
                        {
                            try
                            {
                                parent.Value = parent.EditValue;
                            }
                            catch (ArgumentOutOfRangeException ex)
                            {
                                if (_connectedServo.CurrentAuthority != Authority.Manufacturer)
                                {
                                    throw ex;
                                }
                            }
                            foundParameterParentValue = parent.Value;
                        }
                    }

                    // Only dictionaries that already hold the address are updated; writing never
                    // adds a new cache entry.
                    Model.ParametersCache.ForEach(pc => { if (pc.Keys.Contains(foundParameter.Address)) { pc[foundParameter.Address] = foundParameterParentValue; } });

                    foreach (Packet neighbor in packet.Neighbors)
                    {
                        foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == (long)neighbor.Address);
                        if (foundParameter != null)
                        {
                            try
                            {
                                foundParameter.Value = neighbor.Value;
                            }
                            catch (ArgumentOutOfRangeException ex)
                            {
                                if (_connectedServo.CurrentAuthority != Authority.Manufacturer)
                                {
                                    throw ex;
                                }
                            }
                            Model.ParametersCache.ForEach(pc => { if (pc.Keys.Contains(foundParameter.Address)) { pc[foundParameter.Address] = foundParameter.Value; } });
                        }
                        else
                        {
                            // For a neighbor that is a sub-parameter, the parent's Value is
                            // committed but the cache is left as it is.
                            foundParameter = parametersList.Find(x => x.Address == (long)neighbor.Address);
                            if (foundParameter.Parent is IXDELIA.PriraDex.Models.DataModels.Parameter p && p.EditValue != null)
                            {
                                try
                                {
                                    p.Value = p.EditValue;
                                }
                                catch (ArgumentOutOfRangeException ex)
                                {
                                    if (_connectedServo.CurrentAuthority != Authority.Manufacturer)
                                    {
                                        throw ex;
                                    }
                                }
                            }
                        }
                    }

                    // The success notice is raised only when the last packet gets this far, so a
                    // skipped last packet shows none; Dispatcher.Invoke moves it to the UI thread.
                    if (i == packets.Count - 1)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _interactionNormalRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("SucceedToDownload") });
                        });
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                catch (Exception ex)
                {
                    // Marks the failing packet and every later one, since none of them will be
                    // written after the rethrow.
                    for (int j = i; j < packets.Count; j++)
                    {
                        var index = j;
                        parametersList.Where(p => p.Address == (long)packets[index].Address).ForEach(p => p.HasError = true);
                        packets[j].Neighbors.ForEach(n => parametersList.Where(p => p.Address == (long)n.Address).ForEach(p => p.HasError = true));
                    }
                    _logger.Error(ex, $"Failed to write parameters.");
                    throw ex;
                }
                finally
                {
                    // Same progress rule as in the reader: fractions of packets, so the last
                    // report is (n-1)/n.
                    ReportProgress((double)i / (double)packets.Count);
                }
            }
        }

        /// <summary>
        /// value is the fraction of the work done, from 0 to 1.
        /// </summary>
        private void ReportProgress(double value)
        {
            Model.ProgressValue = value;
        }

        private void StopCommand_OnExecute(object e)
        {
            Stop();
        }

        /// <summary>
        /// Cancels the running read or write and creates the source the next transfer uses; the old
        /// token stays cancelled, so loops holding it leave at their next packet check. Also clears
        /// IsBusy.
        /// </summary>
        private void Stop()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            Model.IsBusy = false;
        }

        /// <summary>
        /// Guarded by _buttonClicked like the bulk read and write commands.
        /// </summary>
        private async void OpenResetParametersDialogCommand_OnExecute(object e)
        {
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            await OpenResetParametersDialogAsync();
            _buttonClicked = false;
        }

        /// <summary>
        /// Stops any transfer, asks for confirmation, resets the servo to defaults, then checks the
        /// status register and rereads all values if the servo is Online. An empty parameter list
        /// shows a notice instead.
        /// </summary>
        private async Task OpenResetParametersDialogAsync()
        {
            Stop();
            if (Model.Parameters.Count <= 0)
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NothingToBeReset") });
            }
            else
            {
                Confirmation confirmation = new Confirmation { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("AreYouSureToResetParametersOnline") };
                _interactionRequest.Raise(confirmation);
                // Confirmed is read right after Raise returns.
                if (confirmation.Confirmed)
                {
                    try
                    {
                        await ResetParametersAsync();

                        int error;
                        // On multi-axis servos the register at 0xF01 is read from the current
                        // axis.
                        if (_connectedServo.SupportMultiAxies)
                        {
                            error = await _connectedServo.MultiAxisProvider.ReadAsync(0xF01, CurAxis);
                        }
                        else
                        {
                            error = await _connectedServo.ReadAsync(0xF01);
                        }

                        // The reset counts as done only when GetNumberBit with arguments 9 and 2
                        // returns 1 for that register; any other result shows the failure notice
                        // and skips the reread.
                        if (Methods.GetNumberBit((uint)error, 9, 2) != 1)
                        {
                            _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToResetParamtersValue") });
                            return;
                        }
                        // Values are reread only on an Online servo; otherwise the editor keeps
                        // its current values.
                        if (_connectedServo.Status == ServoStatus.Online)
                        {
                            await ReadAllParametersAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Failed to reset parameters.");
                        _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("FailedToResetParameters") });
                    }
                }
            }
        }
        /// <summary>
        /// Writes 1 to the reset command address only while the servo is Online; in any other
        /// status it does nothing.
        /// </summary>
        private async Task ResetParametersAsync()
        {
            //reset
            if (_connectedServo.Status == ServoStatus.Online)
            {
                if (!_connectedServo.SupportMultiAxies)
                {
                    await _connectedServo.WriteAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ResetToDefaultCommand.Address, 1);
                }
                else
                {
                    await _connectedServo.MultiAxisProvider.WriteAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ResetToDefaultCommand.Address, 1, CurAxis.AxisInfo);
                }
            }
        }

        private void ShowDifferenceOnlyPropertyChangedCommand_OnExecute(object e)
        {
            UpdateAllParametersVisibility();
        }

        private void ShowSecondaryParametersPropertyChangedCommand_OnExecute(object e)
        {
            UpdateAllParametersVisibility();
        }

        /// <summary>
        /// Recomputes the search tokens, then the IsVisible flag of every parameter; e.g. "speed
        /// gain" yields the two tokens "speed" and "gain".
        /// </summary>
        protected void UpdateAllParametersVisibility()
        {
            if (!string.IsNullOrEmpty(Model.SearchKeyword))
            {
                _matches = Regex.Matches(Model.SearchKeyword, @"\S+");
            }
            Model.Parameters.ForEach(UpdateParameterVisibility);
        }

        /// <summary>
        /// Applies the filters in order, each only while the parameter is still visible: difference
        /// from default, sub-parameter hiding, keyword, group, then recipe. A null parameter is
        /// ignored.
        /// </summary>
        private void UpdateParameterVisibility(IXDELIA.PriraDex.Models.DataModels.Parameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            bool isVisible = true;

            // Show difference-only parameters.
            if (Model.ShowDifferenceOnly)
            {
                isVisible = parameter.EditValue != parameter.DefaultValue;
            }

            // Hide the parameters that are children only.
            if (isVisible && !Model.ShowSecondaryParameters)
            {
                // Sub-parameters are those with a SubNo; they stay hidden unless
                // ShowSecondaryParameters is on.
                isVisible = !parameter.SubNo.HasValue;
            }

            // Show the parameters that match the keyword only.
            if (isVisible && !string.IsNullOrEmpty(Model.SearchKeyword))
            {
                // A parameter stays visible if any single token occurs, ignoring case, in its
                // localized name, localized description or unit; e.g. "speed rpm" keeps a
                // parameter whose unit contains "rpm" even if its name lacks "speed".
                foreach (Match item in _matches)
                {
                    isVisible = _localizationManager.GetString(parameter.Name).ToLower().Contains(item.Value.ToLower()) ||
                                _localizationManager.GetString(parameter.Description).ToLower().Contains(item.Value.ToLower()) ||
                                (parameter.Unit?.ToLower().Contains(item.Value.ToLower()) ?? false);
                    if (isVisible)
                    {
                        break;
                    }
                }
            }

            if (isVisible)
            {
                if (CurrentGroup == -1)
                {
                    isVisible = true;
                }
                else
                {
                    // Group matching compares hundreds: PrimaryNo 215 with CurrentGroup 200 gives
                    // 2 == 2.
                    isVisible = parameter.PrimaryNo / 100 == CurrentGroup / 100;
                }

                // Block 800 also shows 900–999, in line with GenerateGroups, which files those
                // numbers under 800; e.g. 915 is shown when group 800 is selected.
                if (parameter.PrimaryNo / 100 == 9 && CurrentGroup / 100 == 8)
                {
                    isVisible = true;
                }
            }
            if (isVisible && this.RecipeVisibility == Visibility.Collapsed)
            {
                // A null IsInRecipe counts as in the recipe; only an explicit false hides the
                // parameter.
                isVisible = parameter.IsInRecipe != false;
            }
            parameter.IsVisible = isVisible;
        }

        /// <summary>
        /// Set during an import when any imported value belongs to an Advanced parameter; if none
        /// does, Advanced parameters are hidden afterwards.
        /// </summary>
        protected bool _haveAdvancedPara = false;

        /// <summary>
        /// Shows an open-file dialog; filePath is set and true returned only when the user confirms
        /// a file.
        /// </summary>
        protected bool AskForOpenFile(ref string filePath, string filter = null)
        {
            OpenFileDialog opd = new OpenFileDialog() { Filter = filter ?? "Parameters Data Files|*.esvpa|Bin Data Files|*.bin|All Files|*.*" };
            if (opd.ShowDialog() == true)
            {
                filePath = opd.FileName;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Resets the Advanced flag, asks for a file and imports it; cancelling the dialog does
        /// nothing.
        /// </summary>
        public virtual void ImportDataFile()
        {
            _haveAdvancedPara = false;
            string path = "";
            if (!AskForOpenFile(ref path))
            {
                return;
            }
            ActualImportDataFile(path);
        }

        /// <summary>
        /// Paths ending in "bin" are read as bytes, all others as XML. In a .bin file the JSON
        /// payload starts after the last occurrence of the six-byte marker compared below and is
        /// decoded as UTF-8; without a marker a message box is shown and null is returned.
        /// </summary>
        protected SavedParameters GetSaveParameters(string filePath)
        {
            if (!filePath.EndsWith("bin"))
            {
                return filePath.DeserializeXmlFileToObject<SavedParameters>();
            }
            byte[] allBytes = File.ReadAllBytes(filePath);
            int index = -1;
            // The loop keeps overwriting index, so the last marker wins, and a marker is found
            // only if at least one byte follows it.
            for (int i = 0; i < allBytes.Length - 6; i++)
            {
                if (allBytes[i] == 0x03 && allBytes[i + 1] == 0x03 && allBytes[i + 2] == 0xFF && allBytes[i + 3] == 0xFF && allBytes[i + 4] == 0xFF && allBytes[i + 5] == 0xFF)
                {
                    index = i + 6;
                }
            }
            if (index == -1)
            {
                MessageBox.Show("不合法的bin文件");
                return null;
            }
            return JsonConvert.DeserializeObject<SavedParameters>(Encoding.UTF8.GetString(allBytes.Skip(index).ToArray()));
        }

        /// <summary>
        /// Imports a parameter data file into the editor. On an Online servo the file's values go
        /// onto the current definitions after a servo-number check; on a Monitoring or Offline
        /// servo the definitions are first reloaded for the file's servo number. Either way the
        /// cache is rebuilt, all parameters become visible, and Advanced ones are hidden again if
        /// the file had none.
        /// </summary>
        protected virtual void ActualImportDataFile(string filePath)
        {
            try
            {
                SavedParameters savedParameters = GetSaveParameters(filePath);
                switch (_connectedServo.Status)
                {
                    case ServoStatus.Online:
                        ServoNumber currentServoNumber = _connectedServo.ServoNumber;
                        ServoNumber dataFileServoNumber = savedParameters.ServoNumber;
                        // Differing servo numbers need the user's confirmation; declining ends the
                        // import with nothing changed.
                        if (!CheckIfCanImport(currentServoNumber, dataFileServoNumber))
                        {
                            return;
                        }

                        // Only top-level parameters are matched by address; sub-parameters get
                        // their values through their parent.
                        foreach (IXDELIA.PriraDex.Models.DataModels.Parameter parameter in Model.Parameters)
                        {
                            if (!parameter.SubNo.HasValue)
                            {
                                ParameterValue parameterValue = savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                if (parameterValue != null)
                                {
                                    // EditString is set from the file value, formatted by
                                    // ConvertNumberToReadableString with the parameter's base and
                                    // child count, so the editor shows the imported value.
                                    parameter.EditString = Methods.ConvertNumberToReadableString(parameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);
                                    try
                                    {
                                        // Online imports set Value straight from the file; an
                                        // out-of-range value is logged and flagged, and the import
                                        // goes on.
                                        parameter.Value = parameterValue.Value;
                                    }
                                    catch (ArgumentOutOfRangeException ex)
                                    {
                                        _logger.Error(ex, $"Pn{parameter.PrimaryNo} {parameter.Name} value is {parameterValue.Value} in importing data file out of range.");
                                        parameter.HasError = true;
                                    }
                                    if (parameter.Authority == Authority.Advanced)
                                    {
                                        _haveAdvancedPara = true;
                                    }
                                }
                            }
                        }
                        UpdataParametersCache();

                        break;

                    case ServoStatus.Monitoring:
                    case ServoStatus.Offline:
                        _currentServoNumber = savedParameters.ServoNumber;
                        // Reloading replaces Model.Parameters, so the loop below works on the
                        // definitions for the file's servo number.
                        LoadParametersFromDatabaseAsync(_currentServoNumber);
                        foreach (IXDELIA.PriraDex.Models.DataModels.Parameter parameter in Model.Parameters)
                        {
                            if (!parameter.SubNo.HasValue)
                            {
                                ParameterValue parameterValue = savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                if (parameterValue != null)
                                {
                                    parameter.EditString = Methods.ConvertNumberToReadableString(parameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);
                                    try
                                    {
                                        // Offline the value is taken from EditValue after
                                        // EditString has been set just above.
                                        parameter.Value = parameter.EditValue;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        parameter.HasError = true;
                                    }
                                    if (parameter.Authority == Authority.Advanced)
                                    {
                                        _haveAdvancedPara = true;
                                    }
                                }
                            }
                        }
                        UpdataParametersCache();

                        break;

                    default:
                        // Any other servo status ends in the general catch, which only logs it.
                        throw new ArgumentOutOfRangeException();
                }
                Model.ServoName = savedParameters.ServoName;
                // This overrides earlier filter results; the keyword, group and recipe filters
                // apply again only at the next visibility update.
                Model.Parameters.ForEach(p => p.IsVisible = true);
                if (!_haveAdvancedPara)
                {
                    Model.Parameters.Where(p => p.Authority == Authority.Advanced).ForEach(p => p.IsVisible = false);
                }
            }
            catch (InvalidOperationException ex)
            {
                // An XML deserialization error here and a JSON read error in the next catch both
                // show the invalid-file notice.
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NotAValidParametersDataFile") });
            }
            catch (JsonReaderException ex)
            {
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NotAValidParametersDataFile") });
            }
            catch (TaskCanceledException ex)
            {
                _logger.Error(ex, ex.Message);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to load parameters from xml file.");
            }
        }

        /// <summary>
        /// Compares the two servo numbers by their string form; if they differ the user must
        /// confirm, and declining returns false.
        /// </summary>
        protected virtual bool CheckIfCanImport(ServoNumber currentServoNumber, ServoNumber dataFileServoNumber)
        {
            if (currentServoNumber.ToString() != dataFileServoNumber.ToString())
            {
                var result = new Confirmation { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DifferentVersionWarningTip") };
                _interactionRequest.Raise(result);
                if (result.Confirmed == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Empty hook for subclasses, called by ImportDataFile2 before it asks to close after a
        /// cancelled dialog.
        /// </summary>
        protected virtual void UnSubscribeEventHandler()
        {
        }

        /// <summary>
        /// 导入参数文件
        /// </summary>
        public void ImportDataFile2()
        {
            // Import variant that can close the document: cancelling the dialog closes it, a
            // Series or SubSeries mismatch is refused, and a differing parameter version or
            // differing presence of "AEA" in the servo names needs confirmation. Online, an
            // out-of-range value stops the import for non-manufacturer users.
            _haveAdvancedPara = false;
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = "Parameters Data Files|*.esvpa|Bin Data Files|*.bin|All Files|*.*" };
            // Cancelling unsubscribes and raises CloseRequested so the host can close this
            // document.
            if (openFileDialog.ShowDialog() == false)
            {
                UnSubscribeEventHandler();
                CloseRequested?.Invoke(this, EventArgs.Empty);
                return;
            }
            string filePath = openFileDialog.FileName;

            try
            {
                SavedParameters savedParameters = GetSaveParameters(filePath);

                switch (_connectedServo.Status)
                {
                    case ServoStatus.Online:
                        ServoNumber currentServoNumber = _connectedServo.ServoNumber;
                        ServoNumber dataFileServoNumber = savedParameters.ServoNumber;
                        // Series and SubSeries must both match the connected servo; a mismatch
                        // closes the document and shows the notice without importing anything.
                        if (currentServoNumber.Series != dataFileServoNumber.Series)
                        {
                            CloseRequested?.Invoke(this, EventArgs.Empty);
                            _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DifferentSeriesWarningTip") });
                            return;
                        }
                        if (currentServoNumber.SubSeries != dataFileServoNumber.SubSeries)
                        {
                            CloseRequested?.Invoke(this, EventArgs.Empty);
                            _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DifferentSeriesWarningTip") });
                            return;
                        }
                        // Declining throws TaskCanceledException, which the catch below only logs;
                        // no parameter has been changed at that point.
                        if (currentServoNumber.ParametersVersion != dataFileServoNumber.ParametersVersion || savedParameters.ServoName.Contains("AEA") != _connectedServo.Name.Contains("AEA"))
                        {
                            CloseRequested?.Invoke(this, EventArgs.Empty);
                            var result = new Confirmation { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DifferentVersionWarningTip") };
                            _interactionRequest.Raise(result);
                            if (result.Confirmed == false)
                            {
                                throw new TaskCanceledException($"The online servo number is {currentServoNumber}, but trying to import a parameter table with servo number {dataFileServoNumber}, the operation is forbidden.");
                            }
                        }

                        foreach (IXDELIA.PriraDex.Models.DataModels.Parameter parameter in Model.Parameters)
                        {
                            if (!parameter.SubNo.HasValue)
                            {
                                ParameterValue parameterValue = savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                if (parameterValue != null)
                                {
                                    parameter.EditString = Methods.ConvertNumberToReadableString(parameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);
                                    try
                                    {
                                        parameter.Value = parameterValue.Value;
                                    }
                                    catch (ArgumentOutOfRangeException ex)
                                    {
                                        _logger.Error(ex, $"Pn{parameter.PrimaryNo} {parameter.Name} value is {parameterValue.Value} in importing data file out of range.");
                                        parameter.HasError = true;
                                        // Non-manufacturer users stop at the first out-of-range
                                        // value; the rethrow lands in the general catch, so
                                        // earlier parameters keep their imported values and the
                                        // cache is not rebuilt.
                                        if (_connectedServo.CurrentAuthority != Authority.Manufacturer)
                                        {
                                            throw ex;
                                        }
                                    }
                                    if (parameter.Authority == Authority.Advanced)
                                    {
                                        _haveAdvancedPara = true;
                                    }
                                }
                            }
                        }
                        UpdataParametersCache();

                        break;

                    case ServoStatus.Monitoring:
                    case ServoStatus.Offline:
                        _currentServoNumber = savedParameters.ServoNumber;
                        // As in ActualImportDataFile, definitions are reloaded for the file's
                        // servo number before values are applied.
                        LoadParametersFromDatabaseAsync(_currentServoNumber);
                        foreach (IXDELIA.PriraDex.Models.DataModels.Parameter parameter in Model.Parameters)
                        {
                            if (!parameter.SubNo.HasValue)
                            {
                                ParameterValue parameterValue = savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                if (parameterValue != null)
                                {
                                    parameter.EditString = Methods.ConvertNumberToReadableString(parameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);
                                    Console.WriteLine($"{parameter.Address}");
                                    try
                                    {
                                        parameter.Value = parameter.EditValue;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        parameter.HasError = true;
                                    }
                                    if (parameter.Authority == Authority.Advanced)
                                    {
                                        _haveAdvancedPara = true;
                                    }
                                }
                            }
                        }
                        UpdataParametersCache();

                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                Model.ServoName = savedParameters.ServoName;
                Model.Parameters.ForEach(p => p.IsVisible = true);
                if (!_haveAdvancedPara)
                {
                    Model.Parameters.Where(p => p.Authority == Authority.Advanced).ForEach(p => p.IsVisible = false);
                }
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                // CloseRequested is raised before the invalid-file notice is shown.
                CloseRequested?.Invoke(this, EventArgs.Empty);
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NotAValidParametersDataFile") });
            }
            catch (JsonReaderException ex)
            {
                _logger.Error(ex, "Failed to deserialize xml file to object.");
                CloseRequested?.Invoke(this, EventArgs.Empty);
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NotAValidParametersDataFile") });
            }
            catch (TaskCanceledException ex)
            {
                _logger.Error(ex, ex.Message);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to load parameters from xml file.");
            }
        }

        /// <summary>
        /// Rebuilds the cache from scratch: one single-entry dictionary per top-level parameter
        /// that has an EditValue, keyed by address.
        /// </summary>
        protected void UpdataParametersCache()
        {
            Model.ParametersCache.Clear();
            Model.Parameters.ForEach(p =>
           {
               if (p.SubNo == null)
               {
                   if (p.EditValue.HasValue)
                   {
                       Model.ParametersCache.Add(new Dictionary<int, long?> { { p.Address, p.EditValue } });
                   }
               }
           });
        }

        /// <summary>
        /// Hook for the servo name written into saved files and default file names; here it is
        /// Model.ServoName.
        /// </summary>
        protected virtual string GetSaveServoName()
        {
            return Model.ServoName;
        }

        /// <summary>
        /// Saves the edited values unless no parameter has one. The extension picks the format:
        /// "bin" via SaveBin, "chc" via SaveCheck, anything else as XML. Afterwards the folder is
        /// opened, an Offline servo gets EditValue committed to Value, and the cache is updated for
        /// every edited top-level parameter.
        /// </summary>
        protected virtual void SaveDataFile()
        {
            if (Model.Parameters.All(p => !p.EditValue.HasValue))
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NothingToBeSaved") });
            }
            else
            {
                var servoName = GetSaveServoName();
                var motorName = Model.MotorName;
                var axisNumber = CurAxis.AxisNumber;
                // The default name is built from the current axis number, the first motor's name
                // and the servo name.
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Parameters Data Files|*.esvpa|BinFiles|*.bin| All Files|*.*",
                    FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("ParametersData"), axisNumber, motorName, servoName)
                };
                if (saveFileDialog.ShowDialog() == true)
                {
                    string selectedPath = saveFileDialog.FileName;
                    if (selectedPath.EndsWith("bin"))
                    {
                        DataModels.SaveParametersEx.SaveBin(SavedParameters.CreateSavedParameters(_connectedServo.ServoNumber, _connectedServo.Motors.FirstOrDefault() as Motor, Model.Parameters, servoName), selectedPath);
                    }
                    else if (selectedPath.EndsWith("chc"))
                    {
                        // "chc" is not in the filter list; it is reached only when the user types
                        // a name with that ending under "All Files".
                        DataModels.SaveParametersEx.SaveCheck(SavedParameters.CreateSavedParameters(_connectedServo.ServoNumber, _connectedServo.Motors.FirstOrDefault() as Motor, Model.Parameters, servoName), selectedPath);
                    }
                    else
                    {
                        SavedParameters.CreateSavedParameters(_connectedServo.ServoNumber, _connectedServo.Motors.FirstOrDefault() as Motor, Model.Parameters, servoName).SerializeObjectToXml(selectedPath);
                    }
                    Methods.OpenContainingFolder(selectedPath);
                    _dataHasBeenSaved = true;

                    // Only an Offline servo commits edit values here; a failure on one parameter
                    // is logged and the loop goes on.
                    if (_connectedServo.Status == ServoStatus.Offline)
                    {
                        foreach (var v in Model.Parameters)
                        {
                            if (v.EditValue != null)
                            {
                                try
                                {
                                    v.Value = v.EditValue;
                                }
                                catch (ArgumentOutOfRangeException ex)
                                {
                                    _logger.Error(ex, $"{v.EditValue} is out of {v.PrimaryNo} {v.SubNo} {v.Name} range, " + $", servo status is {_connectedServo.Status}.");
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e, $"Set parameter {v.PrimaryNo} {v.SubNo} {v.Name} value to {v.EditValue} failed, servo status is {_connectedServo.Status}.");
                                }
                            }
                        }
                    }
                    // Existing cache entries are overwritten and missing ones appended, so the
                    // cache matches what was saved.
                    foreach (IXDELIA.PriraDex.Models.DataModels.Parameter p in Model.Parameters)
                    {
                        if (p.SubNo == null)
                        {
                            if (p.EditValue != null)
                            {
                                var foundParameter = Model.ParametersCache.FirstOrDefault(pc => pc.ContainsKey(p.Address));
                                if (foundParameter != null)
                                {
                                    foundParameter[p.Address] = p.EditValue.Value;
                                }
                                else
                                {
                                    Model.ParametersCache.Add(new Dictionary<int, long?> { { p.Address, p.EditValue } });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves each parameter's recipe flag as an XML recipe file, with a default name built like
        /// the data file's.
        /// </summary>
        protected virtual void SaveParaRecipe()
        {
            var servoName = GetSaveServoName();
            var motorName = Model.MotorName;
            var axisNumber = CurAxis.AxisNumber;
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Parameters Recipe Files|*.esvrc|All Files|*.*",
                FileName = Methods.GenerateDefaultDataFileName(_localizationManager.GetString("ParameterRecipe"), axisNumber, motorName, servoName)
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                string selectedFileName = saveFileDialog.FileName;
                SavedRecipe.CreateSavedRecipe(_connectedServo.ServoNumber, _connectedServo.Motors.FirstOrDefault() as Motor, Model.Parameters, servoName).SerializeObjectToXml(selectedFileName);
                Methods.OpenContainingFolder(selectedFileName);
            }
        }

        /// <summary>
        /// Loads a recipe file and copies its InRecipe flags onto matching parameters, then
        /// re-filters and stores the flags in the data source. Any failure, a malformed file
        /// included, shows the invalid-file notice.
        /// </summary>
        protected virtual void ImportParaRecipe()
        {
            string filePath = "";
            if (!AskForOpenFile(ref filePath, "Parameters Recipe Files|*.esvrc|All Files|*.*"))
            {
                return;
            }

            try
            {
                SavedRecipe savedRecipe = filePath.DeserializeXmlFileToObject<SavedRecipe>();
                ServoNumber currentServoNumber = _connectedServo.ServoNumber;
                ServoNumber dataFileServoNumber = savedRecipe.ServoNumber;
                if (!CheckIfCanImport(currentServoNumber, dataFileServoNumber))
                {
                    return;
                }

                foreach (IXDELIA.PriraDex.Models.DataModels.Parameter parameter in Model.Parameters)
                {
                    // Matching needs both Address and SubNo, since sub-parameters share their
                    // parent's address; a parameter missing from the recipe gets null, which the
                    // recipe filter treats as included.
                    parameter.IsInRecipe = savedRecipe.ParameterRecipes.FirstOrDefault(r => r.Address == parameter.Address && r.SubNo == parameter.SubNo)?.InRecipe;
                }

                UpdateAllParametersVisibility();

                // Persisting after the loop writes the flags of all parameters, not only those
                // listed in the recipe.
                UpdateSavedInRecipe();
            }
            catch (Exception e)
            {
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NotAValidParametersDataFile") });
                _logger.Error(e, "Failed to deserialize xml file to object.");
            }
        }

        /// <summary>
        /// Sends PrimaryNo, SubNo and IsInRecipe of each parameter to the data source under the
        /// connected servo's number; GetItems reads IsInRecipe from that same source.
        /// </summary>
        protected void UpdateSavedInRecipe()
        {
            List<DataSource.Model.Parameter> parameters = new List<DataSource.Model.Parameter>();
            foreach (IXDELIA.PriraDex.Models.DataModels.Parameter modelParameter in Model.Parameters)
            {
                parameters.Add(new DataSource.Model.Parameter { PrimaryNo = modelParameter.PrimaryNo, SubNo = modelParameter.SubNo, IsInRecipe = modelParameter.IsInRecipe });
            }
            IXDELIA.PriraDex.DataSource.Helper.DataBinHelper.UpdateSavedInRecipeAsync<DataSource.Model.Parameter>(_connectedServo.ServoNumber.ToString(), parameters);
        }

        /// <summary>
        /// For each top-level parameter, compares the range the Online servo reports with the
        /// stored MinValue and MaxValue and lists the mismatches in one notice. On a servo that is
        /// not Online nothing is compared and the "CheckingDone" notice is shown.
        /// </summary>
        private async void CheckParametersRange()
        {
            try
            {
                Model.BusyIndicatorHeader = _localizationManager.GetString("CheckingParametersRange");
                Model.IsBusy = true;
                ReportProgress(0.0);
                List<ConflictRangeParameterDescription> confictParameters = new List<ConflictRangeParameterDescription>();
                for (int i = 0; i < Model.Parameters.Count; i++)
                {
                    ReportProgress((double)i / (double)Model.Parameters.Count);
                    var parameter = Model.Parameters[i];
                    if (!parameter.SubNo.HasValue && _connectedServo.Status == ServoStatus.Online)
                    {
                        int servoMaximum;
                        int servoMinimum;
                        if (!_connectedServo.SupportMultiAxies)
                        {
                            // The parameter address is written to the range-request command before
                            // the minimum and maximum are read, so both reads come after the
                            // request.
                            await _connectedServo.WriteAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_RequestToReadRangeCommand, parameter.Address);
                            servoMinimum = await _connectedServo.ReadAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ReadMinimumCommand);
                            servoMaximum = await _connectedServo.ReadAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ReadMaximumCommand);
                        }
                        else
                        {
                            await _connectedServo.MultiAxisProvider.WriteAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_RequestToReadRangeCommand, parameter.Address, CurAxis.AxisInfo);
                            servoMinimum = await _connectedServo.MultiAxisProvider.ReadAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ReadMinimumCommand, CurAxis.AxisInfo);
                            servoMaximum = await _connectedServo.MultiAxisProvider.ReadAsync(_connectedServo.ServoConfig.OldServoCommands.Parameter_ReadMaximumCommand, CurAxis.AxisInfo);
                        }

                        // Int16 ranges are sign-extended by casting to short; e.g. a raw 65535
                        // becomes -1 and 32768 becomes -32768.
                        if (parameter.DataType == DataType.Int16)
                        {
                            servoMinimum = (short)servoMinimum;
                            servoMaximum = (short)servoMaximum;
                        }

                        if (servoMinimum != parameter.MinValue || servoMaximum != parameter.MaxValue)
                        {
                            confictParameters.Add(new ConflictRangeParameterDescription(parameter, servoMinimum, servoMaximum));
                        }
                    }
                }
                Model.IsBusy = false;
                if (confictParameters.Any())
                {
                    // Mismatches are listed one per line, using each description's string form.
                    string notification = string.Join("\n", confictParameters);
                    _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = notification });
                }
                else
                {
                    _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("CheckingDone") });
                }
            }
            catch (Exception ex)
            {
                // Busy is cleared and the exception message shown; the comparison stops at the
                // failing parameter.
                Model.IsBusy = false;
                Console.WriteLine(ex);
                _interactionRequest.Raise(new Notification { Title = _localizationManager.GetString(TitleKey), Content = "Check failed: " + ex.Message });
            }
        }

        private void Global_ServoConnectedEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Resets the search, difference-only and secondary filters, reloads the definitions for
        /// the new authority (GetItems filters by it) and rebuilds the groups. CurrentGroup goes
        /// back to -1, the first entry, and its setter re-filters.
        /// </summary>
        protected void OnUserAuthorityEditChanged()
        {
            Model.SearchKeyword = null;
            Model.ShowDifferenceOnly = false;
            Model.ShowSecondaryParameters = true;
            try
            {
                LoadParametersFromDatabaseAsync(_connectedServo.ServoNumber);
                GenerateGroups(Model.Parameters);
                CurrentGroup = ParaGroups.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to load paramters value.");
            }
        }

        /// <summary>
        /// Clears the search, reloads the definitions, then starts the import variant that can
        /// close the document.
        /// </summary>
        protected async void OnUserAuthorityImportChanged()
        {
            Model.SearchKeyword = null;
            LoadParametersFromDatabaseAsync(_connectedServo.ServoNumber);
            ImportDataFile2();
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        /// <summary>
        /// Called at the start of each read and write, so saved files and the view show the
        /// connected servo and its first motor; the motor name is null when there is no motor.
        /// </summary>
        private void SetServoAndMotorName()
        {
            Model.ServoName = _connectedServo.Name;
            Model.MotorName = _connectedServo.Motors.FirstOrDefault()?.Name;
        }

        /// <summary>
        /// Raised by ImportDataFile2 when the dialog is cancelled, the file is refused, a version
        /// mismatch needs confirmation, or the file is invalid.
        /// </summary>
        public event EventHandler CloseRequested;
    }
}
