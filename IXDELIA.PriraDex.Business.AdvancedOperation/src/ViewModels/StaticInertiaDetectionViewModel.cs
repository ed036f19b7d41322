/*
 * Runs static inertia detection on servo axes and reports the scaled result in Model.Tip. OnLoaded
 * builds the selectable axis list from the current device's motors and subscribes to the
 * servo-connected event so that the list is rebuilt on reconnect. Dispose cancels any run and
 * removes that subscription. Start, bound through StartCommand, checks device state and then, for
 * each selected axis, reads a scale ratio and passes the start, check, stop and read addresses to
 * the adapter helper. Stop, Dispose and Start share one CancellationTokenSource. PreviewClose lets
 * the dialog ask before leaving a busy run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.AdvancedOperation.Models;
using IXDELIA.PriraDex.Business.AdvancedOperation.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Adapter;
using NLog;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Business.AdvancedOperation.ViewModels;

internal class StaticInertiaDetectionViewModel: IPanel
{
  #region private member variable
  private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
  /// <summary>
  /// Start replaces this with a new source each time, and Stop cancels the current one so that an
  /// awaited detection ends with TaskCanceledException.
  /// </summary>
  private CancellationTokenSource _cts;
  private Command _startOrStopCommand;
  #endregion

  #region Constructor
  public StaticInertiaDetectionViewModel()
  {
    StartCommand = new RelayCommand(Start);
    Model = new StaticInertiaDetectionModel();
    MultiAxisModel = new MultiAxisModel();
    // The start/stop address is read once, from the device configuration at construction, and is
    // reused by both Start and PreviewClose.
    _startOrStopCommand = CurrentDevice.ServoConfiguration.ServoAddresses.StaticInertiaDetection_StartOrStopCommand;
  }
  #endregion

  #region IViewModel Implement
  public int HashCode { get; set; }
  public void Dispose()
  {
    Stop();
    Events.ServoConnectedEvent -= InitialMotorExtends;
  }

  public void OnLoaded(Motor motor = null)
  {
    // Called directly so that the list is filled at once, because the subscription only covers
    // later connections.
    InitialMotorExtends(null,null);
    Events.ServoConnectedEvent += InitialMotorExtends;
    
    // Servo numbers containing "1_1001_" count as linear devices, which selects the L-prefixed
    // resource strings for tips and errors.
    if (CurrentDevice.ServoNumber.ToString().Contains("1_1001_"))
    {
      Model.IsLinearDevice = true;
    }
    else
    {
      Model.IsLinearDevice = false;
    }
  }

  private void InitialMotorExtends(object sender, EventArgs e)
  {
    // Rebuilding from scratch drops earlier selections, and afterwards only the first axis is
    // selected.
    MultiAxisModel.MotorExtends.Clear();
    foreach (Motor motor in CurrentDevice.Motors)
    {
      MultiAxisModel.MotorExtends.Add(new MotorExtend
      {
        AxisNumber = motor.AxisNumber,
        IsConnected = motor.IsConnected,
        IsSelected = false,
        Name = motor.Name
      });
    }

    // With no motors the list stays empty, and Start then runs no detection at all.
    if (MultiAxisModel.MotorExtends.Count > 0)
      MultiAxisModel.MotorExtends[0].IsSelected = true;
  }

  public void OnRender() { }

  public bool PreviewClose()
  {
    if (Model.IsBusy)
    {
      // If the user confirms, 0 is written to the start/stop address of the first selected axis
      // only, without awaiting, and closing is allowed. Cancelling keeps the window open.
      if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warnning, Resources.ExitStaticInertiaDetection))
      {
        foreach (var motorExtend in MultiAxisModel.MotorExtends)
        {
          if (motorExtend.IsSelected)
          {
            _ = Instances.Adapter.WriteAsync(_startOrStopCommand, 0, motorExtend.AxisNumber);
            return true;
          }
        }

        return true;
      }
      return false;
    }
    return true;
  }

  public void OnIsActiveChanged(bool isActive)
  {

  }
  #endregion
  #region private function

  private async void Start()
  {
    // StartEnabled guards against re-entry. It is cleared before the checks and restored on every
    // early return and in finally.
    if (!Model.StartEnabled) return;
    Model.StartEnabled = false;

    if (CurrentDevice.IsSampling)
    {
      MessageBoxHelper.ShowMessageBox(WarningLevel.Warnning, Resources.DeviceIsSampling);
      Model.StartEnabled = true;
      return;
    }
    if (CurrentDevice.IsServoOn)
    {
      MessageBoxHelper.ShowMessageBox(WarningLevel.Warnning, Resources.DeviceIsServoOn);
      Model.StartEnabled = true;
      return;
    }

    // Missing main power only warns. The user may continue, and that choice is logged.
    if (!CurrentDevice.IsConnectedMainPower)
    {
      if (!MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warnning, Resources.ServoUnConnectMainPower))
      {
        Model.StartEnabled = true;
        return;
      }
      else
      {
        Logger.Warn("Servo not connected main power, but the user chooses to continue.");
      }
    }

    Model.IsBusy = true;
    // Cancels the previous run's token before a new source replaces it.
    Stop();
    var checkCommand = CurrentDevice.ServoConfiguration.ServoAddresses.StaticInertiaDetection_CheckIfDataAvailableCommand;
    var readCommand = CurrentDevice.ServoConfiguration.ServoAddresses.StaticInertiaDetection_ReadStaticInertiaCommand;

    // 创建一个新的CancellationTokenSource实例
    _cts = new CancellationTokenSource();

    try
    {
      foreach (MotorExtend motorExtend in MultiAxisModel.MotorExtends)
      {
        if (motorExtend.IsSelected)
        {
          double value;
          Predicate<int> match;
          // The predicate decides when data is ready, which is when GetTwoBinaryBits returns 2. Nb
          // and Na give each axis its own bit pair (3+4n, 2+4n), so axis 1 uses bits 7 and 6.
          // Other series use bits 3 and 2 for every axis.
          switch (CurrentDevice.ServoNumber.Series)
          {
            case ServoSeries.Nb:
            case ServoSeries.Na:
              match = (int value) => Methods.GetTwoBinaryBits(value, 3 + ((int)motorExtend.AxisNumber) * 4, 2 + ((int)motorExtend.AxisNumber) * 4) == 2;
              break;
            default:
              match = (int value) => Methods.GetTwoBinaryBits(value, 3, 2) == 2;
              break;
          }

          var ratio = await GetRatio(motorExtend.AxisNumber);

          // The helper gets the start write (value 1), the check address with its predicate, the
          // stop write (value 0), the read address and the token. Its result is scaled by the
          // ratio, so a raw 1234 with ratio 0.1 gives 123.4.
          value = ratio * await AdapterHelper.StartCheckStopReturnAsync(Instances.Adapter, Tuple.Create(_startOrStopCommand, 1), checkCommand, match, Tuple.Create(_startOrStopCommand, 0), readCommand, motorExtend.AxisNumber, _cts.Token);

          // Each selected axis overwrites Tip, so only the last axis's value remains shown.
          if (Model.IsLinearDevice)
          {
            Model.Tip = string.Format(Resources.LStaticInertiaDetection_DetectionDone, value);
          }
          else
          {
            Model.Tip = string.Format(Resources.StaticInertiaDetection_DetectionDone, value);
          }
        }
      }
    }
    catch (TaskCanceledException)
    {
      // Cancellation returns silently, and finally still clears IsBusy and re-enables Start.
      return;
    }
    catch (Exception ex)
    {
      Model.IsBusy = false;
      // Any other failure is logged and shown, and the error text also replaces Tip.
      Logger.Error(ex, "Failed to detect static inertia.");
      if (Model.IsLinearDevice)
      {
        MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.LStaticInertiaDetection_DetectionErrorTip, Resources.LStaticInertiaDetection);
        Model.Tip = Resources.LStaticInertiaDetection_DetectionErrorTip;
      }
      else
      {
        MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.StaticInertiaDetection_DetectionErrorTip, Resources.StaticInertiaDetection);
        Model.Tip = Resources.StaticInertiaDetection_DetectionErrorTip;
      }
    }
    finally
    {
      Model.IsBusy = false;
      Model.StartEnabled = true;
    }
  }

  private static async Task<double> GetRatio(uint axisNumber)
  {
    // A value of 14 or 15 from this address selects the 0.01 scale, and any other value selects
    // 0.1.
    var value40 = await Instances.Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses.StaticInertiaDetection_CheckFor40MotorCommand, axisNumber);
    switch (value40)
    {
      case 14:
      case 15:
        return 0.01;
      default:
        return 0.1;
    }
  }

  private void Stop()
  {
    _cts?.Cancel();
  }
  #endregion

  #region Binding
  public StaticInertiaDetectionModel Model { get; }
  public ICommand StartCommand { get; }
  public MultiAxisModel MultiAxisModel { get; }
  #endregion
}
