/*
 * Runs a start, poll, stop, read sequence against an IAdapter on one axis. It writes a start
 * command, then reads a check command every 100 ms until the caller's predicate accepts the value.
 * After that it writes a stop command and returns the value of a final read command. Polling runs
 * inside Task.Run, so the caller's token can end the wait.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Logic.Adapter
{
    public static class AdapterHelper
    {
        /// <summary>
        /// Each tuple pairs a command with the value to write. Example: with match v =&gt; v == 1,
        /// check reads of 0, 0 and 1 pass through two 100 ms delays before stop is written and the
        /// result is read.
        /// </summary>
        public static async Task<int> StartCheckStopReturnAsync(
            IAdapter adapter,
            Tuple<Command, int> startCommand,
            Command checkCommand,
            Predicate<int> match,
            Tuple<Command, int> stopCommand,
            Command readCommand,
            uint axisNumber = 0,
            CancellationToken token = default)
        {
            if (adapter == null)
            {
                throw new ArgumentNullException(nameof(adapter));
            }

            if (startCommand == null)
            {
                throw new ArgumentNullException(nameof(startCommand));
            }

            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            if (stopCommand == null)
            {
                throw new ArgumentNullException(nameof(stopCommand));
            }

            // Start
            await adapter.WriteAsync(startCommand.Item1, startCommand.Item2, axisNumber);

            // Check
            await Task.Run(async () =>
            {
                // If cancellation is seen here, polling is skipped without throwing, and execution
                // goes on to write stop and read the result.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                while (true)
                {
                    int checkValue = await adapter.ReadAsync(checkCommand, axisNumber);
                    if (match(checkValue))
                    {
                        break;
                    }

                    // Cancelling during this delay writes stop, then the cancellation is passed on
                    // and no result is read.
                    try
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                    }
                    catch (OperationCanceledException)
                    {
                        await adapter.WriteAsync(stopCommand.Item1, stopCommand.Item2, axisNumber);
                        throw;
                    }
                }
            }, token);

            // Stop
            await adapter.WriteAsync(stopCommand.Item1, stopCommand.Item2, axisNumber);

            // Read
            int result = await adapter.ReadAsync(readCommand, axisNumber);

            return result;
        }
    }
}
