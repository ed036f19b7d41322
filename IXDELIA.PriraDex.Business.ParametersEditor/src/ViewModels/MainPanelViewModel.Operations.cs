/*
 * Implements the editor's device operations. It reads and writes parameters in grouped packets,
 * resets the device to its defaults, filters parameters for display, imports and saves parameter
 * files, and checks value ranges against the servo. Reads and writes share a pattern. Stop
 * installs a fresh CancellationTokenSource, Packet.Compress groups the addresses, and each packet
 * is transferred in one adapter call. The values that come back are then mapped onto top-level
 * parameters, or onto the Parent of a sub-parameter. Every path that changes the device or file
 * state also updates Model.ParametersCache, which PreviewClose later compares with the edit
 * values. The _buttonClicked flag keeps the read, write, write-to-all-axes and reset commands from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Business.ParametersEditor.Properties;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using Microsoft.Win32;
using NLog;

namespace IXDELIA.PriraDex.Business.ParametersEditor.ViewModels
{
    public partial class MainPanelViewModel
    {
        private async void ReadAllParametersCommand_OnExecute(object e)
        {
            // A click that arrives while any guarded operation is running returns at once. The
            // flag is cleared only after the awaited operation finishes.
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            await ReadAllParametersAsync();
            _buttonClicked = false;
        }
        private async Task ReadAllParametersAsync()
        {
            await ReadParametersAsync(Model.Parameters);
        }
        private async Task ReadParametersAsync(IEnumerable<Parameter> parameters)
        {
            Model.BusyIndicatorHeader = Resources.UploadingTip;
            Model.IsBusy = true;
            ReportProgress(0);
            
            // Stop cancels any earlier operation and creates the token source whose token is
            // handed to the helper below. It must therefore run before _cts.Token is read.
            Stop();
            SetServoAndMotorName();

            // Materialising the sequence once keeps the HasError check below working on the same
            // parameter objects that the helper filled.
            var parametersList = parameters as IList<Parameter> ?? parameters.ToList();

            try
            {
                await ReadParametersAsyncHelper(parametersList, _cts.Token);
            }
            catch (TimeoutException)
            {
                // The helper has already shown a timeout message and marked the remaining
                // parameters as failed. Here the busy state is cleared and the partial-failure
                // message is skipped.
                Model.IsBusy = false;
                return;
            }

            Model.IsBusy = false;

            // HasError is set by the helper for every packet whose read failed and for every value
            // whose setter rejected it.
            if (parametersList.Any(p=>p.HasError))
            {
                Logger.Error("Failed to read some parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadSomeParameters, Resources.ParametersEditor);
            }
        }

        private async Task ReadParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token)
        {
            var parametersList = parameters.ToList();

            try
            {
                foreach (var p in parametersList)
                {
                    // Clearing first ensures that parameters in failed or skipped packets keep no
                    // stale Value. The finally block below then leaves them out of the cache.
                    p.ClearValue();
                }

                // The read below fetches Neighbors.Count + 1 consecutive words starting at
                // packet.Address. So if Compress yields a packet at 100 with neighbors 101 and
                // 102, one call returns three values that map to 100, 101 and 102 in that order.
                var packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, 0))).ToList();

                for (var i = 0; i < packets.Count; i++)
                {
                    // canceled
                    if (token.IsCancellationRequested)
                    {
                        // If the device is still connected, cancelling simply stops the loop, and
                        // the unread parameters stay empty without an error flag. Only when the
                        // servo is Disconnected are the current packet and every later packet
                        // marked as failed.
                        Logger.Info($"Read parameters task has been canceled,current servo status is {Instances.CurrentDevice.ServoStatus}.");
                        if (Instances.CurrentDevice.ServoStatus != ServoStatus.Disconnected)
                        {
                            break;
                        }

                        for (var j = i; j < packets.Count; j++)
                        {
                            // The loop index is copied into a local before the lambda captures it.
                            var index = j;
                            parametersList.Where(p => p.Address == packets[index].Address)
                                          .ForEach(p => p.HasError = true);
                            packets[j].Neighbors.ForEach(
                                n => parametersList.Where(p => p.Address == n.Address)
                                                   .ForEach(p => p.HasError = true));
                        }
                            
                        return;
                    }

                    var packet = packets[i];

                    try
                    {
                        int[] values;
                        try
                        {
                            // One adapter call per packet reads the packet word and all of its
                            // neighbors from the current motor's axis.
                            values = await Instances.Adapter.ReadFromAsync(packet.Address, (uint)(packet.Neighbors.Count+1), Model.Motor.AxisNumber);
                        }
                        catch (System.IO.IOException e)
                        {
                            if (e.InnerException is TimeoutException)
                            {
                                // On a timeout, the current packet and all later packets are
                                // marked failed and the inner TimeoutException is rethrown. The
                                // catch clauses below do not match it, so after the progress
                                // finally and the cache finally it reaches ReadParametersAsync.
                                Model.IsBusy = false;
                                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters, Resources.ParametersEditor);
                                for (var j = i; j < packets.Count; j++)
                                {
                                    var index = j;
                                    parametersList.Where(p => p.Address == packets[index].Address)
                                                  .ForEach(p => p.HasError = true);
                                    packets[j].Neighbors.ForEach(
                                        n => parametersList.Where(p => p.Address == n.Address)
                                                           .ForEach(p => p.HasError = true));
                                }

                                Logger.Error(e, "Time out while reading paramters.");
                                throw e.InnerException;
                            }

                            // Any other IO failure marks only this packet and its neighbors. The
                            // loop then continues with the next packet, and progress is still
                            // reported.
                            parametersList.Where(p => p.Address == packet.Address)
                                          .ForEach(p => p.HasError = true);
                            packet.Neighbors.ForEach(
                                n => parametersList.Where(p => p.Address == n.Address)
                                                   .ForEach(p => p.HasError = true));
                            Logger.Error(e, "Failed to read parameters.");
                            continue;
                        }

                        // values[0] belongs to the packet address and values[j + 1] to neighbor j.
                        packet.Value = values[0];
                        for (var j = 0; j < packet.Neighbors.Count; j++)
                        {
                            packet.Neighbors[j].Value = values[j+1];
                        }

                        // A top-level parameter at the address takes the word directly. If the
                        // address has only sub-parameters, the word is assigned to the Parent of
                        // the first matching entry. A setter that rejects the value with
                        // ArgumentOutOfRangeException marks HasError instead of stopping the read.
                        var foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == packet.Address);
                        if (foundParameter != null)
                        {
                            try
                            {
                                foundParameter.Value = (int)packet.Value;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                foundParameter.HasError = true;
                            }
                        }
                        else
                        {
                            foundParameter = parametersList.Find(x => x.Address == packet.Address);
                            if (foundParameter.Parent is Parameter foundParameterParent)
                            {
                                try
                                {
                                    foundParameterParent.Value = (int)packet.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    foundParameterParent.HasError = true;
                                }
                            }
                        }
                        
                        // Neighbors follow the same top-level-or-parent rule as the packet
                        // address.
                        foreach (var neighbor in packet.Neighbors)
                        {
                            foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == neighbor.Address);
                            if (foundParameter != null)
                            {
                                try
                                {
                                    foundParameter.Value = (int)neighbor.Value;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    foundParameter.HasError = true;
                                }
                            }
                            else
                            {
                                foundParameter = parametersList.Find(x => x.Address == neighbor.Address);
                                if (foundParameter.Parent is Parameter foundParameterParent)
                                {
                                    try
                                    {
                                        foundParameterParent.Value = (int)neighbor.Value;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        foundParameterParent.HasError = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        // Errors not handled above are logged, and the loop moves on to the next
                        // packet.
                        Logger.Error(e, "Servo value is illegal.");
                    }
                    catch (System.IO.IOException e)
                    {
                        Logger.Error(e, "Failed to read parameters.");
                    }
                    finally
                    {
                        // Progress is i divided by the packet count, so four packets report 0,
                        // 0.25, 0.5 and 0.75.
                        ReportProgress((double)i / packets.Count);
                    }
                }
            }
            finally
            {
                // Runs after completion, cancellation or timeout alike. Every parameter that
                // received a value is written into the cache. A sub-parameter stores its parent's
                // value under its own address. An existing single-key entry for the address is
                // updated, otherwise a new one is added, so reading 5 at address 100 leaves an
                // entry {100: 5}.
                parametersList.ForEach(p =>
                {
                    if (p.Value.HasValue)
                    {
                        var v = !p.SubNo.HasValue ? p.Value : p.Parent.Value;
                        var foundList =
                            Model.ParametersCache.FirstOrDefault(pc => pc.Keys.Contains(p.Address));
                        if (foundList != null)
                        {
                            foundList[p.Address] = v;
                        }
                        else
                        {
                            Model.ParametersCache.Add(new Dictionary<int, int?>() { { p.Address, v } });
                        }
                    }
                });
            }
        }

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

        private async void WriteAllParametersToAllAxesCommand_OnExecute()
        {
            if (_buttonClicked)
            {
                return;
            }
            _buttonClicked = true;
            // Passing true writes the same values to every axis of the current device.
            await WriteParametersAsync(Model.Parameters, true);
            _buttonClicked = false;
        }

        private async Task WriteAllParametersAsync()
        {
            await WriteParametersAsync(Model.Parameters);
        }

        private async Task WriteParametersAsync(IEnumerable<Parameter> parameters, bool needWriteToAllAxes = false)
        {
            // Every exception from the helper, including the write failures it rethrows, ends
            // here: the busy state is cleared, the error is logged and a message box is shown.
            try
            {
                Model.BusyIndicatorHeader = Resources.DownloadingTip;
                Model.IsBusy = true;
                // Stop runs before the helper reads _cts.Token, so this write can be cancelled
                // only through the source created here.
                Stop();
                ReportProgress(0);
                SetServoAndMotorName();

                await WriteParametersAsyncHelper(parameters, _cts.Token,needWriteToAllAxes);

                Model.IsBusy = false;
            }
            catch (Exception e)
            {
                Model.IsBusy = false;
                Logger.Error(e, "Failed to write parameters.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToWriteParameters, Resources.ParametersEditor);
            }
        }

        private async Task WriteParametersAsyncHelper(IEnumerable<Parameter> parameters, CancellationToken token,bool needWriteToAllAxes=false)
        {
            Model.BusyIndicatorHeader = Resources.DownloadingTip;
            Model.IsBusy = true;

            // Authorities that pass IsBeyondAdvanced get one fixed write before anything else,
            // even when there turns out to be nothing to download.
            if (Instances.CurrentAuthority.IsBeyondAdvanced())
            {
                await Instances.Adapter.WriteAsync(2317u,2008,0);
            }

            // Only parameters with a pending EditValue are sent. With none pending, the user is
            // told there is nothing to download and the method returns before any packet is built.
            var parametersList = parameters.Where(x => x.EditValue.HasValue).ToList();
            if (parametersList.Count <= 0)
            {
                Model.IsBusy = false;
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NothingToBeDownloaded, Resources.ParametersEditor);
                return;
            }

            // A sub-parameter sends its parent's EditValue, which is the whole word. The entry's
            // own EditValue is used when it has no parent or the parent has no edit value.
            var packets = Packet.Compress(parametersList.Select(x => new Packet((uint)x.Address, (x.Parent as Parameter)?.EditValue ?? x.EditValue.Value))).ToList();

            for (var i = 0; i < packets.Count; i++)
            {
                // canceled
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var packet = packets[i];

                try
                {
                    // Builds the address and value pairs for one write. Neighbor j goes to
                    // packet.Address + j + 1, so a packet at 200 with two neighbors writes 200,
                    // 201 and 202.
                    var values = new[] { new Tuple<uint, int>(packet.Address, packet.Value) }.Concat(
                                 packet.Neighbors.Select((n, j) => new Tuple<uint, int>((uint)(packet.Address + j + 1), n.Value))).ToArray();

                    if (needWriteToAllAxes)
                    {
                        // Axis indexes run from 0 to Motors.Count - 1. All axes receive identical
                        // values, and the token lets the adapter stop between or during the
                        // writes.
                        for (uint j = 0; j < Instances.CurrentDevice.Motors.Count; j++)
                        {
                            await Instances.Adapter.WriteAsync(values, j, token);
                        }
                    }
                    else
                    {
                        await Instances.Adapter.WriteAsync(values, Model.Motor.AxisNumber, token);
                    }

                    // After a successful write, Value is set from EditValue so that it reflects
                    // the device. For every authority except Factory, a setter rejecting the value
                    // rethrows and aborts the rest of the write. Factory continues past it.
                    var foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == packet.Address);
                    int? foundParameterParentValue = null;
                    if (foundParameter != null)
                    {
                        try
                        {
                            foundParameter.Value = foundParameter.EditValue;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            if (Instances.CurrentAuthority != Authority.Factory)
                            {
                                throw;
                            }
                        }

                        // This value is what the existing cache entries for the address receive
                        // below. It stays null when a sub-parameter's parent has no edit value.
                        foundParameterParentValue = foundParameter.Value;
                    }
                    else
                    {
                        foundParameter = parametersList.Find(x => x.Address == packet.Address);
                        if (foundParameter.Parent is Parameter foundParameterParent)
                        {
                            if (foundParameterParent.EditValue.HasValue)
                            {
                                try
                                {
                                    foundParameterParent.Value = foundParameterParent.EditValue;
                                }
                                catch (ArgumentOutOfRangeException)
                                {
                                    if (Instances.CurrentAuthority != Authority.Factory)
                                    {
                                        throw;
                                    }
                                }

                                foundParameterParentValue = foundParameterParent.Value;
                            }
                        }
                    }

                    // Only cache entries that already exist are updated here. Unlike the read
                    // path, a write never adds new entries.
                    Model.ParametersCache.ForEach(pc =>
                    {
                        if (pc.Keys.Contains(foundParameter.Address))
                        {
                            pc[foundParameter.Address] = foundParameterParentValue;
                        }
                    });

                    foreach (var neighbor in packet.Neighbors)
                    {
                        foundParameter = parametersList.Find(x => !x.SubNo.HasValue && x.Address == neighbor.Address);
                        if (foundParameter != null)
                        {
                            Model.ParametersCache.ForEach(pc =>
                            {
                                if (pc.Keys.Contains(foundParameter.Address))
                                {
                                    // The cache gets the value just written to the neighbor.
                                    pc[foundParameter.Address] = neighbor.Value;
                                }
                            });

                            // The cache was updated before this assignment, so it holds the
                            // written value even when the setter rejects it.
                            try
                            {
                                foundParameter.Value = neighbor.Value;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                if (Instances.CurrentAuthority != Authority.Factory)
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            // Sub-parameter neighbors update only their parent's Value. Their
                            // cache entries are left unchanged.
                            foundParameter = parametersList.Find(x => x.Address == neighbor.Address);
                            if (foundParameter.Parent is Parameter foundParameterParent)
                            {
                                if (foundParameterParent.EditValue.HasValue)
                                {
                                    try
                                    {
                                        foundParameterParent.Value = foundParameterParent.EditValue;
                                    }
                                    catch (ArgumentOutOfRangeException)
                                    {
                                        if (Instances.CurrentAuthority != Authority.Factory)
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure marks this packet and all later ones as failed. The exception is
                    // then rethrown so that WriteParametersAsync shows the error, and progress is
                    // still reported by the finally block.
                    for (var j = i; j < packets.Count; j++)
                    {
                        parametersList.Where(p => p.Address == packets[j].Address)
                                      .ForEach(p => p.HasError = true);
                        packets[j].Neighbors.ForEach(
                            n => parametersList.Where(p => p.Address == n.Address)
                                               .ForEach(p => p.HasError = true));
                    }
                    Logger.Error(e, "Failed to write parameters.");
                    throw;
                }
                finally
                {
                    ReportProgress((double)i / packets.Count);
                }
            }
        }

        private void ReportProgress(double value)
        {
            Model.ProgressValue = value;
        }

        private void StopCommand_OnExecute(object e)
        {
            Stop();
        }

        private void Stop()
        {
            // Cancelling and then replacing the source leaves only the newest operation with a
            // live token. The first call works while _cts is still null.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
        }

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

        private async Task OpenResetParametersDialogAsync()
        {
            // Any running read or write is cancelled before the user is asked to confirm.
            Stop();

            if (Model.Parameters.Count <= 0)
            {
                // nothing to reset
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NothingToBeReset, Resources.ParametersEditor);
                return;
            }

            if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                Resources.AreYouSureToResetParametersOnline, Resources.ParametersEditor))
            {
                try
                {
                    // The reset command is sent only when the servo is Online; when offline,
                    // confirming does nothing. After a reset, all parameters are read again so the
                    // editor shows the device's defaults.
                    await ResetParametersAsync();
                    if (Instances.CurrentDevice.ServoStatus == ServoStatus.Online)
                    {
                        await ReadAllParametersAsync();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Failed to reset parameters.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToResetParameters, Resources.ParametersEditor);
                }
            }
        }

        private async Task ResetParametersAsync()
        {
            if (Instances.CurrentDevice.ServoStatus == ServoStatus.Online)
            {
                // Writes 1 to the servo's reset-to-default command address on the current axis.
                await Instances.Adapter.WriteAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Parameter_ResetToDefaultCommand.Address, 1, Model.Motor.AxisNumber);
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

        MatchCollection _matches;
        private void UpdateAllParametersVisibility()
        {
            // The keyword is split into whitespace-separated tokens, so "speed gain" becomes
            // "speed" and "gain". When the keyword is empty, the old _matches is kept but not
            // used.
            if (!string.IsNullOrEmpty(Model.SearchKeyword))
            {
                _matches = Regex.Matches(Model.SearchKeyword, @"\S+");
            }

            Model.Parameters.ForEach(UpdateParameterVisibility);
        }

        /// <summary>
        /// Update the visibility of the parameter.
        /// </summary>
        private void UpdateParameterVisibility(Parameter parameter)
        {
            // Three filters apply in order: difference from default, secondary parameters, then
            // search. Under ShowDifferenceOnly, an edit value equal to the default (10 against 10)
            // hides the parameter, while an empty edit value keeps it visible.
            if (parameter != null)
            {
                bool visibility;
                if (Model.ShowDifferenceOnly)
                {
                    var editValue = parameter.EditValue;
                    var defaultValue = parameter.DefaultValue;
                    visibility = editValue != defaultValue || !editValue.HasValue;
                }
                else
                {
                    visibility = true;
                }

                if (visibility)
                {
                    if (Model.ShowSecondaryParameters)
                    {
                        visibility = true;
                    }
                    else
                    {
                        // With secondary parameters hidden, only entries without SubNo can stay
                        // visible.
                        visibility = !parameter.SubNo.HasValue;
                    }
                }

                if (visibility)
                {
                    // matches any string to case insensitive string
                    if (!string.IsNullOrEmpty(Model.SearchKeyword))
                    {
                        // The parameter stays visible if any single token occurs in its ToString
                        // text, ignoring case. Tokens come from the last
                        // UpdateAllParametersVisibility call.
                        foreach (Match match in _matches)
                        {
                            visibility = parameter.ToString().IndexOf(match.Value,
                                             StringComparison.InvariantCultureIgnoreCase) != -1;
                            if (visibility)
                            {
                                break;
                            }
                        }
                    }
                }

                parameter.IsVisible = visibility;
            }
        }

        private async void ImportDataFile()
        {
            var fileDialog = new OpenFileDialog
            {
                Filter = @"Parameters Data Files|*.esv3pa|All Files|*.*"
            };

            if (fileDialog.ShowDialog() == true)
            {
                var fileName = fileDialog.FileName;
                try
                {
                    // Change the unrecognizable character in the file
                    IXDELIA.PriraDex.Global.Shared.Methods.ChangeXmlMessyCode(fileName);

                    var savedParameters = IXDELIA.PriraDex.Global.Shared.Methods.DeserializeXmlFileToObject<SavedParameters>(fileName);

                    // On a series mismatch, the error is shown here. The TaskCanceledException
                    // thrown next is caught below and only logged, so no second message box
                    // appears.
                    if (Instances.CurrentDevice.ServoNumber.Series != savedParameters.ServoNumber.Series)
                    {
                        MessageBoxHelper.ShowMessageBox(WarningLevel.Error,Resources.DifferentSeriesWarningTip, Resources.ParametersEditor);

                        throw new TaskCanceledException($"The current servo series is {Instances.CurrentDevice.ServoNumber.Series}, but trying to import a parameter table with servo series {savedParameters.ServoNumber.Series}, the operation is forbidden.");
                    }

                    switch (Instances.CurrentDevice.ServoStatus)
                    {
                        case ServoStatus.Online:
                            {
                                var onlineServoNumber = Instances.CurrentDevice.ServoNumber;
                                var offlineServoNumber = savedParameters.ServoNumber;
                                // Online, a different subseries shows a warning and returns
                                // without changing the names. A different parameters version needs
                                // the user's confirmation, and declining throws the logged
                                // TaskCanceledException.
                                if (onlineServoNumber.SubSeries != offlineServoNumber.SubSeries)
                                {
                                    MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.DifferentSeriesWarningTip,
                                        Resources.ParametersEditor);
                                    return;
                                }
                                if (onlineServoNumber.ParametersVersion != offlineServoNumber.ParametersVersion &&
                                    !MessageBoxHelper.ShowMessageBoxWithOkCancelButton(WarningLevel.Warning,
                                        Resources.DifferentVersionWarningTip,
                                        "PriraDex V3"))
                                {
                                    throw new TaskCanceledException($"The online servo number is {onlineServoNumber}, but trying to import a parameter table with servo number {offlineServoNumber}, the operation is forbidden.");
                                }
                                // update editor
                                foreach (var parameter in Model.Parameters)
                                {
                                    if (!parameter.SubNo.HasValue)
                                    {
                                        var foundParameter =
                                            savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                        if (foundParameter != null)
                                        {
                                            // The saved number is formatted as the edit string
                                            // using the parameter's data type base and its child
                                            // count. Value is also set from the file, not read
                                            // back from the device.
                                            parameter.EditString = IXDELIA.PriraDex.Global.Shared.Methods.ConvertNumberToReadableString(foundParameter.Value, parameter.DataType.ToBase(),
                                                parameter.Children.Count);
                                            parameter.Value = foundParameter.Value;
                                        }
                                    }
                                }
                                // Rebuilding the cache from the imported edit values makes them
                                // count as the saved state for PreviewClose.
                                UpdataParametersCache();
                            }
                            break;
                        case ServoStatus.Disconnected:
                        case ServoStatus.Offline:
                            // Offline or disconnected, the file's servo number becomes the current
                            // one, and the parameter list is reloaded from the database for it
                            // before the values are applied.
                            _currentServoNumber = savedParameters.ServoNumber;
                            await LoadParametersFromDatabaseAsync(_currentServoNumber);
                            // update editor
                            foreach (var parameter in Model.Parameters)
                            {
                                if (!parameter.SubNo.HasValue)
                                {
                                    var foundParameter =
                                        savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                                    if (foundParameter != null)
                                    {
                                        parameter.EditString = IXDELIA.PriraDex.Global.Shared.Methods.ConvertNumberToReadableString(foundParameter.Value, parameter.DataType.ToBase(),
                                            parameter.Children.Count);
                                        try
                                        {
                                            // Here Value follows the parsed EditValue. A value out
                                            // of range marks HasError instead of aborting the
                                            // import.
                                            parameter.Value = parameter.EditValue;
                                        }
                                        catch (ArgumentOutOfRangeException)
                                        {
                                            parameter.HasError = true;
                                        }
                                    }
                                }
                            }
                            UpdataParametersCache();
                            break;
                        default:
                            // Any other status is reported through the general catch as an invalid
                            // data file.
                            throw new ArgumentOutOfRangeException();
                    }

                    Model.ServoName = savedParameters.ServoName;
                    // For DK8 and DK7, the motor name gets a one-based axis prefix, so axis 0
                    // named X becomes "#1 X".
                    Model.MotorName = savedParameters.ServoNumber.Series != IXDELIA.PriraDex.Global.Shared.Enumerations.ServoSeries.DK8
                        && savedParameters.ServoNumber.Series != IXDELIA.PriraDex.Global.Shared.Enumerations.ServoSeries.DK7
                        ? savedParameters.Motor.Name
                        : $"#{savedParameters.Motor.AxisNumber + 1} {savedParameters.Motor.Name}";
                }
                catch (TaskCanceledException e)
                {
                    Logger.Error(e, e.Message);
                }
                catch (Exception e)
                {
                    Logger.Error(e,"Failed to deserialize xml file to object.");
                    MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotAValidParametersDataFile, Resources.ParametersEditor);
                }
            }
        }
        
        private void UpdataParametersCache()
        {
            // Rebuilds the cache with one single-key entry for each top-level parameter that has
            // an edit value. Sub-parameters and empty parameters are left out.
            Model.ParametersCache.Clear();
            Model.Parameters.ForEach(p =>
            {
                if (!p.SubNo.HasValue)
                {
                    if (p.EditValue.HasValue)
                    {
                        Model.ParametersCache.Add(new Dictionary<int, int?>
                            {
                                {p.Address, p.EditValue}
                            });
                    }
                }
            });
        }

        private void SaveDataFile()
        {
            // This also holds for an empty parameter list, because All returns true when there are
            // no items.
            if (Model.Parameters.All(p => !p.EditValue.HasValue))
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.NothingToBeSaved, Resources.ParametersEditor);
                return;
            }

            // The motor name is trimmed before the motor is written into the saved file.
            Model.Motor.Name = IXDELIA.PriraDex.Global.Shared.Methods.TrimMotorName(Model.Motor.Name);
            var servoName = Model.ServoName;
            var motorName = Model.MotorName;
            var fileDialog = new SaveFileDialog
            {
                Filter = @"Parameters Data Files|*.esv3pa|All Files|*.*",
                FileName = IXDELIA.PriraDex.Global.Shared.Methods.GenerateDefaultDataFileName(Resources.ParametersData, motorName, servoName)
            };

            if (fileDialog.ShowDialog() == true)
            {
                var fileName = fileDialog.FileName;
                // _currentServoNumber is the servo number recorded in the file. Import sets it
                // from the file it loads.
                var parameters = SavedParameters.CreateSavedParameters(_currentServoNumber, Model.Motor, Model.Parameters, servoName);

                IXDELIA.PriraDex.Global.Shared.Methods.SerializeObjectToXml(parameters, fileName);
                // Open the containing folder after the file is saved successfully 
                IXDELIA.PriraDex.Global.Shared.Methods.OpenContainingFolder(fileName);
                // PreviewClose's SaveParameters reads this flag so that it does not show the save
                // dialog a second time.
                _dataHasBeenSaved = true;

                // Offline only, saved edit values become each parameter's Value. A failure is
                // logged for that parameter and does not stop the others.
                if (Instances.CurrentDevice.ServoStatus == ServoStatus.Offline)
                {
                    foreach (var parameter in Model.Parameters)
                    {
                        if (parameter.EditValue.HasValue)
                        {
                            try
                            {
                                parameter.Value = parameter.EditValue;
                            }
                            catch (ArgumentOutOfRangeException e)
                            {
                                Logger.Error(e, $"{parameter.EditValue} is out of {parameter.PrimaryNo} {parameter.SubNo} {parameter.Name} range, " +
                                                 $", servo status is {Instances.CurrentDevice.ServoStatus}.");
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, $"Set parameter {parameter.PrimaryNo} {parameter.SubNo} {parameter.Name} value to {parameter.EditValue} failed, servo status is {Instances.CurrentDevice.ServoStatus}.");
                            }
                        }
                    }
                }

                // update parameter cache
                foreach (var p in Model.Parameters)
                {
                    // Top-level edit values are written into the cache, updating an existing entry
                    // or adding a new one. Entries for parameters that are now empty are not
                    // removed.
                    if (!p.SubNo.HasValue)
                    {
                        if (p.EditValue.HasValue)
                        {
                            var foundCache = Model.ParametersCache.FirstOrDefault(pc => pc.ContainsKey(p.Address));
                            if (foundCache != null)
                            {
                                foundCache[p.Address] = p.EditValue;
                            }
                            else
                            {
                                Model.ParametersCache.Add(new Dictionary<int, int?> { { p.Address, p.EditValue } });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares the servo's own minimum and maximum for each top-level parameter with the
        /// database range. For each parameter, it writes the address to the range-request command,
        /// then reads the minimum and maximum commands. When the servo is not Online, no parameter
        /// is checked and the "checking done" message appears.
        /// </summary>
        private async void CheckParametersRange()
        {
            Model.BusyIndicatorHeader = Resources.CheckingParametersRange;
            Model.IsBusy = true;
            ReportProgress(0);

            var confictParameters = new List<ConflictRangeParameterDescription>();
            try
            {
                for (int i = 0; i < Model.Parameters.Count; i++)
                {
                    ReportProgress((double) i / Model.Parameters.Count);

                    var p = Model.Parameters[i];
                    if (!p.SubNo.HasValue)
                    {
                        if (Instances.CurrentDevice.ServoStatus == ServoStatus.Online)
                        {
                            await Instances.Adapter.WriteAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Parameter_RequestToReadRangeCommand,p.Address,Model.Motor.AxisNumber);
                            var servoMinimum = await Instances.Adapter.ReadAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Parameter_ReadMinimumCommand, Model.Motor.AxisNumber);
                            var servoMaximum = await Instances.Adapter.ReadAsync(Instances.CurrentDevice.ServoConfiguration.ServoAddresses.Parameter_ReadMaximumCommand, Model.Motor.AxisNumber);

                            if (p.DataType == DataType.Int16)
                            {
                                // Int16 ranges are cast to short before comparing, so a raw 65535
                                // is compared as -1.
                                servoMinimum = (short) servoMinimum;
                                servoMaximum = (short) servoMaximum;
                            }

                            if (servoMinimum != p.MinValue || servoMaximum != p.MaxValue)
                            {
                                confictParameters.Add(new ConflictRangeParameterDescription(p,servoMinimum,servoMaximum));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The first failure ends the whole check, and no partial conflict list is shown.
                Model.IsBusy = false;
                Logger.Error(e, "Failed to check parameters range.");
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadParameters, Resources.ParametersEditor);
                return;
            }
            Model.IsBusy = false;

            if (confictParameters.Any())
            {
                // Each conflict's ToString text is placed on its own line of the error message.
                var message = string.Join("\n", confictParameters);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, message, Resources.ParametersEditor);
            }
            else
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Information, Resources.CheckingDone, Resources.ParametersEditor);
            }
        }
    }
}
