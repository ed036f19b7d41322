/*
 * Lists a servo's flash-editable parameters in a popup, reads their current values from the
 * device, and writes the edited values back when the user confirms. The constructor fills
 * Parameters and starts the read without waiting for it. Confirm calls WriteParametersAsync and
 * closes the popup through FinishInteraction on success. On an IOException or DataException it
 * raises a notification instead. A ConnectEvent subscription closes the popup when this servo
 * fails to connect, until OnClosing removes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility;
using IXDELIA.PriraDex.Utility.Interfaces;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;

namespace IXDELIA.PriraDex.Tune.ViewModels;

public class OfflineManualTuningPopupViewModel : IPopupViewModel, IInteractionRequestAware, IPopupCloseRequest, IPopupCloseAware
{
    #region private members

    private ILocalizationManager _localizationManager;
    private IEventAggregator _eventAggregator;

    private IServo _servo;
    private readonly IContainerProvider _containerProvider;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Passed to WriteRangeAsync on each write; this one instance is created once and shared by all
    /// writes.
    /// </summary>
    private CancellationTokenSource _tokenSource = new CancellationTokenSource();
    private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

    #endregion

    #region constructor

    public OfflineManualTuningPopupViewModel(IContainerProvider containerProvider)
    {
        _containerProvider = containerProvider;
        _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
        _eventAggregator = _containerProvider.Resolve<IEventAggregator>();

        _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
        Title = _localizationManager.GetString("MoreParameters") + " - " + _servo.Name;

        Parameters = new ObservableCollection<Parameter>();
        // Not awaited, so the constructor returns before the values arrive; any failure is logged
        // inside the method rather than thrown to the caller.
        InitializeParametersAsync();
        ConfirmCommand = new RelayCommand(Confirm, null);
        CancelCommand = new DelegateCommand(
            () =>
            {
                FinishInteraction();
            });

        _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
    }

    /// <summary>
    ///     Requests closing when the servo disconnects.
    /// </summary>
    private void OnConnect(ConnectEventArgs args)
    {
        if (args.ConnectedServo.Equals(_servo) && args.Successful == false)
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region public members

    public string Title { get; }

    public ImageSource Icon { get; }

    public INotification Notification { get; set; }

    public Action FinishInteraction { get; set; }

    public ICommand ConfirmCommand { get; }

    public IInteractionRequest InteractionRequest
    {
        get { return _interactionRequest; }
    }

    public ICommand CancelCommand { get; }

    public ObservableCollection<Parameter> Parameters { get; }

    /// <summary>
    /// Sorts the servo's own parameter list in place, then keeps only parameters flagged EditFlash
    /// that have no sub number, in that sorted order. Any exception is caught and logged here,
    /// including the IOException rethrown by ReadParametersAsync.
    /// </summary>
    private async void InitializeParametersAsync()
    {
        try
        {
            _servo.Parameters.Sort();
            _servo.Parameters.ForEach(p =>
            {
                if (p.Property.HasFlag(ParameterProperty.EditFlash))
                {
                    if (!p.SubNo.HasValue)
                        Parameters.Add(p);
                }
            });
            await ReadParametersAsync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Cannot initialize parameters.");
        }
    }

    public async Task ReadParametersAsync()
    {
        try
        {
            // Uploads one parameter at a time in list order. An IOException stops the loop, so
            // later parameters keep their old values, and is then logged and rethrown.
            foreach (var parameter in Parameters)
            {
                var value = await _servo.Upload(parameter);
                parameter.Value = value;
            }
        }
        catch (IOException ex)
        {
            Logger.Error(ex, "Failed to read parameters.");
            throw ex;
        }
    }

    private async void Confirm()
    {
        try
        {
            await WriteParametersAsync();
            // Executing the cancel command runs FinishInteraction, so the popup closes only after
            // the write has finished without an exception.
            CancelCommand.Execute(null);
        }
        catch (IOException)
        {
            _interactionRequest.Raise(new Notification
            {
                Title = Title,
                Content = _localizationManager.GetString("FailedToWriteParameters")
            });
        }
        catch (DataException)
        {
            _interactionRequest.Raise(new Notification
            {
                Title = Title,
                Content = _localizationManager.GetString("DatabaseError")
            });
        }
    }

    public async Task WriteParametersAsync()
    {
        // Checked before anything is sent, so a single missing edit value means nothing is
        // written; Confirm reports it as the write-failure notification.
        if (Parameters.Any(x => !x.EditValue.HasValue))
        {
            Logger.Error("One of the EditValue in parameters is null.");
            throw new IOException();
        }
        
        try
        {
            var data = new List<Tuple<uint, int>>();
            // USB servos get each value as two entries: the GetLow16Bit result at Address and the
            // GetHigh16Bit result at Address + 1, so three parameters make six entries. Serial
            // servos get one entry per parameter holding the whole value. For any other servo type
            // the list stays empty and is still passed on.
            if (_servo is USBServo)
                foreach (var item in Parameters)
                {
                    data.Add(Tuple.Create((uint)item.Address, (int)Methods.GetLow16Bit(item.EditValue.Value)));
                    data.Add(Tuple.Create((uint)(item.Address + 1), (int)Methods.GetHigh16Bit(item.EditValue.Value)));
                }
            else if(_servo is SerialServo)
                data = Parameters.Select(x => Tuple.Create((uint)x.Address, (int)x.EditValue.Value)).ToList();
            await _servo.WriteRangeAsync(data, _tokenSource);
        }
        catch (IOException ex)
        {
            Logger.Error(ex, "Failed to write parameters.");
            throw ex;
        }
    }

    #endregion

    public event EventHandler CloseRequested;

    /// <summary>
    /// Removes the ConnectEvent handler added in the constructor, so a closed popup no longer
    /// reacts to connection results.
    /// </summary>
    public void OnClosing(CancelEventArgs args)
    {
        _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
    }
}
