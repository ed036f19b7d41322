/*
 * Declares the axis form of the IServo calls: every read, write, download, upload and command
 * sequence takes the target IAxis as its last argument, and IServo inherits all of them beside its
 * own overloads that take no axis.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Per-axis form of the servo calls: each address is moved to the given axis (see
    /// IAxisOffsetProvider) before it is sent.
    /// </summary>
    public interface IMultiAxisesServo
    {
        IEnumerable<IAxis> Axises { get; }
        List<Parameter> Parameters { get; }

        bool CanAxisServoOn(IAxis axis);
        Task Download(int pnNumber, int value, IAxis axis);
        Task<int> ReadAsync(uint address, IAxis axis);
        Task<int> ReadAsync(OldServoCommand servoCommand, IAxis axis);
        Task<int> ReadAsync(CommandKey commandKey, IAxis axis);
        Task<int> ReadNoErrorAsync(uint address, IAxis axis);
        /// <summary>
        /// length counts the values read from address onward, whereas the overload taking a list of
        /// addresses reads exactly the listed ones, in any order or spacing.
        /// </summary>
        Task<IEnumerable<int>> ReadRangeAsync(uint address, uint length, IAxis axis);
        Task<IEnumerable<int>> ReadRangeAsync(OldServoCommand servoCommand, uint length, IAxis axis);
        Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, uint length, IAxis axis);
        Task<IEnumerable<int>> ReadRangeAsync(IEnumerable<uint> addresses, IAxis axis);
        /// <summary>
        /// startCommand and stopCommand are address and value pairs, the same shape as the pairs of
        /// WriteRangeAsync; checkCommand is a single address, and match is the test applied to an
        /// int value.
        /// </summary>
        Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, IAxis axis, CancellationToken token = default(CancellationToken));
        Task<int> Upload(Parameter parameter, IAxis axis);
        Task WriteAsync(uint address, int value, IAxis axis);
        Task WriteAsync(uint address, short value, IAxis axis);
        Task WriteAsync(OldServoCommand servoCommand, int value, IAxis axis);
        Task WriteAsync(CommandKey commandKey, int value, IAxis axis);
        /// <summary>
        /// Takes a CancellationTokenSource rather than a token, unlike StartCheckStopReturnAsync,
        /// so the caller passes the source itself.
        /// </summary>
        Task WriteRangeAsync(IEnumerable<Tuple<uint, int>> pairs, CancellationTokenSource token, IAxis axis);
    }
}
