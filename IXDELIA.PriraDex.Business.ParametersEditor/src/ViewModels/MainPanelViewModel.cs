/*
 * Wires the editor panel's commands to the operations, owns the panel model, and exposes entry
 * points for reading and writing a chosen subset of parameters. Every visible button runs through
 * a RelayCommand into an operation that shares _cts, _buttonClicked and the model's cache.
 * OnRender clears all state and reloads for the current motor. PreviewClose decides whether
 * closing may continue by comparing the cache with the edit values and offering a save. Dispose
 * detaches the global device and authority event handlers and cancels any running operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.ParametersEditor.Interfaces;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Business.ParametersEditor.Properties;
using IXDELIA.PriraDex.Business.ParametersEditor.Views;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using Microsoft.Win32;
using NLog;

namespace IXDELIA.PriraDex.Business.ParametersEditor.ViewModels
{
    public partial class MainPanelViewModel : IParametersEditorMainPanelViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ProviderBase _provider;
        /// <summary>
        /// Replaced by each Stop call, and null until the first one.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Shared re-entrancy guard for the read, write, write-to-all-axes and reset commands.
        /// </summary>
        private bool _buttonClicked;

        public MainPanelViewModel()
        {
            _provider = new ParametersProvider();
            // ReSharper disable PossibleNullReferenceException
            // ReSharper disable once VirtualMemberCallInConstructor
            ReadAllParametersCommand = new RelayCommand(ReadAllParametersCommand_OnExecute);
            WriteAllParametersCommand = new RelayCommand(WriteAllParametersCommand_OnExecute);
            WriteAllParametersToAllAxesCommand = new RelayCommand(WriteAllParametersToAllAxesCommand_OnExecute);
            ShowDifferenceOnlyPropertyChangedCommand = new RelayCommand(ShowDifferenceOnlyPropertyChangedCommand_OnExecute);
            OpenResetParametersDialogCommand = new RelayCommand(OpenResetParametersDialogCommand_OnExecute);
            ShowSecondaryParametersPropertyChangedCommand = new RelayCommand(ShowSecondaryParametersPropertyChangedCommand_OnExecute);
            StopCommand = new RelayCommand(StopCommand_OnExecute);
            ImportDataFileCommand = new RelayCommand(ImportDataFile);
            SaveDataFileCommand = new RelayCommand(SaveDataFile);
            CheckParametersRangeCommand = new RelayCommand(CheckParametersRange);
            CompareCommand = new RelayCommand(Compare);
            // ReSharper restore PossibleNullReferenceException

            Model = new MainPanelModel();
            // A search keyword change refilters every parameter. The two filter switches refilter
            // through their own commands instead.
            Model.PropertyChanged += Model_PropertyChanged;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SearchKeyword")
            {
                UpdateAllParametersVisibility();
            }
        }

        public int HashCode { get; set; }

        public MainPanelModel Model { get; private set; }

        public ICommand ReadAllParametersCommand { get; }

        public ICommand WriteAllParametersCommand { get; }

        public ICommand WriteAllParametersToAllAxesCommand { get; }

        public ICommand StopCommand { get; }

        public ICommand OpenResetParametersDialogCommand { get; }

        public ICommand CompareCommand { get; }

        public ICommand ShowDifferenceOnlyPropertyChangedCommand { get; }

        public ICommand ShowSecondaryParametersPropertyChangedCommand { get; }

        public ICommand ImportDataFileCommand { get; }

        public ICommand SaveDataFileCommand { get; }

        public ICommand CheckParametersRangeCommand { get; }

        public void OnRender()
        {
            // The motor is captured before Reset clears the parameters, cache and filters, and the
            // panel is then loaded again for that motor.
            var motor = Model.Motor;
            Reset();
            OnLoaded(motor);
        }

        public async Task ReadSelectedParametersAsync(IEnumerable<Parameter> items)
        {
            await ReadParametersAsync(items);
        }

        public async Task WriteSelectedParametersAsync(IEnumerable<Parameter> parameters, bool needWriteParametersToAllAxes = false)
        {
            await WriteParametersAsync(parameters, needWriteParametersToAllAxes);
        }

        /// <summary>
        /// Returning false keeps the window open. A busy operation first needs the user's
        /// confirmation to close.
        /// </summary>
        public bool PreviewClose()
        {
            if (Model.IsBusy)
            {
                if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                    Resources.CloseWindowWhenProcessParameters, Resources.ParametersEditor))
                {
                    return false;
                }
            }

            var changedParameters = new List<Parameter>();
            try
            {
                // check if any parameter has been changed
                foreach (var pc in Model.ParametersCache)
                {
                    foreach (var p in Model.Parameters)
                    {
                        // A top-level parameter counts as changed when its cached value differs
                        // from its current EditValue.
                        if (pc.Keys.Contains(p.Address) && !p.SubNo.HasValue && pc[p.Address] != p.EditValue)
                        {
                            changedParameters.Add(p);
                        }
                    }
                }

                if (changedParameters.Count > 0)
                {
                    _dataHasBeenSaved = false;
                    return SaveParameters();
                }

                // A different number also triggers the save prompt: for example, three top-level
                // edit values against two cache entries means something was added or cleared.
                if (Model.Parameters.Count(p => p.EditValue.HasValue && !p.SubNo.HasValue) != Model.ParametersCache.Count)
                {
                    _dataHasBeenSaved = false;
                    return SaveParameters();
                }
            }
            finally
            {
                // After a save, the cache holds only entries for the parameters found changed in
                // this call. On the count-mismatch path no parameters were collected, so the cache
                // ends up empty.
                if (_dataHasBeenSaved)
                {
                    // refresh cache
                    Model.ParametersCache.Clear();
                    changedParameters.ForEach(p => Model.ParametersCache.Add(new Dictionary<int, int?>() { { p.Address, p.EditValue } }));
                }
            }

            return true;
        }

        public void Dispose()
        {
            Events.ServoConnectedEvent -= Global_ServoConnectedEvent;
            Events.ServoDisConnectedEvent -= Global_ServoDisConnectedEvent;
            Events.UserAuthorityChangedEvent -= Global_UserAuthorityChangedEvent;

            // Cancels any read or write still running.
            Stop();
        }

        private void Reset()
        {
            // Values are cleared on the old parameter objects before they are removed from the
            // list.
            Model.Parameters.ForEach(p => p.ClearValue());
            Model.Parameters.Clear();
            Model.ParametersCache.Clear();
            Model.ShowDifferenceOnly = false;
            Model.ShowSecondaryParameters = true;
            Model.SearchKeyword = string.Empty;
        }

        /// <returns>Return false if cancel saving, otherwise ,true.</returns>
        private bool SaveParameters()
        {
            // Yes saves, unless the data was already saved, and allows closing. No allows closing
            // without saving. Cancel, a null result, returns false.
            var result = MessageBoxHelper.ShowMessageBoxWithYesNoCancelButton(WarningLevel.Warning,
                Resources.AskForSavingDataBeforeClose, Resources.ParametersEditor);
            if (result.HasValue)
            {
                var value = result.Value;
                if (value)
                {
                    if (value == true)
                    {
                        if (!_dataHasBeenSaved)
                        {
                            SaveDataFile();
                        }

                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        private async Task LoadParametersFromDatabaseAsync(ServoNumber servoNumber)
        {
            // A null servo number loads nothing and shows no message.
            if (servoNumber != null)
            {
                if (_provider.CheckIfDataExist(servoNumber))
                {
                    Predicate<Parameter> match;
                    switch (Instances.CurrentAuthority)
                    {
                        case Authority.Primary:
                            match = x =>
                            {
                                // For Primary authority, only parameters whose own Authority is
                                // Primary are loaded.
                                return ((uint)x.Property & uint.MaxValue) == (uint)x.Property && x.Authority == Authority.Primary;
                            }; 
                            break;
                        case Authority.Advanced:
                        case Authority.Factory:
                            match = x => ((uint)x.Property & uint.MaxValue) == (uint)x.Property;
                            break;
                        default:
                            // Any other authority, such as Normal, throws here.
                            throw new ArgumentOutOfRangeException();
                    }

                    var parameters = await _provider.GetItemsAsync<Parameter>(servoNumber, null, match);
                    parameters.Sort();
                    // Parents and children are linked before the list is exposed, because the
                    // read, write and import paths use Parent for sub-parameters.
                    parameters.LinkParentAndChildren();

                    // Handlers are detached from the old parameters and attached to the new ones,
                    // so each parameter has exactly one subscription.
                    Model.Parameters.ForEach(parameter => parameter.PropertyChanged -= Parameter_OnPropertyChanged);
                    Model.Parameters.Clear();
                    parameters.ForEach(Model.Parameters.Add);
                    Model.Parameters.ForEach(parameter => parameter.PropertyChanged += Parameter_OnPropertyChanged);
                }
                else
                {
                    Logger.Error("Cannot find parameters {0} in database.", servoNumber);

                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.UnsupportServoType, Resources.ParametersEditor);
                }
            }
        }

        private void Parameter_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Editing a value refilters only that parameter, using the current filter state.
            if (e.PropertyName == "EditString")
            {
                UpdateParameterVisibility(sender as Parameter);
            }
        }

        private void SetServoAndMotorName()
        {
            Model.ServoName = Instances.CurrentDevice.ServoName;
            // With more than one motor, the display name comes from Motor.ToString(); otherwise it
            // uses Motor.Name.
            var multipleMotor = Instances.CurrentDevice.Motors.Count > 1;
            Model.MotorName = multipleMotor ? Model.Motor?.ToString() : Model.Motor?.Name;
        }
    }
}
