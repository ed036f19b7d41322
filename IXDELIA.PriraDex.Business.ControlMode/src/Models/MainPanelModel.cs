/*
 * Backs a panel for choosing control mode, bus type and baud rate, and reads and writes the device
 * parameters that hold them: 5 (sub 1), 6 (sub 0), 703 (sub 0) and 704. The constructor starts
 * building the three choice lists from parameter metadata. InitializeParametersAsync must run
 * before ReadParametersAsync or WriteParametersAsync, because both dereference the four Parameter
 * properties. Reading fetches all four words in one adapter call, extracts each sub-field and
 * selects the matching list item. Writing reads the words again, puts the selected values into
 * them and sends all four back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.ControlMode.Annotations;
using IXDELIA.PriraDex.Business.ControlMode.Enumerations;
using IXDELIA.PriraDex.Business.ControlMode.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;

namespace IXDELIA.PriraDex.Business.ControlMode.Models
{
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This instance provider is used only for the metadata queries in InitializeControlModes.
        /// Parameter loading goes through the static ParametersProvider.GetParameterAsync instead.
        /// </summary>
        private readonly ProviderBase _parametersProvider = new ParametersProvider();
        /// <summary>
        /// Kept so that reads await the one list-building task started by the constructor rather
        /// than starting another.
        /// </summary>
        private readonly Task _listsReady;
        private bool _confimEnabled = true;

        private ObservableCollection<EnumItem> _baudRates;
        private ObservableCollection<EnumItem> _busTypes;
        private ObservableCollection<EnumItem> _controlModes;
        private Motor _motor;
        private Parameter _pn005S1;
        private Parameter _pn006S0;
        private Parameter _pn703S0;
        private Parameter _pn704;
        private EnumItem _selectedBaudRate;
        private EnumItem _selectedBusType;
        private EnumItem _selectedControlMode;
        private bool _showCanOpenSetting;
        private bool _showControlModeSetting;

        public MainPanelModel()
        {
            _listsReady = InitializeControlModes();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<EnumItem> BaudRates
        {
            get { return _baudRates; }
            set
            {
                _baudRates = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<EnumItem> BusTypes
        {
            get { return _busTypes; }
            set
            {
                _busTypes = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<EnumItem> ControlModes
        {
            get { return _controlModes; }
            set
            {
                _controlModes = value;
                OnPropertyChanged();
            }
        }

        public Motor Motor
        {
            // While no motor has been assigned, each get returns a new default Motor without
            // storing it. Motor.AxisNumber in the read and write calls therefore comes from that
            // default until one is set.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn005S1
        {
            get { return _pn005S1; }
            set
            {
                _pn005S1 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn006S0
        {
            get { return _pn006S0; }
            set
            {
                _pn006S0 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn703S0
        {
            get { return _pn703S0; }
            set
            {
                _pn703S0 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn704
        {
            get { return _pn704; }
            set
            {
                _pn704 = value;
                OnPropertyChanged();
            }
        }

        public EnumItem SelectedBaudRate
        {
            get { return _selectedBaudRate; }
            set
            {
                _selectedBaudRate = value;
                OnPropertyChanged();
            }
        }

        public EnumItem SelectedBusType
        {
            get { return _selectedBusType; }
            set
            {
                _selectedBusType = value;
                OnPropertyChanged();
                // Using the BusType values, choosing CanOpen (3) gives ShowCanOpenSetting true and
                // ShowControlModeSetting false, and NoBus (0) gives the reverse. A null selection
                // hides both.
                ShowControlModeSetting = value?.Value == 0;
                ShowCanOpenSetting = value?.Value == 3;
            }
        }

        public EnumItem SelectedControlMode
        {
            get { return _selectedControlMode; }
            set
            {
                _selectedControlMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A read-only pass-through that raises no change notification. It is null when there is no
        /// current device.
        /// </summary>
        public string ServoName => Instances.CurrentDevice?.ServoName;

        public bool ShowCanOpenSetting
        {
            get { return _showCanOpenSetting; }
            set
            {
                _showCanOpenSetting = value;
                OnPropertyChanged();
            }
        }

        public bool ShowControlModeSetting
        {
            get { return _showControlModeSetting; }
            set
            {
                _showControlModeSetting = value;
                OnPropertyChanged();
            }
        }

        public bool ConfimEnabled
        {
            get { return _confimEnabled; }
            set
            {
                _confimEnabled = value;
                OnPropertyChanged();
            }
        }

        public async Task InitializeParametersAsync()
        {
            // Loaded one after another. Parameter 704 is requested without a sub-number because it
            // is later read and written as a whole word.
            Pn005S1 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice.ServoNumber, 5, 1);
            Pn006S0 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice.ServoNumber, 6, 0);
            Pn703S0 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice.ServoNumber, 703, 0);
            Pn704 = await ParametersProvider.GetParameterAsync(Instances.CurrentDevice.ServoNumber, 704);
        }

        public async Task ReadParametersAsync()
        {
            // Waits for the choice lists so that the lookups below search filled collections.
            await _listsReady;
            try
            {
                // A single call reads all four words, and data[0] to data[3] follow the address
                // order given here.
                var data = await Instances.Adapter.ReadAsync(new[]
                {
                    (uint) Pn005S1.Address,
                    (uint) Pn006S0.Address,
                    (uint) Pn703S0.Address,
                    (uint) Pn704.Address
                }, Motor.AxisNumber);

                // A null result becomes an IOException, so it takes the same log-and-rethrow path
                // as an adapter I/O failure. Other exception types are not caught in this method.
                if (data != null)
                {
                    if (Pn005S1.SubNo != null)
                    {
                        try
                        {
                            // GetNumberBit takes the sub-field chosen by SubNo out of the raw
                            // word, using the data type's base. If it throws, the error is logged
                            // and shown as an unsupported control mode, and the read continues
                            // with Pn005S1.Value unchanged.
                            Pn005S1.Value = (int) Methods.GetNumberBit((uint) data[0], (int) Pn005S1.SubNo,
                                Pn005S1.DataType.ToBase());
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "Not supported control mode.");
                            MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotSupportedControlMode,
                                Resources.ControlMode);
                        }
                    }
                    // A parameter without a sub-number keeps its previous value here.
                    if (Pn006S0.SubNo != null)
                        Pn006S0.Value = (int) Methods.GetNumberBit((uint) data[1], (int) Pn006S0.SubNo,
                            Pn006S0.DataType.ToBase());

                    if (Pn703S0.SubNo != null)
                        Pn703S0.Value = (int) Methods.GetNumberBit((uint) data[2], (int) Pn703S0.SubNo,
                            Pn703S0.DataType.ToBase());
                    // Parameter 704 has no sub-field, so the whole word is stored.
                    Pn704.Value = data[3];

                    // Each selection is the list item whose Value equals the parameter value.
                    // FirstOrDefault gives null when the device value is missing from the list,
                    // for example when it lies outside the range the list was built from. Setting
                    // SelectedBusType also updates the two visibility flags.
                    SelectedControlMode = Pn005S1.Value != null
                        ? ControlModes.FirstOrDefault(x => x.Value == Pn005S1.Value.Value)
                        : null;
                    SelectedBusType = Pn006S0.Value != null
                        ? BusTypes.FirstOrDefault(x => x.Value == Pn006S0.Value.Value)
                        : null;
                    SelectedBaudRate = Pn703S0.Value != null
                        ? BaudRates.FirstOrDefault(x => x.Value == Pn703S0.Value.Value)
                        : null;
                }
                else
                {
                    throw new IOException();
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to read parameters.");
                throw;
            }
        }

        public async Task WriteParametersAsync()
        {
            // This requires that a read has already filled the values. Pn704 needs no SubNo
            // because it is written whole. A missing value or sub-number is logged and raised as
            // an IOException before the device is touched.
            if (Pn005S1.Value == null || Pn006S0.Value == null || Pn703S0.Value == null || Pn704.Value == null ||
                Pn005S1.SubNo == null || Pn006S0.SubNo == null || Pn703S0.SubNo == null)
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }

            try
            {
                // The current selections replace the values read earlier, while Pn704 keeps
                // whatever value it already holds.
                Pn005S1.Value = SelectedControlMode.Value;
                Pn006S0.Value = SelectedBusType.Value;
                Pn703S0.Value = SelectedBaudRate.Value;

                var index = new[]
                {
                    (uint) Pn005S1.Address,
                    (uint) Pn006S0.Address,
                    (uint) Pn703S0.Address,
                    (uint) Pn704.Address
                };
                // The words are read again so the new sub-field values are placed into the
                // device's current contents. SetNumberBit works on the copy passed by ref, which
                // is then stored back at the same index.
                var data = await Instances.Adapter.ReadAsync(index, Motor.AxisNumber);
                var parameters = new List<Tuple<uint, int>>();
                // In the default unchecked context, the casts between int and uint keep the bit
                // pattern, so a word with its top bit set round-trips unchanged.
                var temp = (uint) data[0];
                Methods.SetNumberBit(ref temp, (int) Pn005S1.SubNo, (uint) Pn005S1.Value,
                    Pn005S1.DataType.ToBase());
                data[0] = (int) temp;
                temp = (uint) data[1];
                Methods.SetNumberBit(ref temp, (int) Pn006S0.SubNo, (uint) Pn006S0.Value,
                    Pn006S0.DataType.ToBase());
                data[1] = (int) temp;
                temp = (uint) data[2];
                Methods.SetNumberBit(ref temp, (int) Pn703S0.SubNo, (uint) Pn703S0.Value,
                    Pn703S0.DataType.ToBase());
                data[2] = (int) temp;
                data[3] = (int) Pn704.Value;
                // Pairs each address with its final word. All four are sent, even though Pn704 is
                // only copied from the model.
                parameters.AddRange(new[]
                {
                    Tuple.Create((uint) Pn005S1.Address, data[0]),
                    Tuple.Create((uint) Pn006S0.Address, data[1]),
                    Tuple.Create((uint) Pn703S0.Address, data[2]),
                    Tuple.Create((uint) Pn704.Address, data[3])
                });
                await Instances.Adapter.WriteAsync(parameters, Motor.AxisNumber);
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Failed to write parameters.");
                throw;
            }
        }

        /// <summary>
        /// Started from the constructor; ReadParametersAsync awaits it, so the lists are built
        /// before a read uses them and an exception here reaches that caller. The lists can still
        /// be empty when the page first binds.
        /// </summary>
        private async Task InitializeControlModes()
        {
            //一级模式下显示内容
            var allControlModeEnumItems = EnumItem.CreateEnumItems(typeof(Global.Shared.Enumerations.ControlMode));
            // The collection is replaced before any await, so bindings first see an empty list and
            // then each item as it is added.
            ControlModes = new ObservableCollection<EnumItem>();
            var param1 = new Dictionary<string, object>
            {
                {"PrimaryNo", 5},
                {"SubNo", 1}
            };
            // When no metadata row matches, FirstOrDefault leaves pn005S1 null and the list stays
            // empty.
            var pn005S1 =
                (await
                    _parametersProvider.GetItemsAsync<Parameter>(Instances.CurrentDevice.ServoNumber, param1)).FirstOrDefault();
            if (pn005S1 != null)
            {
                var the005S1CustomValueTypes = Methods.GetPn005S1ValueItems(pn005S1.Description);
                // On ETS or EDS devices, the items parsed from the parameter's description are
                // used when there are any. Otherwise, enum members within the parameter's value
                // range are used.
                if (Instances.CurrentDevice.IsETSorEDS && the005S1CustomValueTypes.Count > 0)
                {
                    the005S1CustomValueTypes.ForEach(cm => ControlModes.Add(cm));
                }
                else
                {
                    // The range is inclusive. A value with no matching enum member is skipped.
                    for (var i = pn005S1.MinValue; i <= pn005S1.MaxValue; i++)
                    {
                        var controlModeItem = allControlModeEnumItems.FirstOrDefault(e => e.Value == i);
                        if (controlModeItem != null)
                            ControlModes.Add(controlModeItem);
                    }
                }
            }
            //总线模式下显示的内容
            var allBusTypeEnumItems = EnumItem.CreateEnumItems(typeof(BusType));
            BusTypes = new ObservableCollection<EnumItem>();
            var param2 = new Dictionary<string, object>
            {
                {"PrimaryNo", 6},
                {"SubNo", 0}
            };
            var pn006S0 =
                (await
                    _parametersProvider.GetItemsAsync<Parameter>(Instances.CurrentDevice.ServoNumber, param2)).FirstOrDefault();
            if (pn006S0 != null)
            {
                // EH-series devices build items from the description text, taking each pair's key
                // as Value and its text as Name, tagged as BusType. Other series take BusType
                // members across the parameter's range.
                if (Instances.CurrentDevice.ServoConfiguration.ServoSeries == ServoSeries.EH)
                {
                    Methods.GetPn006S0ValueItems(pn006S0.Description).ForEach(
                        b => BusTypes.Add(new EnumItem(null)
                        {
                            Value = b.Key,
                            Name = b.Value,
                            Type = typeof(BusType)
                        }));
                }
                else
                {
                    for (var i = pn006S0.MinValue; i <= pn006S0.MaxValue; i++)
                    {
                        BusTypes.Add(allBusTypeEnumItems.FirstOrDefault(e => e.Value == i));
                    }
                }
            }
            //通信速率
            var allBaudRateEnumItem = EnumItem.CreateEnumItems(typeof(BaudRate));
            BaudRates = new ObservableCollection<EnumItem>();
            var param3 = new Dictionary<string, object>
            {
                {"PrimaryNo", 703},
                {"SubNo", 0}
            };
            var pn703S0 =
                (await
                    _parametersProvider.GetItemsAsync<Parameter>(Instances.CurrentDevice.ServoNumber, param3)).FirstOrDefault();
            if (pn703S0 != null)
            {
                // For example, with MinValue 0 and MaxValue 5, this adds all six rates, from value
                // 0 labelled "[0] 50Kbps" to value 5 labelled "[5] 1Mbps".
                for (var i = pn703S0.MinValue; i <= pn703S0.MaxValue; i++)
                {
                    BaudRates.Add(allBaudRateEnumItem.FirstOrDefault(e => e.Value == i));
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter raises
        /// PropertyChanged for itself. With no subscribers, the null-conditional invoke does
        /// nothing.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
