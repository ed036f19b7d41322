/*
 * Implements IAdapter over the device created in the constructor. Axis-relative register addresses
 * become absolute by adding axisNumber times the AddressOffset from CurrentDevice. The
 * address-based methods log any failure and rethrow it as IOException with the original as inner
 * exception. The Command overloads resolve each command's address, adding the offset only when
 * NeedOffset is set, then call the address-based methods. When BitNumber is given, they extract a
 * single bit on reads or merge it into the register on writes. Batch reads and writes go through
 * Packets, check cancellation between packets, and report progress.
 */
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Logic.Adapter.Adapters
{
    public class SerialAdapter : IAdapter, IDisposable
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The <see cref="IDevice"/> driver to communicate with servo.
        /// </summary>
        private readonly IDevice _device;

        /// <summary>
        /// The device is only created here; Open must be called separately before it is opened.
        /// </summary>
        public SerialAdapter()
        {
            _device = new IXDELIA.PriraDex.Data.Modbus.Modbus();
        }

        /// <inheritdoc/>
        public bool IsOpen => _device != null && _device.IsOpen;

        /// <inheritdoc/>
        public void Close()
        {
            // A null device is skipped but success is still logged; any exception is logged and
            // rethrown as IOException.
            try
            {
                _device?.Close();
                Logger.Info("Close device successfully.");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to close device.");
                throw new IOException("Failed to close device.", e);
            }
        }

        /// <inheritdoc/>
        public void Open()
        {
            try
            {
                // Any exception from the device is logged and wrapped, so callers see IOException
                // whatever the device throws.
                _device.Open();
                Logger.Info("Open device successfully.");
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to open device.");
                throw new IOException("Failed to open device.", e);
            }
        }

        /// <inheritdoc/>
        public async Task<int> ReadAsync(uint address, uint axisNumber = 0)
        {
            try
            {
                // Absolute address = address + axisNumber * AddressOffset; e.g. address 5, axis 2,
                // offset 100 reads register 205. The offset is always applied here, unlike the
                // Command overloads, which check NeedOffset.
                int value = await _device.ReadAsync(address + axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset);
                return value;
            }
            catch (Exception e)
            {
                // The message reports the relative address and the axis, not the computed absolute
                // address.
                string message = string.Format("Failed to read value at address {0}, axisNumber {1}", address, axisNumber);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <inheritdoc/>
        public async Task<int[]> ReadAsync(IList<uint> addresses,
            uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null)
        {
            // Starts empty so the catch block can still format an address list when failure
            // happens before the array is filled.
            uint[] absoluteAddresses = new uint[0];
            try
            {
                // Apply offset to addresses
                absoluteAddresses = new uint[addresses.Count];
                for (int i = 0; i < addresses.Count; i++)
                {
                    absoluteAddresses[i] = addresses[i] +
                                           axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset;
                }

                // Generate pakets
                List<Packet> packets = Packet.Compress(absoluteAddresses.Select(x => new Packet(x, 0))).ToList();

                // Read packets
                for (int i = 0; i < packets.Count; i++)
                {
                    // Cancellation is checked only between packets and yields null instead of
                    // throwing, so callers must handle a null result.
                    if (token.IsCancellationRequested)
                    {
                        return null;
                    }

                    Packet packet = packets[i];

                    // One device call per packet reads Neighbors.Count + 1 registers starting at
                    // its Address; a packet with two neighbors returns three values.
                    int[] values = await _device.ReadAsync(packet.Address, (uint)(packet.Neighbors.Count + 1));
                    if (values == null)
                    {
                        const string message = "The return value is null.";
                        Logger.Error(message);
                        throw new IOException(message);
                    }
                    // A reply of the wrong length is rejected, because values are mapped onto the
                    // packet and its neighbors by position.
                    if (values.Length != packet.Neighbors.Count + 1)
                    {
                        string message =
                            $"Expect to read {packet.Neighbors.Count + 1} values start at {packet.Address}, but actually got {values.Length} values.";
                        Logger.Error(message);
                        throw new IOException(message);
                    }

                    // Values are stored on the packet objects themselves, which the result loop
                    // below searches by address.
                    packet.Value = values[0];
                    for (int j = 0; j < packet.Neighbors.Count; j++)
                    {
                        packet.Neighbors[j].Value = values[j + 1];
                    }

                    // Report progress
                    progress?.Report(1.0 * i / packets.Count);
                }

                // Generate result
                int[] results = new int[absoluteAddresses.Length];
                // Results follow the caller's order: each requested absolute address is looked up
                // among the packets and their neighbors, and an address matched by no packet stays
                // 0.
                for (int i = 0; i < absoluteAddresses.Length; i++)
                {
                    foreach (Packet packet in packets)
                    {
                        if (packet.Address == absoluteAddresses[i])
                        {
                            results[i] = packet.Value;
                            break;
                        }
                        foreach (Packet neighbor in packet.Neighbors)
                        {
                            if (neighbor.Address == absoluteAddresses[i])
                            {
                                results[i] = neighbor.Value;
                                break;
                            }
                        }
                    }
                }

                // Progress inside the loop reports i / count before each increment, e.g. 0, 0.25,
                // 0.5, 0.75 for four packets, so 1.0 is reported only here, after all reads.
                progress?.Report(1.0);

                return results;
            }
            catch (Exception e)
            {
                // Unlike the single read, this message lists absolute addresses, or none if
                // failure came before they were computed.
                string message = string.Format("Failed to read values at addresses [{0}], axisNumber {1}.", String.Join(",", absoluteAddresses), axisNumber);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <inheritdoc/>
        public async Task<int[]> ReadFromAsync(uint start, uint count, uint axisNumber = 0)
        {
            // Apply offset to start address
            start += axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset;
            // Collect absolute addresses
            uint[] absoluteAddresses = new uint[count];
            for (int i = 0; i < count; i++)
            {
                absoluteAddresses[i] = (uint)(start + i);
            }
            
            try
            {
                // Start already includes the axis offset, so one call reads count consecutive
                // registers; e.g. start 10, count 4, axis 1, offset 100 reads registers 110 to
                // 113.
                int[] values = await _device.ReadAsync(start, count);
                if (values == null)
                {
                    const string message = "The return value is null.";
                    Logger.Error(message);
                    throw new IOException(message);
                }
                if (values.Length != count)
                {
                    string message =
                        $"Expect to read {count} values start from {start}, but actually got {values.Length} values.";
                    Logger.Error(message);
                    throw new IOException(message);
                }

                return values;
            }
            catch (Exception e)
            {
                // Here start is the offset-adjusted address, not the one the caller passed.
                string message = string.Format("Failed to read {0} values start from address {1}, axisNumber {2}.", count, start, axisNumber);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <exception cref="IOException">Unable to set configuration.</exception>
        public void SetConfiguration(Configuration configuration)
        {
            try
            {
                _device.SetConfiguration(configuration);
            }
            catch (Exception e)
            {
                string message = String.Format("Failed to set configuration {0}.", configuration);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <inheritdoc/>
        public async Task WriteAsync(uint address, int value, uint axisNumber = 0)
        {
            try
            {
                // The offset is always applied, as in the single-address read.
                await _device.WriteAsync(address + axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset, value);
            }
            catch (Exception e)
            {
                string message = string.Format("Failed to write value {0} to address {1}, axisNumber {2}.", value, address, axisNumber);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <inheritdoc/>
        public async Task WriteAsync(IEnumerable<Tuple<uint, int>> pairs,
            uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null)
        {
            // Apply offset to addresses
            List<Tuple<uint, int>> pairsList = new List<Tuple<uint, int>>();
            // Offsets are applied before the try block, so an exception here, for instance while
            // reading the configuration, propagates without being logged or wrapped.
            pairs.ForEach(p =>
                pairsList.Add(Tuple.Create(p.Item1 + axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset,
                    p.Item2)));
            try
            {
                // Get packets
                List<Packet> packets =
                    Packet.Compress(pairsList.Select(x => new Packet(x.Item1, x.Item2))).ToList();

                // Write packets
                for (int i = 0; i < packets.Count; i++)
                {
                    // Cancellation returns normally between packets, so earlier packets stay
                    // written and no exception signals the partial write.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    Packet packet = packets[i];
                    // Each packet is sent as one block: its own value first, then its neighbors'
                    // values in order, e.g. three consecutive registers for a packet with two
                    // neighbors.
                    int[] values = new int[packet.Neighbors.Count + 1];
                    values[0] = packet.Value;
                    for (int j = 0; j < packet.Neighbors.Count; j++)
                    {
                        values[j+1] = packet.Neighbors[j].Value;
                    }
                    await _device.WriteAsync(packet.Address, values);

                    // Report progress
                    progress?.Report(1.0 * i / packets.Count);
                }

                progress?.Report(1.0);
            }
            catch (Exception e)
            {
                // Addresses in the message are absolute, and values and addresses are listed in
                // input order.
                string message = String.Format("Failed to write values [{0}] to address [{1}], axisNumber {2}.",
                    string.Join(",", pairsList.Select(x => x.Item2)),
                    string.Join(",", pairsList.Select(x => x.Item1)), axisNumber);
                Logger.Error(e, message);
                throw new IOException(message, e);
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="SerialAdapter"/> class.
        /// </summary>
        public void Dispose()
        {
            _device?.Dispose();
        }

        /// <inheritdoc/>
        public async Task<int> ReadAsync(Command command, uint axisNumber = 0)
        {
            // A null command is reported as IOException, the same exception type used for device
            // failures.
            if (command == null)
            {
                IOException e = new IOException("Command cannot be null");
                Logger.Error(e);
                throw e;
            }

            // Without NeedOffset the axis becomes 0, so every axis reads the same unshifted
            // register. The raw register value is then narrowed to one bit when BitNumber is set.
            int value = await ReadAsync(command.Address, (uint)(command.NeedOffset ? axisNumber : 0));
            return GetBitValue(value, command);
        }

        /// <inheritdoc/>
        public async Task<int[]> ReadAsync(IList<Command> commands,
            uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null)
        {
            IOException e;

            // A single null fails the whole batch before any device access.
            if (commands.Contains(null))
            {
                e = new IOException("Command cannot be null");
                Logger.Error(e);
                throw e;
            }

            // Offsets are already added here, so the inner read gets axis 0 and does not add them
            // twice.
            List<uint> addresses = commands.Select(c => ConvertCommandToAddress(c, axisNumber)).ToList();
            // Progress is not forwarded, and a cancelled inner read returns null, which is passed
            // on to the caller.
            int[] values = await ReadAsync(addresses, 0, token);
            if (values == null)
            {
                return null;
            }

            int[] results = new int[addresses.Count];
            for (int i = 0; i < addresses.Count; i++)
            {
                // values line up with commands by index because the inner read returns results in
                // request order.
                results[i] = GetBitValue(values[i], commands[i]);
            }

            return results;
        }

        /// <inheritdoc/>
        public async Task<int[]> ReadFromAsync(Command start, uint count, uint axisNumber = 0)
        {
            if (start == null)
            {
                IOException exception = new IOException("Command cannot be null");
                Logger.Error(exception);
                throw exception;
            }

            // Every value in the range goes through the same bit extraction, using start's
            // BitNumber and DataType.
            int[] values = await ReadFromAsync(start.Address, count, axisNumber: start.NeedOffset ? axisNumber : 0);
            return values.Select(v => GetBitValue(v, start)).ToArray();
        }

        /// <inheritdoc/>
        public async Task WriteAsync(Command command, int value, uint axisNumber = 0)
        {
            if (command == null)
            {
                IOException exception = new IOException("Command cannot be null");
                Logger.Error(exception);
                throw exception;
            }

            // Resetting the axis makes both the read and the write below use the unshifted
            // register.
            if (!command.NeedOffset)
            {
                axisNumber = 0;
            }

            if (command.BitNumber != null)
            {
                // The full register is read by address, so newValue starts from the whole
                // register value.
                int origin = await ReadAsync(command.Address, axisNumber);
                uint newValue = (uint)origin;
                // The full register value is modified through SetNumberBit at BitNumber, using the
                // command's DataType base, and then written back to the same address and axis.
                Methods.SetNumberBit(ref newValue, (int)command.BitNumber.Value, (uint)value, command.DataType.ToBase());
                await WriteAsync(command.Address, (int)newValue, axisNumber);
            }
            else
            {
                await WriteAsync(command.Address, value, axisNumber);
            }
        }

        /// <inheritdoc/>
        public async Task WriteAsync(IEnumerable<Tuple<Command, int>> pairs,
            uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null)
        {
            // pairs is materialized once, so the null check and the loop below see the same items
            // even if it is a lazy sequence.
            Tuple<Command, int>[] commandsArray = pairs as Tuple<Command, int>[] ?? pairs.ToArray();
            if (commandsArray.Any(p => p.Item1 == null))
            {
                IOException exception = new IOException("Command cannot be null");
                Logger.Error(exception);
                throw exception;
            }

            List<Tuple<uint, int>> addressesPairs = new List<Tuple<uint, int>>(commandsArray.Length);
            foreach (Tuple<Command, int> pair in commandsArray)
            {
                Command command = pair.Item1;
                // Absolute address: the offset is added only for commands with NeedOffset.
                uint address = ConvertCommandToAddress(command, axisNumber);
                if (command.BitNumber != null)
                {
                    // The whole register is read.
                    int origin = await ReadAsync(address);
                    // address is already absolute, so ReadAsync uses its default axis 0; each bit
                    // command costs one device read before the batched write.
                    uint newValue = (uint)origin;
                    Methods.SetNumberBit(ref newValue, (int)command.BitNumber.Value, (uint)pair.Item2, command.DataType.ToBase());
                    addressesPairs.Add(Tuple.Create(address, (int)newValue));
                }
                else
                {
                    addressesPairs.Add(Tuple.Create(address, pair.Item2));
                }
            }

            // Axis 0 because addresses are already absolute; the token and progress cover only
            // this batched write, not the reads above.
            await WriteAsync(addressesPairs, 0, token, progress);
        }

        /// <summary>
        /// Example: Address 5 with NeedOffset, axis 3 and offset 20 gives 65; without NeedOffset it
        /// stays 5.
        /// </summary>
        private static uint ConvertCommandToAddress(Command command, uint axisNumber)
        {
            uint address = command.Address;
            if (command.NeedOffset)
            {
                address += axisNumber * CurrentDevice.ServoConfiguration.AxisInfomation.AddressOffset;
            }

            return address;
        }

        /// <summary>
        /// A null command, or one without BitNumber, returns the raw value unchanged; otherwise
        /// only the bit at BitNumber is returned via GetNumberBit.
        /// </summary>
        private static int GetBitValue(int value, Command command)
        {
            if (command != null)
            {
                if (command.BitNumber != null)
                {
                    return (int)Methods.GetNumberBit((uint)value, (int)command.BitNumber.Value, command.DataType.ToBase());
                }
            }

            return value;
        }
    }
}
