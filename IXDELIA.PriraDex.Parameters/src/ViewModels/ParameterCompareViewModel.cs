/*
 * Drives a side-by-side parameter comparison view with two lists in ModelServo.
 * ParametersFromServo normally holds the connected servo's parameter definitions filled with live
 * values, and ParametersFromEsv holds definitions filled from a saved parameter file; in the
 * two-file mode both lists come from files. Each list is built by LoadParametersFromDatabase from
 * the definition set for a servo number. It is then either read from the device through
 * ReadAllParametersAsync, ReadParametersAsync and ReadParametersAsyncHelper, or filled from a file
 * by one of the two import commands. Rows are then paired purely by index, marked IsDiff when they
 * differ and hidden or shown by display mode, so both lists must come from compatible definitions
 * in the same sorted order. The ConnectEvent subscription made in the constructor is released in
 * OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Utility;

using Microsoft.Win32;

using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;

using Notification = Prism.Interactivity.InteractionRequest.Notification;

using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Utility.Localization;

using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using Prism.Ioc;
using IXDELIA.PriraDex.Models;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    /// <summary>
    /// Adds navigation and document-close hooks to ParameterViewModel. The mode flags below and the
    /// two index-matched lists in ModelServo are the shared state that every command reads and
    /// writes.
    /// </summary>
    public class ParameterCompareViewModel : ParameterViewModel,
        INavigationAware, IDocumentCloseAware
    {
        /// <summary>
        /// Mirror the three compare-mode radio buttons. The import handlers read these backing
        /// fields directly, while the comparison loops read the properties, which return the same
        /// values. The constructor selects mode 1.
        /// </summary>
        private bool _compareMode1Checked;
        private bool _compareMode2Checked;
        private bool _compareMode3Checked;
        /// <summary>
        /// Mirror the two display-mode radio buttons: mode 1 shows every row, and mode 2 hides row
        /// pairs whose compared values are equal.
        /// </summary>
        private bool _displayMode1Checked;
        private bool _displayMode2Checked;
        private bool _displayModeEnable;
        private string _filePath1;
        private string _filePath2;
        /// <summary>
        /// Device whose servo number, name and registers feed the comparison. It is resolved once
        /// in the constructor and replaced by OnConnected when an equal instance reconnects.
        /// </summary>
        IServo _servo;
        private string _servoType;
        /// <summary>
        /// Servo number and name kept from the loaded files. In mode 3 each import handler checks a
        /// newly opened file against the values stored from the other file.
        /// </summary>
        ServoNumber _servoTypeFromEsv1;
        string _servoNameFromEsv1;
        ServoNumber _servoTypeFromEsv2;
        string _servoNameFromEsv2;
        /// <summary>
        /// Backs the device-value column visibility. Its default enum value is Visible, and only
        /// the CompareMode2Checked setter changes it.
        /// </summary>
        Visibility _deviceValueVisible;

        /// <summary>
        /// Takes the servo that is current at construction time, so the view compares against that
        /// device for its whole life unless OnConnected swaps in a reconnected instance.
        /// </summary>
        public ParameterCompareViewModel(IContainerProvider containerProvider) :
            base(containerProvider)
        {
            _servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            TitleKey = "Parameters_ComparePara";
            Icon = XamlEnum.Compare;
            _compareMode1Checked = true;
            _displayMode1Checked = true;
            // Fresh model for this view; its lists are filled later by OnLoadedCommand_OnExecute,
            // the mode command or the import commands.
            ModelServo = new ParameterCompareModel();

            ImportDataFileCommand1 = new RelayCommand(ImportDataFileCommand1_OnExecute);
            ImportDataFileCommand2 = new RelayCommand(ImportDataFileCommand2_OnExecute);
            CompareModeChangedCommand = new RelayCommand(CompareModeChangedCommand_OnExecute); 
            DisplayModeChangedCommand = new RelayCommand(DisplayModeChangedCommand_OnExecute); 
            OnLoadedCommand = new DelegateCommand(OnLoadedCommand_OnExecute);

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
        }

        /// <summary>
        /// Reacts only when the connected servo equals the one this view holds. The event's
        /// instance then replaces the stored reference so later reads go through it, and
        /// SetNoneSonEnabled receives the event arguments.
        /// </summary>
        private void OnConnected(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        public bool CompareMode1Checked
        {
            get { return _compareMode1Checked; }
            set { SetProperty(ref _compareMode1Checked, value); }
        }

        public Visibility DeviceValueVisible
        {
            get { return _deviceValueVisible; }
            set { SetProperty(ref _deviceValueVisible, value); }
        }

        /// <summary>
        /// Selecting mode 2 hides the device-value column and clearing it shows the column again.
        /// The visibility follows the stored value after SetProperty has run.
        /// </summary>
        public bool CompareMode2Checked
        {
            get { return _compareMode2Checked; }
            set
            {
                SetProperty(ref _compareMode2Checked, value);
                DeviceValueVisible = _compareMode2Checked ? Visibility.Hidden : Visibility.Visible;

            }
        }

        public bool CompareMode3Checked
        {
            get { return _compareMode3Checked; }
            set { SetProperty(ref _compareMode3Checked, value); }
        }

        public bool DisplayMode1Checked
        {
            get { return _displayMode1Checked; }
            set { SetProperty(ref _displayMode1Checked, value); }
        }

        public bool DisplayMode2Checked
        {
            get { return _displayMode2Checked; }
            set { SetProperty(ref _displayMode2Checked, value); }
        }

        /// <summary>
        /// Plain property: setting it raises no change notification, unlike the properties around
        /// it.
        /// </summary>
        public string ServoType
        {
            get { return _servoType; }
            set { _servoType = value; }
        }

        /// <summary>
        /// Holds the two index-matched parameter lists plus the busy and progress state.
        /// </summary>
        public ParameterCompareModel ModelServo { get; private set; }

        public ICommand ImportDataFileCommand1 { get; }

        public ICommand ImportDataFileCommand2 { get; }
        public ICommand CompareModeChangedCommand { get; }

        public ICommand OnLoadedCommand { get; }
        public ICommand DisplayModeChangedCommand { get; }

        /// <summary>
        /// Paths of the loaded files; every compare-mode change resets both to null.
        /// </summary>
        public string FilePath1
        {
            get { return _filePath1; }
            set { SetProperty(ref _filePath1, value); }
        }

        public string FilePath2
        {
            get { return _filePath2; }
            set { SetProperty(ref _filePath2, value); }
        }

        public bool DisplayModeEnable
        {
            get { return _displayModeEnable; }
            set { SetProperty(ref _displayModeEnable, value); }
        }

        /// <summary>
        /// Fetches the parameter definitions for servoNumber twice from the data source. One set is
        /// appended to ParametersFromServo when compareModeNumber is 1, the other to
        /// ParametersFromEsv when it is 2, and any other number leaves both lists untouched. It
        /// appends without clearing, so callers clear the target list first. A null servoNumber
        /// does nothing at all. The filtering step always queries the connected device, even when
        /// the definitions are for a file's servo number.
        /// </summary>
        private async Task LoadParametersFromDatabase(ServoNumber servoNumber, int compareModeNumber)
        {
            if (servoNumber != null)
            {
                List<Parameter> parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(servoNumber.ToString(), _servo);
                List<Parameter> parametersCopy = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(servoNumber.ToString(), _servo);
                // Writes 2008 to address 0x2e and then looks for the parameter with PrimaryNo 885.
                // ReadAllParametersAsync and ReadParametersAsync run the same sequence, so all
                // three make the same filtering decision for the same device state.
                await _servo.WriteAsync(0x2e, 2008);
                Parameter parameter = _servo.Parameters.FirstOrDefault(p => p.PrimaryNo == 885);
                if (parameter != null)
                {
                    // Reads two registers starting at that parameter's address and joins them with
                    // CombineTwo16Bits, ints[1] as receiver and ints[0] as argument. When
                    // GetNumberBit(2, 16) of the result is nonzero, every parameter with PrimaryNo
                    // 210 to 214 is dropped from both fetched lists. Without a PrimaryNo 885
                    // parameter nothing is filtered.
                    List<int> ints = (await _servo.ReadRangeAsync((uint)parameter.Address, 2)).ToList();
                    if (((uint)((ushort)ints[1]).CombineTwo16Bits((ushort)ints[0])).GetNumberBit(2, 16) != 0)
                    {
                        parameters.RemoveAll(HVersionOnlyPara);
                        parametersCopy.RemoveAll(HVersionOnlyPara);
                    }
                }
                // Sorting, then linking parents and children, fixes the row order. This is what
                // lets the comparison loops pair row i of one side with row i of the other when
                // both sides come from the same kind of servo number.
                parameters.Sort();
                parameters.LinkParentAndChildren();
                if (compareModeNumber == 1)
                {
                    parameters.ForEach(ModelServo.ParametersFromServo.Add);
                    // Resets every row in the list to visible and not different, including rows
                    // that were already there before this call.
                    ModelServo.ParametersFromServo.ForEach(p => { p.IsVisible = true; p.IsDiff = false; });
                }

                

                parametersCopy.Sort();
                parametersCopy.LinkParentAndChildren();

                if (compareModeNumber == 2)
                {
                    parametersCopy.ForEach(ModelServo.ParametersFromEsv.Add);
                    ModelServo.ParametersFromEsv.ForEach(p => { p.IsVisible = true; p.IsDiff = false; });
                }
            }
        }
        /// <summary>
        /// Predicate for RemoveAll: true for PrimaryNo 210 through 214 inclusive, so 209 and 215
        /// are kept.
        /// </summary>
        private bool HVersionOnlyPara(Parameter obj)
        {
            if (obj.PrimaryNo >= 210 && obj.PrimaryNo <= 214)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Loads a saved parameter file into ParametersFromEsv, the first comparison side, after
        /// checking that it is compatible. It then recomputes difference flags and visibility
        /// against ParametersFromServo. As an async void command handler it handles its own
        /// exceptions: parse failures raise an invalid-file notification, and the rest are only
        /// logged.
        /// </summary>
        private async void ImportDataFileCommand1_OnExecute()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Parameters Data Files|*.esvpa|Bin Data Files|*.bin|All Files|*.*";

            // Cancelling the dialog leaves all state unchanged.
            if (dialog.ShowDialog() == true)
            {
                var path = dialog.FileName;
                try
                {
                    // GetSaveParameters comes from the base view model. The catch blocks below
                    // treat InvalidOperationException, which XmlSerializer raises for malformed
                    // XML, and JsonReaderException as an unreadable file.
                    SavedParameters savedParameters = GetSaveParameters(path);  

                    var serverNumber = _servo.ServoNumber;

                    var data0 = savedParameters.ServoNumber;
                    _servoTypeFromEsv1 = savedParameters.ServoNumber;
                    // In modes 1 and 2 the file must match the connected servo: same Series, same
                    // SubSeries, same ParametersVersion, and either both names contain "AEA" or
                    // neither does. The first mismatch raises a notification and returns before
                    // either list is touched.
                    if (_compareMode1Checked || _compareMode2Checked)
                    {
                        if (serverNumber.Series != data0.Series)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (serverNumber.SubSeries != data0.SubSeries)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (serverNumber.ParametersVersion != data0.ParametersVersion || (savedParameters.ServoName.Contains("AEA") != _servo.Name.Contains("AEA")))
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentVersionWarningTip")
                            });
                            return;
                        }
                    }
                    // In mode 3, a non-empty ParametersFromServo means the second file is already
                    // loaded. The same four checks then run against the servo number and name
                    // stored from that file instead of the device. With no second file yet, the
                    // first file is accepted without checks.
                    if (_compareMode3Checked && ModelServo.ParametersFromServo.Count > 0)
                    {
                        if (_servoTypeFromEsv1.Series != _servoTypeFromEsv2.Series)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (_servoTypeFromEsv1.SubSeries != _servoTypeFromEsv2.SubSeries)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (_servoTypeFromEsv1.ParametersVersion != _servoTypeFromEsv2.ParametersVersion || (savedParameters.ServoName.Contains("AEA") != _servoNameFromEsv2.Contains("AEA")))
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentVersionWarningTip")
                            });
                            return;
                        }
                    }

                    _servoNameFromEsv1 = savedParameters.ServoName;
                    // Clears difference marks on the side being kept. The side being replaced gets
                    // fresh rows with IsDiff false from LoadParametersFromDatabase.
                    ModelServo.ParametersFromServo.ForEach(p => p.IsDiff = false);

                    FilePath1 = path;
                    // Cleared first because LoadParametersFromDatabase appends. The definitions
                    // come from the file's servo number, not the device's.
                    ModelServo.ParametersFromEsv.Clear();
                    await LoadParametersFromDatabase(savedParameters.ServoNumber, 2);

                    // Only top-level rows (SubNo null) take a saved value, matched by Address;
                    // rows without a saved value keep what the definition gave them. A matched
                    // value is turned into text with ConvertNumberToReadableString, using the
                    // row's data-type base and child count. It is then parsed back through
                    // EditValue into Value, and an ArgumentOutOfRangeException marks the row
                    // HasError instead of aborting the import.
                    foreach (var para in ModelServo.ParametersFromEsv)
                    {
                        if (para.SubNo == null)
                        {
                            var value = savedParameters.ParameterValues.Find(x => x.Address == para.Address);
                            if (value != null)
                            {
                                para.EditString = ((long?)value.Value).ConvertNumberToReadableString(para.DataType.ToBase(), para.Children.Count);
                                try
                                {
                                    para.Value = para.EditValue;
                                }
                                catch(System.ArgumentOutOfRangeException)
                                {
                                    para.HasError = true;
                                }
                            }
                        }
                    }
                    // Differences are computed only when both sides have rows. Modes 1 and 3
                    // compare the EditString of row i on each side; mode 2 compares the servo-side
                    // EditValue with the other side's DefaultValue. A difference marks both rows,
                    // and nothing in this step clears a mark.
                    if (ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0 &&
                        ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0)
                    {
                        if (CompareMode1Checked || CompareMode3Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditString != ModelServo.ParametersFromEsv[i].EditString)
                                {
                                    ModelServo.ParametersFromServo[i].IsDiff = true;
                                    ModelServo.ParametersFromEsv[i].IsDiff = true;
                                }
                            }
                        }

                        if (CompareMode2Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditValue != ModelServo.ParametersFromEsv[i].DefaultValue)
                                {
                                    ModelServo.ParametersFromServo[i].IsDiff = true;
                                    ModelServo.ParametersFromEsv[i].IsDiff = true;
                                }
                            }
                        }
                    }

                    // Display mode 1 makes every row visible on both sides, indexed by the
                    // servo-side count.
                    if (DisplayMode1Checked)
                    {
                        for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                        {
                            ModelServo.ParametersFromServo[i].IsVisible = true;
                            ModelServo.ParametersFromEsv[i].IsVisible = true;
                        }
                    }

                    // Display mode 2 applies the same equality test as the selected compare mode.
                    // It sets visibility both ways, so a previously hidden pair reappears when it
                    // now differs.
                    if (DisplayMode2Checked)
                    {
                        if (CompareMode1Checked || CompareMode3Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditString == ModelServo.ParametersFromEsv[i].EditString)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                                else
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = true;
                                    ModelServo.ParametersFromEsv[i].IsVisible = true;
                                }
                            }
                        }

                        if (CompareMode2Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditValue == ModelServo.ParametersFromEsv[i].DefaultValue)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                                else
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = true;
                                    ModelServo.ParametersFromEsv[i].IsVisible = true;
                                }
                            }
                        }
                    }
                 
                }

                catch (InvalidOperationException ex)
                {
                    _logger.Error(ex, "Failed to deserialize xml file to object.");
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidParametersDataFile")
                    });
                }
                catch (JsonReaderException jex)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidParametersDataFile")
                    });

                    _logger.Error(jex, "Failed to deserialize xml file to object.");
                }
                catch (TaskCanceledException tex)
                {
                    // Cancellation is only logged; the user gets no notification.
                    _logger.Error(tex, tex.Message);
                }
                catch (Exception ex)
                {
                    // Any other exception type, including one from the device write or read inside
                    // LoadParametersFromDatabase, is logged without telling the user.
                    _logger.Error(ex, "Failed to load parameters from xml file.");
                }
            }
        }

        /// <summary>
        /// Mirror of ImportDataFileCommand1_OnExecute for the second side: the file's rows replace
        /// ParametersFromServo and its path goes to FilePath2. Compatibility is checked only in
        /// mode 3 once a first file is loaded, against the first file's stored servo number and
        /// name. In modes 1 and 2 no check is made, and the device-side list is replaced by the
        /// file's values.
        /// </summary>
        private async void ImportDataFileCommand2_OnExecute()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Parameters Data Files|*.esvpa|Bin Data Files|*.bin|All Files|*.*";

            if (dialog.ShowDialog() == true)
            {
                var path = dialog.FileName;
                try
                {
                    SavedParameters savedParameters = GetSaveParameters(path);
                    _servoTypeFromEsv2 = savedParameters.ServoNumber;

                    if (_compareMode3Checked && ModelServo.ParametersFromEsv.Count > 0)
                    {
                        if (_servoTypeFromEsv1.Series != _servoTypeFromEsv2.Series)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (_servoTypeFromEsv1.SubSeries != _servoTypeFromEsv2.SubSeries)
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentSeriesWarningTip")
                            });
                            return;
                        }

                        if (_servoTypeFromEsv1.ParametersVersion != _servoTypeFromEsv2.ParametersVersion || (_servoNameFromEsv1.Contains("AEA") != savedParameters.ServoName.Contains("AEA")))
                        {
                            _interactionRequest.Raise(new Notification
                            {
                                Title = _localizationManager.GetString(TitleKey),
                                Content = _localizationManager.GetString("DifferentVersionWarningTip")
                            });
                            return;
                        }
                    }

                    // Stored for the mode 3 check in ImportDataFileCommand1_OnExecute, which
                    // compares the first file's name against it.
                    _servoNameFromEsv2 = savedParameters.ServoName;
                    ModelServo.ParametersFromEsv.ForEach(p => p.IsDiff = false);

                    FilePath2 = path;
                    // Cleared first because LoadParametersFromDatabase appends; compareModeNumber
                    // 1 makes it fill this list.
                    ModelServo.ParametersFromServo.Clear();
                    await LoadParametersFromDatabase(savedParameters.ServoNumber, 1);

                    foreach (var para in ModelServo.ParametersFromServo)
                    {
                        if (para.SubNo == null)
                        {
                            var value = savedParameters.ParameterValues.Find(x => x.Address == para.Address);
                            if (value != null)
                            {
                                para.EditString = ((long?)value.Value).ConvertNumberToReadableString(para.DataType.ToBase(), para.Children.Count);
                                try
                                {
                                    para.Value = para.EditValue;
                                }
                                catch(System.ArgumentOutOfRangeException)
                                {
                                    para.HasError = true;
                                }
                            }
                        }
                    }
                    // Same difference rules as the first import: modes 1 and 3 compare EditString,
                    // and mode 2 compares this side's EditValue with the first side's
                    // DefaultValue.
                    if (ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0 &&
                        ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0)
                    {
                        if (CompareMode1Checked || CompareMode3Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditString != ModelServo.ParametersFromEsv[i].EditString)
                                {
                                    ModelServo.ParametersFromServo[i].IsDiff = true;
                                    ModelServo.ParametersFromEsv[i].IsDiff = true;
                                }
                            }
                        }
                        if (CompareMode2Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditValue != ModelServo.ParametersFromEsv[i].DefaultValue)
                                {
                                    ModelServo.ParametersFromServo[i].IsDiff = true;
                                    ModelServo.ParametersFromEsv[i].IsDiff = true;
                                }
                            }
                        }
                    }

                    if (DisplayMode1Checked)
                    {
                        for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                        {
                            ModelServo.ParametersFromServo[i].IsVisible = true;
                            ModelServo.ParametersFromEsv[i].IsVisible = true;
                        }
                    }

                    // Same hide-equal, show-unequal pass as the first import, using the current
                    // compare mode.
                    if (DisplayMode2Checked)
                    {
                        if (CompareMode1Checked || CompareMode3Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditString == ModelServo.ParametersFromEsv[i].EditString)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                                else
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = true;
                                    ModelServo.ParametersFromEsv[i].IsVisible = true;
                                }
                            }
                        }

                        if (CompareMode2Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditValue == ModelServo.ParametersFromEsv[i].DefaultValue)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                                else
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = true;
                                    ModelServo.ParametersFromEsv[i].IsVisible = true;
                                }
                            }
                        }
                    }
                     
                }

                catch (InvalidOperationException ex)
                {
                    _logger.Error(ex, "Failed to deserialize xml file to object.");
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidParametersDataFile")
                    });
                }
                catch (JsonReaderException jex)
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidParametersDataFile")
                    });

                    _logger.Error(jex, "Failed to deserialize xml file to object.");
                }
                catch (TaskCanceledException tex)
                {
                    _logger.Error(tex, tex.Message);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Failed to load parameters from xml file.");
                }
            }
        }

        /// <summary>
        /// The argument arrives as an object and goes through Convert.ToInt32, so a boxed int or a
        /// string such as "2" both work, and null becomes 0. Values 0 and 1 both discard loaded
        /// files and reload the connected servo's definitions and live values into
        /// ParametersFromServo. Value 2 clears both lists and paths and waits for two imports, and
        /// any other value does nothing.
        /// </summary>
        private async void CompareModeChangedCommand_OnExecute(object para)
        {
            var compareModeNumber = Convert.ToInt32(para);
            switch (compareModeNumber)
            {
                case 0:
                    ModelServo.ParametersFromEsv.Clear();
                    FilePath1 = null;
                    FilePath2 = null;
                    ModelServo.ParametersFromServo.Clear();
                    // Definitions come first because ReadAllParametersAsync reads into the rows
                    // that LoadParametersFromDatabase has just added.
                    await LoadParametersFromDatabase(_servo.ServoNumber,1);
                    await ReadAllParametersAsync();
                    break;
                case 1:
                    ModelServo.ParametersFromEsv.Clear();
                    FilePath1 = null;
                    FilePath2 = null;
                    ModelServo.ParametersFromServo.Clear();
                    await LoadParametersFromDatabase(_servo.ServoNumber,1);
                    await ReadAllParametersAsync();
                    break;
                // Leaves ParametersFromServo empty, which the mode 3 checks in the import handlers
                // treat as no second file loaded yet.
                case 2:
                    ModelServo.ParametersFromEsv.Clear();
                    FilePath1 = null;
                    FilePath2 = null;
                    ModelServo.ParametersFromServo.Clear();
                    break;
            }
        }

        /// <summary>
        /// The base-class _loaded flag makes the initial definition load and device read run at
        /// most once per view instance.
        /// </summary>
        private async void OnLoadedCommand_OnExecute()
        {
            if (_loaded)
                return;

            _loaded = true;
            await LoadParametersFromDatabase(_servo.ServoNumber, 1);
            await ReadAllParametersAsync();
        }

        /// <summary>
        /// Value 0 shows every row. Value 1 hides pairs that compare equal under the current
        /// compare mode but never re-shows rows, which is enough when coming from 0, where every
        /// row is visible. Both values need rows on each side; otherwise nothing changes. For
        /// example, in mode 1 a pair with EditString "10" and "10" is hidden, while "10" and "12"
        /// stays as it was.
        /// </summary>
        private void DisplayModeChangedCommand_OnExecute(object para)
        {
            var compareModeNumber = Convert.ToInt32(para);
            switch (compareModeNumber)
            {
                case 0:
                    if (ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0)
                    {
                        for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                        {
                            ModelServo.ParametersFromServo[i].IsVisible = true;
                            ModelServo.ParametersFromEsv[i].IsVisible = true;
                        }
                    }
                    break;
                case 1:
                    if (ModelServo.ParametersFromServo.Count > 0 && ModelServo.ParametersFromEsv.Count > 0)
                    {
                        if (CompareMode1Checked || CompareMode3Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditString == ModelServo.ParametersFromEsv[i].EditString)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                            }
                        }
                        if (CompareMode2Checked)
                        {
                            for (var i = 0; i < ModelServo.ParametersFromServo.Count; i++)
                            {
                                if (ModelServo.ParametersFromServo[i].EditValue == ModelServo.ParametersFromEsv[i].DefaultValue)
                                {
                                    ModelServo.ParametersFromServo[i].IsVisible = false;
                                    ModelServo.ParametersFromEsv[i].IsVisible = false;
                                }
                            }
                        }
                    }

                    break;
            }
        }
        /// <summary>
        /// Reads live values into ParametersFromServo, first dropping the PrimaryNo 210 to 214 rows
        /// when the device check calls for it. The kept rows are put back by clearing the
        /// collection and re-adding the same objects, so ModelServo keeps the same collection
        /// instance.
        /// </summary>
        private async Task ReadAllParametersAsync()
        {
            await _servo.WriteAsync(0x2e, 2008);
            Parameter parameter = _servo.Parameters.FirstOrDefault(p => p.PrimaryNo == 885);
            if (parameter != null)
            {
                List<int> ints = (await _servo.ReadRangeAsync((uint)parameter.Address, 2)).ToList();
                if (((uint)((ushort)ints[1]).CombineTwo16Bits((ushort)ints[0])).GetNumberBit(2, 16) != 0)
                {
                    var filtered = ModelServo.ParametersFromServo.ToList();
                    filtered.RemoveAll(HVersionOnlyPara);
                    ModelServo.ParametersFromServo.Clear();
                    foreach (var item in filtered)
                    {
                        ModelServo.ParametersFromServo.Add(item);
                    }
                }
            }

            // Read parameters list 
            await ReadParametersAsync(ModelServo.ParametersFromServo);

            //判断如果有读取失败则提示
            if (ModelServo.ParametersFromServo.Any(p => p.HasError))
            {
                // Reported once after the whole read, based on the HasError flags set by
                // ReadParametersAsyncHelper.
                _logger.Error("Failed to read some parameters.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToReadSomeParameters")
                });
            }
        }
        /// <summary>
        /// Shows the busy indicator, repeats the device check on a local list, then reads through
        /// ReadParametersAsyncHelper. The filter only changes which rows are read and never edits
        /// the caller's collection. A list argument is used as it is; any other sequence is first
        /// copied with ToList.
        /// </summary>
        private async Task ReadParametersAsync(IEnumerable<Parameter> parameters)
        {
            ModelServo.BusyIndicatorHeader = _localizationManager.GetString("UploadingTip");
            ModelServo.IsBusy = true;
            var parameterList = parameters is IList<Parameter> ? (IList<Parameter>)parameters : parameters.ToList();
            await _servo.WriteAsync(0x2e, 2008);//切换本体
            Parameter parameter = _servo.Parameters.FirstOrDefault(p => p.PrimaryNo == 885);
            if (parameter != null)
            {
                List<int> ints = (await _servo.ReadRangeAsync((uint)parameter.Address, 2)).ToList();
                if (((uint)((ushort)ints[1]).CombineTwo16Bits((ushort)ints[0])).GetNumberBit(2, 16) != 0)
                {
                    var filtered = parameterList.ToList();
                    filtered.RemoveAll(HVersionOnlyPara);
                    parameterList = filtered;
                }
            }


            // TimeoutException is swallowed because ReadParametersAsyncHelper has already notified
            // the user, marked the unread rows and cleared IsBusy before rethrowing it. For other
            // exceptions, such as the NotSupportedException for an unknown servo type, a
            // notification appears only when the servo status is neither Searched nor Ready.
            try
            {
                await ReadParametersAsyncHelper(parameterList);
            }
            catch (TimeoutException)
            {
            }
            catch (Exception ex)
            {
                if (_servo != null && (_servo.Status != ServoStatus.Searched
                    && _servo.Status != ServoStatus.Ready))//空闲和就绪可以读写
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = "Read paramer(s) failed: " + ex.Message
                    });
                }
            }
        }

        /// <summary>
        /// Clears every row's value, groups row addresses into packets with Packet.Compress, reads
        /// each packet as one range and gives the values back to rows by address. USB servos call
        /// Compress with the arguments 2 and 5 and serial servos the default overload; any other
        /// servo type throws NotSupportedException. The outer finally clears IsBusy whichever way
        /// the method ends.
        /// </summary>
        private async Task ReadParametersAsyncHelper(IEnumerable<Parameter> parameters)
        {
            List<Parameter> parametersList = parameters.ToList();
            try
            {
                foreach (var para in parametersList)
                {
                    para.ClearValue();
                }
                List<Packet> packets;
                if (_servo is USBServo)
                {
                    packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, 0)), 2, 5).ToList();
                }
                else if (_servo is SerialServo)
                {
                    packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, 0))).ToList();
                }
                else
                {
                    throw new NotSupportedException();
                }

                // Progress is reported in the finally after each packet, as i divided by the
                // packet count: with 4 packets the values are 0, 0.25, 0.5 and 0.75.
                for (int i = 0; i < packets.Count; i++)
                {
                    Packet packet = packets[i];
                    try
                    {
                        int[] dataRead;
                        try
                        {
                            // Covers the packet's own address plus each neighbor. A USB servo
                            // returns each value as two 16-bit words, so a packet with 3 neighbors
                            // reads 4 words over serial and 8 over USB.
                            uint lenth = (uint)(packet.Neighbors.Count + 1);
                            if (_servo is USBServo)
                            {
                                lenth *= 2;
                            }
                            IEnumerable<int> dataReadT;
                            // Multi-axis servos read through MultiAxisProvider for CurAxis; others
                            // read directly from the servo.
                            if (_servo.SupportMultiAxies)
                            {
                                dataReadT = await _servo.MultiAxisProvider.ReadRangeAsync(packet.Address, lenth, CurAxis);
                            }
                            else
                            {
                                dataReadT = await _servo.ReadRangeAsync(packet.Address, lenth);
                            }

                            dataRead = dataReadT.ToArray();
                        }
                        catch (Exception ex)
                        {
                            // A read failing with an inner TimeoutException ends the whole upload.
                            // The busy indicator is dropped and the user is told once. Every row
                            // whose address is in this or any later packet is marked HasError, and
                            // the inner exception is rethrown for ReadParametersAsync. Any other
                            // read failure marks only this packet's rows and moves on to the next
                            // packet.
                            if (ex.InnerException is TimeoutException)
                            {
                                ModelServo.IsBusy = false;
                                _interactionRequest.Raise(new Notification
                                {
                                    Title = _localizationManager.GetString(TitleKey),
                                    Content = _localizationManager.GetString("FailedToReadParameters")
                                });
                                for (var j = i; j < packets.Count; j++)
                                {
                                    var pendingPacket = packets[j];
                                    parametersList.Where(p => p.Address == pendingPacket.Address).ForEach(p => p.HasError = true);
                                    pendingPacket.Neighbors.ForEach(n => parametersList.Where(p => p.Address == n.Address).ForEach(p => p.HasError = true));
                                }
                                _logger.Error(ex, "Time out while reading paramters.");
                                throw ex.InnerException;
                            }
                            else
                            {
                                List<uint> errorAddresses = new List<uint>();
                                errorAddresses.Add(packet.Address);
                                packet.Neighbors.ForEach(n => errorAddresses.Add(n.Address));
                                errorAddresses.ForEach(a => parametersList.Where(p => p.Address == a).ForEach(p => p.HasError = true));
                            }
                            // continue still runs the finally below, so progress advances past a
                            // failed packet.
                            continue;
                        }

                        List<int> packValues = new List<int>();
                        // USB words are paired as (dataRead[j-1], dataRead[j]) for odd j and
                        // joined by CombineTwo16Bits with dataRead[j] as the receiver, so 8 words
                        // become 4 values. Serial reads give one value per word.
                        if (_servo is USBServo)
                        {
                            for (int j = 1; j < dataRead.Length; j += 2)
                            {
                                var va = ((ushort)dataRead[j]).CombineTwo16Bits((ushort)dataRead[j - 1]);
                                packValues.Add(va);
                            }
                        }
                        else
                        {
                            dataRead.ForEach(v => packValues.Add(v));
                        }

                        // The first value belongs to the packet's own address, and value k+1
                        // belongs to neighbor k, matching the read order.
                        packet.Value = packValues[0];
                        for (int j = 0; j < packet.Neighbors.Count; j++)
                        {
                            packet.Neighbors[j].Value = packValues[j + 1];
                        }

                        // A top-level row at the address takes the value directly. Otherwise the
                        // address belongs to a child row, and the whole value is written to its
                        // parent. An out-of-range value marks the receiving row HasError instead
                        // of stopping the loop.
                        var parameter =
                            parametersList.Find(x => x.SubNo == null && x.Address == packet.Address);
                        if (parameter != null)
                        {
                            try
                            {
                                parameter.Value = packet.Value;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                parameter.HasError = true;
                            }
                        }
                        else
                        {
                            parameter = parametersList.Find(x => x.Address == packet.Address);
                            Parameter parent = parameter.Parent as Parameter;
                            if (parent != null)
                            {
                                try
                                {
                                    parent.Value = packet.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    parent.HasError = true;
                                }
                            }
                        }
                        // Neighbors follow the same rule as the packet's own address: top-level
                        // row first, otherwise the child row's parent.
                        foreach (var neighbor in packet.Neighbors)
                        {
                            parameter =
                                parametersList.Find(
                                    x => x.SubNo == null && x.Address == neighbor.Address);
                            if (parameter != null)
                            {
                                try
                                {
                                    parameter.Value = neighbor.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    parameter.HasError = true;
                                }
                            }
                            else
                            {
                                parameter = parametersList.Find(x => x.Address == neighbor.Address);
                                Parameter parent = parameter.Parent as Parameter;
                                if (parent != null)
                                {
                                    try
                                    {
                                        parent.Value = neighbor.Value;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        parent.HasError = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (ArgumentOutOfRangeException ex)
                    {
                        // ArgumentOutOfRangeException and IOException raised while unpacking are
                        // only logged, and the loop moves on to the next packet. Other exception
                        // types leave the loop and reach ReadParametersAsync.
                        _logger.Error(ex, "Servo value is illegal.");
                    }
                    catch (System.IO.IOException ex)
                    {
                        _logger.Error(ex, "Failed to read parameters.");
                    }
                    finally
                    {
                        ReportProgress((double)i / packets.Count);
                    }
                }
            }
            finally
            {
                ModelServo.IsBusy = false;
            }
        }
        #region Help Methods

        /// <summary>
        /// Stores the fraction on ModelServo for the busy indicator.
        /// </summary>
        private void ReportProgress(double value)
        {
            ModelServo.ProgressValue = value;
        }

        #endregion

        /// <summary>
        /// Releases the connect and localization subscriptions so the closed view stops handling
        /// those events, and returns true so the document may close.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
    }

}
