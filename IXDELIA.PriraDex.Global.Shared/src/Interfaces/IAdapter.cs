using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using Models;

    /// <summary>
    /// A device link addressed per axis. Every read and write overload defaults axisNumber to 0, so
    /// leaving it out always targets axis 0, even on a multi-axis drive. Values pass as int in both
    /// directions. The list-based reads and the pair-based writes are the only calls that take a
    /// CancellationToken and an IProgress&lt;double&gt;. The single-value calls cannot be cancelled
    /// and report no progress. Writes can be keyed by register address or by Command, and each has
    /// both a single-value form and a multi-value form. SetConfiguration comes before Open.
    /// </summary>
    public interface IAdapter : IDisposable
    {
        /// <summary>
        /// Set the configuration of device, axis and other. Before calling the Open method.
        /// </summary>
        /// <param name="configuration">connectivity configuration</param>
        void SetConfiguration(Configuration configuration);

        /// <summary>
        /// Open the current device.
        /// </summary>
        void Open();

        /// <summary>
        /// Indicating whether the current device is opened.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Close or dispose the current device.
        /// </summary>
        void Close();

        /// <summary>
        /// Read the value by specifying the Register Address asynchronously.
        /// </summary>
        /// <param name="address">register address of device</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <returns>data read</returns>
        Task<int> ReadAsync(uint address, uint axisNumber = 0);

        /// <summary>
        /// Read the value by specifying the Command asynchronously.
        /// </summary>
        /// <param name="command">ServoCommand</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <returns>data read</returns>
        Task<int> ReadAsync(Command command, uint axisNumber = 0);

        /// <summary>
        /// Read the values by specifying the Register Addresses asynchronously.
        /// </summary>
        /// <param name="addresses">a collection of  register address of device</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress report</param>
        /// <returns>data read</returns>
        Task<int[]> ReadAsync(IList<uint> addresses, uint axisNumber = 0, CancellationToken token = default(CancellationToken), IProgress<double> progress = null);

        /// <summary>
        /// Read the value by specifying the Command asynchronously.
        /// </summary>
        /// <param name="commands">a collection of data command</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress report</param>
        /// <returns>data read</returns>
        Task<int[]> ReadAsync(IList<Command> commands, uint axisNumber = 0, CancellationToken token = default(CancellationToken), IProgress<double> progress = null);

        /// <summary>
        /// Read values starting from the specified Register Address in the quantity specified by amount asynchronously.
        /// </summary>
        /// <param name="start">register address of device</param>
        /// <param name="count">data item count</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <returns>data read</returns>
        Task<int[]> ReadFromAsync(uint start, uint count, uint axisNumber = 0);

        /// <summary>
        /// Read values starting from the specified command in the quantity specified by amount asynchronously.
        /// </summary>
        /// <param name="start">data command</param>
        /// <param name="count">data item count</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <returns>data read</returns>
        Task<int[]> ReadFromAsync(Command start, uint count, uint axisNumber = 0);

        /// <summary>
        /// Write the value by specifying the Register Address asynchronously.
        /// </summary>
        /// <param name="address">register address of device</param>
        /// <param name="value">the value to be written</param>
        /// <param name="axisNumber">servo axis number</param>
        Task WriteAsync(uint address, int value, uint axisNumber = 0);

        /// <summary>
        /// Write the value by specifying the Command asynchronously.
        /// </summary>
        /// <param name="command">data command</param>
        /// <param name="value">the value to be written</param>
        /// <param name="axisNumber">servo axis number</param>
        Task WriteAsync(Command command, int value, uint axisNumber = 0);

        /// <summary>
        /// Write the values by specifying the pairs of register address and value asynchronously.
        /// </summary>
        /// <param name="pairs">a collection of A unit of <see cref="Tuple{T1,T2}"/> which stores register address and value</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress report</param>
        Task WriteAsync(IEnumerable<Tuple<uint, int>> pairs, uint axisNumber = 0, CancellationToken token = default(CancellationToken), IProgress<double> progress = null);

        /// <summary>
        /// Write the values by specifying the pairs of command and value asynchronously.
        /// </summary>
        /// <param name="pairs">a collection of A unit of <see cref="Tuple{T1,T2}"/> which stores register address and value</param>
        /// <param name="axisNumber">servo axis number</param>
        /// <param name="token">cancellation token</param>
        /// <param name="progress">progress report</param>
        Task WriteAsync(IEnumerable<Tuple<Command, int>> pairs, uint axisNumber = 0, CancellationToken token = default(CancellationToken), IProgress<double> progress = null);
    }
}
