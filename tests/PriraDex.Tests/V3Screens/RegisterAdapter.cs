using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace PriraDex.Tests.V3Screens
{
    /// <summary>
    /// Test double of the earlier version's adapter: a drive's registers per axis, and every write
    /// in the order it came.
    /// </summary>
    public sealed class RegisterAdapter : IAdapter
    {
        public Dictionary<Tuple<uint, uint>, int> Registers { get; } = new Dictionary<Tuple<uint, uint>, int>();

        public List<Tuple<uint, uint, int>> Writes { get; } = new List<Tuple<uint, uint, int>>();

        public bool IsOpen => true;

        public int this[uint axisNumber, uint address]
        {
            get => Registers.TryGetValue(Tuple.Create(axisNumber, address), out var value) ? value : 0;
            set => Registers[Tuple.Create(axisNumber, address)] = value;
        }

        public void SetConfiguration(Configuration configuration)
        {
        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        public Task<int> ReadAsync(uint address, uint axisNumber = 0) => Task.FromResult(this[axisNumber, address]);

        public Task<int> ReadAsync(Command command, uint axisNumber = 0) => ReadAsync(command.Address, axisNumber);

        public Task<int[]> ReadAsync(IList<uint> addresses, uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null) =>
            Task.FromResult(addresses.Select(a => this[axisNumber, a]).ToArray());

        public Task<int[]> ReadAsync(IList<Command> commands, uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null) =>
            ReadAsync(commands.Select(c => c.Address).ToList(), axisNumber, token, progress);

        public Task<int[]> ReadFromAsync(uint start, uint count, uint axisNumber = 0) =>
            ReadAsync(Enumerable.Range((int) start, (int) count).Select(a => (uint) a).ToList(), axisNumber);

        public Task<int[]> ReadFromAsync(Command start, uint count, uint axisNumber = 0) => ReadFromAsync(start.Address, count, axisNumber);

        public Task WriteAsync(uint address, int value, uint axisNumber = 0)
        {
            Writes.Add(Tuple.Create(axisNumber, address, value));
            this[axisNumber, address] = value;
            return Task.FromResult(0);
        }

        public Task WriteAsync(Command command, int value, uint axisNumber = 0) => WriteAsync(command.Address, value, axisNumber);

        public async Task WriteAsync(IEnumerable<Tuple<uint, int>> pairs, uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null)
        {
            foreach (var pair in pairs)
            {
                await WriteAsync(pair.Item1, pair.Item2, axisNumber);
            }
        }

        public Task WriteAsync(IEnumerable<Tuple<Command, int>> pairs, uint axisNumber = 0, CancellationToken token = default, IProgress<double> progress = null) =>
            WriteAsync(pairs.Select(p => Tuple.Create(p.Item1.Address, p.Item2)), axisNumber, token, progress);
    }
}
