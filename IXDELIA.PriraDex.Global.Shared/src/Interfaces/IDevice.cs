namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using Models;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Unlike IAdapter, this takes no axis number, cancellation token or progress report. Reads and
    /// writes are addressed by raw register only. The two-argument ReadAsync and the array
    /// WriteAsync handle several values in one call. SetConfiguration comes before Open.
    /// </summary>
    public interface IDevice : IDisposable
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
        /// <returns>data read</returns>
        Task<int> ReadAsync(uint address);

        /// <summary>
        /// Read the values by specifying the Register Addresses asynchronously.
        /// </summary>
        /// <param name="address">register address of device</param>
        /// <param name="number">numbers</param>
        /// <returns>data read</returns>
        Task<int[]> ReadAsync(uint address, uint number);

        /// <summary>
        /// Write the value by specifying the Register Address asynchronously.
        /// </summary>
        /// <param name="address">register address of device</param>
        /// <param name="data">the data to be written</param>
        Task WriteAsync(uint address, int data);

        /// <summary>
        /// Write the value by specifying the Register Address asynchronously.
        /// </summary>
        /// <param name="address">register address of device</param>
        /// <param name="data">the data to be written</param>
        Task WriteAsync(uint address, int[] data);
    }
}
