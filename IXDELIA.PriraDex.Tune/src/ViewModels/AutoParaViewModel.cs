/*
 * Shows and edits a servo's automatic tuning settings in a popup: a tuning mode, an on/off flag, a
 * response type and a rigidity value. When the view loads, OnLoadedCommand_OnExecute reads each
 * setting and assigns it to the bound properties. It reads from the servo directly, or from the
 * current axis through MultiAxisProvider on multi-axis servos. Those property setters call the
 * Toggle methods and OnRigidityChanged, which write changes straight back to the device, so each
 * later edit is sent at once. A ConnectEvent subscription keeps Enabled in step with the
 * connection until OnClosing removes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using IXDELIA.Controls.Primitives;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Mutex;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;

namespace IXDELIA.PriraDex.Tune.ViewModels;

public class AutoParaViewModel : PopupViewModelBase, IPopupCloseAware, IPopupCloseRequest
{
    #region private members

    private IServo _servo;

    private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

    private readonly IContainerProvider _containerProvider;
    private readonly ILocalizationManager _localizationManager;
    private readonly IEventAggregator _eventAggregator;

    public event EventHandler CloseRequested;
    private readonly NLog.Logger _logger;

    private bool _loaded;
    private bool _isDetecting;
    private Parameter _pn101;
    private int _autoRes;

    private double _rigidityValue;
    /// <summary>
    /// The initializer sets the field, not the property, so this starting value of 1 is not written
    /// to the servo; the value loaded from the device replaces it.
    /// </summary>
    private int _selectedModeIndex = 1;
    private IList<TooltipItem<int>> _modes;
    private int _selectedResponseTypeIndex;
    private int _selectedMotor;
    private bool _supportMultiAxies;
    private IList<TooltipItem<int>> _responseTypes;

    #endregion

    #region public members

    public string TitleKey { get; protected set; }

    public Parameter Pn101
    {
        get
        {
            return _pn101;
        }
        set
        {
            SetProperty(ref _pn101, value);
        }
    }

    public int AutoRes
    {
        get { return _autoRes; }
        // Also notifies AutoResBool, because that property reads the same field and would
        // otherwise show a stale value.
        set
        {
            if (SetProperty(ref _autoRes, value))
            {
                RaisePropertyChanged("AutoResBool");
            }
        }
    }

    public bool AutoResBool
    {
        get { return _autoRes == 1; }
        // Maps true to 1 and false to 0 in the shared field and notifies under the AutoResBool
        // name only; sending the value to the servo is done by ToggleAutoResCommand, not here.
        set
        {
            SetProperty(ref _autoRes, value ? 1 : 0, "AutoResBool");
        }
    }

    public double RigidityValue
    {
        get
        {
            return _rigidityValue;
        }
        // OnRigidityChanged runs on every assignment, even when SetProperty finds the value
        // unchanged, so each set writes 698 and 699 to the servo.
        set
        {
            SetProperty(ref _rigidityValue, value);
            OnRigidityChanged(value);
        }
    }

    public IInteractionRequest InteractionRequest
    {
        get { return _interactionRequest; }
    }

    public int SelectedModeIndex
    {
        get { return _selectedModeIndex; }
        set
        {
            if (SetProperty(ref _selectedModeIndex, value))
                ToggleSelectedMode();
        }
    }

    public IList<TooltipItem<int>> Modes
    {
        get { return _modes; }
        set { SetProperty(ref _modes, value); }
    }

    public int SelectedResponseTypeIndex
    {
        get { return _selectedResponseTypeIndex; }
        set
        {
            if (SetProperty(ref _selectedResponseTypeIndex, value))
                ToggleSelectedResponseType();
        }
    }

    public int SelectedMotor
    {
        get
        {
            return _selectedMotor;
        }
        set
        {
            SetProperty(ref _selectedMotor, value);
        }
    }
    
    public bool SupportMultiAxies
    {
        get
        {
            return _supportMultiAxies;
        }
        set
        {
            SetProperty(ref _supportMultiAxies, value);
        }
    }

    public IAxis CurAxis { get; set; }
    
    public IList<string> Motors { get; } = new List<string>();
    
    /// <summary>
    /// Picks the axis of the first motor marked Selected when the servo has several motors, or the
    /// only motor's axis when it has one. If no motor is selected, or the servo is null or has no
    /// motors, CurAxis keeps its previous value, and that value is returned.
    /// </summary>
    private IAxis GetCurAxis()
    {
        if (_servo != null && _servo.Motors.Count() > 1)
        {
            IMotor selectedMotor = _servo.Motors.FirstOrDefault(s => s.Selected);
            if (selectedMotor != null)
            {
                CurAxis = selectedMotor.AxisInfo;
            }
        }
        else if (_servo != null && _servo.Motors.Count() == 1)
        {
            CurAxis = _servo.Motors.First().AxisInfo;
        }
        return CurAxis;
    }

    public IList<TooltipItem<int>> ResponseTypes
    {
        get { return _responseTypes; }
        set { SetProperty(ref _responseTypes, value); }
    }

    #endregion

    #region commands

    public DelegateCommand AutoDetectCommand { get; }

    public ICommand ToggleAutoResCommand { get; }

    public ICommand OnLoadedCommand { get; }

    public ICommand AddCommand { get; }

    public ICommand SubtractCommand { get; }

    #endregion

    #region constructors

    public AutoParaViewModel(IContainerProvider containerProvider)
    {
        _containerProvider = containerProvider;
        _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
        _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
        _eventAggregator = _containerProvider.Resolve<IEventAggregator>();
        _logger = containerProvider.Resolve<NLog.Logger>();
        TitleKey = "Tuning_OnlinePara_Auto_Title";
        // Produces the localized title joined to the servo name by an underscore, for example
        // "<title>_<servo name>".
        Title = _localizationManager.GetString("Tuning_OnlinePara_Auto_Title") + "_" + _servo.Name;

        // Item holds the value read from and written to 5149, while SelectedModeIndex stores the
        // position in this list: device value 2 is index 0 and 3 is index 1.
        _modes = new List<TooltipItem<int>>
        {
            new TooltipItem<int>(2, "Mode1", _localizationManager.GetString("Tuning_OnlinePara_Auto_Mode1")),
            new TooltipItem<int>(3, "Mode2", _localizationManager.GetString("Tuning_OnlinePara_Auto_Mode2"))
        };

        // Here Item equals the list position, which is why the index itself is read from and
        // written to 5150 without a lookup.
        _responseTypes = new List<TooltipItem<int>>
        {
            new TooltipItem<int>(0, _localizationManager.GetString("Tuning_OnlinePara_Auto_StandardMode"), _localizationManager.GetString("Tuning_OnlinePara_Auto_StandardMode_Tooltip")),
            new TooltipItem<int>(1, _localizationManager.GetString("Tuning_OnlinePara_Auto_StableMode"), _localizationManager.GetString("Tuning_OnlinePara_Auto_StableMode_Tooltip")),
        };

        AutoDetectCommand = new DelegateCommand(AutoDetect);
        ToggleAutoResCommand = new DelegateCommand<bool?>(ToggleAutoRes);
        OnLoadedCommand = new DelegateCommand(OnLoadedCommand_OnExecute);
        AddCommand = new DelegateCommand<double?>(OnAddRigidity);
        SubtractCommand = new DelegateCommand<double?>(OnSubtractRigidity);

        // Kept until OnClosing unsubscribes; OnConnect reacts only to events for this popup's
        // servo.
        _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        _supportMultiAxies = _servo.SupportMultiAxies;
        CurAxis = GetCurAxis();
        // Motors holds only this one axis name, whatever the number of motors on the servo.
        Motors.Add(CurAxis.Name);
    }

    /// <summary>
    /// Decreases RigidityValue by 1 only when the command parameter is above 0; a null parameter
    /// compares false and does nothing. The RigidityValue setter then writes the new value to the
    /// servo.
    /// </summary>
    private async void OnSubtractRigidity(double? param)
    {
        if (param > 0)
        {
            RigidityValue -= 1;
        }
    }

    /// <summary>
    /// Increases RigidityValue by 1 only when the parameter is below 500; a null parameter again
    /// does nothing.
    /// </summary>
    private async void OnAddRigidity(double? param)
    {
        if (param < 500)
        {
            RigidityValue += 1;
        }
    }

    /// <summary>
    /// Enabled follows the result of a connect attempt, but only for the servo this popup was
    /// opened for.
    /// </summary>
    private void OnConnect(ConnectEventArgs args)
    {
        if (args.ConnectedServo.Equals(_servo))
            Enabled = args.Successful ? true : false;
    }

    /// <summary>
    /// Runs once per instance because _loaded blocks repeated Loaded events. Pn101 is looked up
    /// before the status check, and First throws if the servo has no parameter 101 without a sub
    /// number.
    /// </summary>
    private async void OnLoadedCommand_OnExecute()
    {
        if (_loaded) return;
        _loaded = true;
        Pn101 = _servo.Parameters.First(a => a.PrimaryNo == 101 && a.SubNo == null);
        // Reading is skipped while the servo is disconnected or unsupported, which leaves the
        // defaults in place.
        if (_servo != null && _servo.Status != ServoStatus.Disconnected && _servo.Status != ServoStatus.Unsupported)
        {
            CurAxis = GetCurAxis();
            // On multi-axis servos each read goes through MultiAxisProvider with the current axis;
            // otherwise it goes to the servo directly. Every write method below uses the same
            // split.
            int tuningMode = _servo.SupportMultiAxies ? await _servo.MultiAxisProvider.ReadAsync(5149, CurAxis) : await _servo.ReadAsync(5149);
            // Converts the device value into a list position, for example 3 becomes index 1.
            // Single throws if the value matches neither mode. If the index changes, the setter
            // calls ToggleSelectedMode, which writes the mode just read back to 5149.
            SelectedModeIndex = Modes.IndexOf(Modes.Single(i => i.Item == tuningMode));
            AutoRes = _servo.SupportMultiAxies ? await _servo.MultiAxisProvider.ReadAsync(5137, CurAxis) : await _servo.ReadAsync(5137);
            // Assigning the read value to the index triggers ToggleSelectedResponseType whenever
            // it differs from the current index.
            SelectedResponseTypeIndex = _servo.SupportMultiAxies ? await _servo.MultiAxisProvider.ReadAsync(5150, CurAxis) : await _servo.ReadAsync(5150);
            Pn101.Value = _servo.SupportMultiAxies ? (await _servo.MultiAxisProvider.Upload(Pn101, CurAxis)) : (await _servo.Upload(Pn101));
            // Assigning RigidityValue writes the uploaded Pn101 value back through
            // OnRigidityChanged.
            RigidityValue = (double)Pn101.Value;
        }
    }

    /// <summary>
    /// Only publishes RequestLoadInertiaEvent; nothing here waits for a result or reads one.
    /// </summary>
    private void AutoDetect()
    {
        _eventAggregator.GetEvent<RequestLoadInertiaEvent>().Publish();
    }

    /// <summary>
    /// Writes 1 or 0 to 5137 depending on the parameter. The nullable parameter is cast directly,
    /// so a null value throws.
    /// </summary>
    private async void ToggleAutoRes(bool? param)
    {
        if (!_servo.SupportMultiAxies)
        {
            if ((bool)param)
            {
                await _servo.WriteAsync(5137, 1);
            }
            else
            {
                await _servo.WriteAsync(5137, 0);
            }
        }
        else
        {
            CurAxis = GetCurAxis();
            if ((bool)param)
            {
                await _servo.MultiAxisProvider.WriteAsync(5137, 1, CurAxis);
            }
            else
            {
                await _servo.MultiAxisProvider.WriteAsync(5137, 0, CurAxis);
            }
        }
    }

    /// <summary>
    /// Writes the mode's Item value, not the index: index 0 writes 2 and index 1 writes 3.
    /// </summary>
    private async void ToggleSelectedMode()
    {
        if (!_servo.SupportMultiAxies)
        {
            await _servo.WriteAsync(5149, Modes[SelectedModeIndex].Item);
        }
        else
        {
            CurAxis = GetCurAxis();
            await _servo.MultiAxisProvider.WriteAsync(5149, Modes[SelectedModeIndex].Item, CurAxis);
        }
    }

    private async void ToggleSelectedResponseType()
    {
        if (!_servo.SupportMultiAxies)
        {
            await _servo.WriteAsync(5150, SelectedResponseTypeIndex);
        }
        else
        {
            CurAxis = GetCurAxis();
            await _servo.MultiAxisProvider.WriteAsync(5150, SelectedResponseTypeIndex, CurAxis);
        }
    }


    /// <summary>
    /// Passes the value through GetLow16Bit and GetHigh16Bit and writes the first result to 698
    /// before the second to 699. The double is cast to long first, so any fractional part is
    /// dropped.
    /// </summary>
    private async void OnRigidityChanged(double? param)
    {
        if (!_servo.SupportMultiAxies)
        {
            await _servo.WriteAsync(698, (int)Methods.GetLow16Bit((long)param));
            await _servo.WriteAsync(699, (int)Methods.GetHigh16Bit((long)param));
        }
        else
        {
            CurAxis = GetCurAxis();
            await _servo.MultiAxisProvider.WriteAsync(698, (int)Methods.GetLow16Bit((long)param), CurAxis);
            await _servo.MultiAxisProvider.WriteAsync(699, (int)Methods.GetHigh16Bit((long)param), CurAxis);
        }
    }

    /// <summary>
    /// Stops ConnectEvent handling and closes the MutexContainer entry under the same key that
    /// TitleKey holds.
    /// </summary>
    public async void OnClosing(CancelEventArgs args)
    {
        _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
        MutexContainer.Close("Tuning_OnlinePara_Auto_Title");
    }

    #endregion

}
