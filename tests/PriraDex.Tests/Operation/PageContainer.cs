using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using PriraDex.Tests.Models;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Unity;
using Xunit;

namespace PriraDex.Tests.Operation
{
    /// <summary>
    /// The Models container (ServiceLocator, ServoProvider, the connected servo list) with, in a
    /// child, what the shell registers for the pages: their own event aggregator, localization,
    /// the region manager and the disconnect command.
    /// </summary>
    internal static class PageContainer
    {
        public static UnityContainerExtension Make()
        {
            var child = new UnityContainerExtension(((UnityContainerExtension)ModelsContainer.Instance).Instance.CreateChildContainer());
            child.RegisterInstance<IContainerProvider>(child);
            child.RegisterInstance<IEventAggregator>(new EventAggregator());
            child.RegisterInstance<ILocalizationManager>(new Keys());
            child.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            child.RegisterSingleton<IRegionManager, RegionManager>();
            child.RegisterInstance(new OnDisconnectingCompositeCommand());
            return child;
        }

        /// <summary>
        /// Waits for what an async void handler of a page does, at most five seconds.
        /// </summary>
        public static async Task Until(Func<bool> done)
        {
            for (var i = 0; i < 500 && !done(); i++)
            {
                await Task.Delay(10);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Localization that gives each key back, so the culture of the test run stays as it is.
        /// </summary>
        private class Keys : ILocalizationManager
        {
            public string CurrentLanguage => "en-US";
            public IEnumerable<string> SupportedLanguages => new[] { "en-US" };
            public string GetString(string key) => key;
            public void SelectLanguage(string culture) { }
            public void LoadResourceFromExcel(string servoNumber) { }
        }
    }

    /// <summary>
    /// The drive at the other end of a link: registers by address (0 where none is set), its
    /// name, and every write kept in order.
    /// </summary>
    internal class SimulatedDrive : ICommunicateService
    {
        private readonly Dictionary<uint, int> _registers = new Dictionary<uint, int>();
        private readonly List<(uint, int)> _writes = new List<(uint, int)>();
        private readonly string _name;

        public SimulatedDrive(string name)
        {
            _name = name;
        }

        public int this[uint address]
        {
            get { lock (_registers) return _registers.TryGetValue(address, out var value) ? value : 0; }
            set { lock (_registers) _registers[address] = value; }
        }

        public (uint, int)[] TakeWrites()
        {
            lock (_registers)
            {
                var writes = _writes.ToArray();
                _writes.Clear();
                return writes;
            }
        }

        public Task<int> ReadAsync(uint address) => Task.FromResult(this[address]);

        public Task<IEnumerable<int>> ReadRangeAsync(uint startAddress, uint length) =>
            Task.FromResult(Enumerable.Range(0, (int)length).Select(i => this[startAddress + (uint)i]).ToArray().AsEnumerable());

        public Task<string> ReadStringAsync(uint startAddress, uint length) => Task.FromResult(_name);

        public Task<bool> WriteAsync(uint address, int value)
        {
            lock (_registers)
            {
                _writes.Add((address, value));
                _registers[address] = value;
            }
            return Task.FromResult(true);
        }

        public Task<bool> WriteAsync(uint address, short value) => WriteAsync(address, (int)value);

        public async Task<bool> WriteRangeAsync(IEnumerable<Tuple<uint, int>> pair, CancellationTokenSource token)
        {
            foreach (var p in pair) await WriteAsync(p.Item1, p.Item2);
            return true;
        }

        public Task<int> ReadAsync(ServoCommand servoCommand) => throw new NotSupportedException();
        public Task<IEnumerable<int>> ReadRangeAsync(ServoCommand servoCommand, uint length) => throw new NotSupportedException();
        public Task<bool> WriteAsync(ServoCommand servoCommand, int value) => throw new NotSupportedException();
        public void SetConfig(CommunicateConfig communicateConfig) { }
        public void Reconnect() { }
        public void Dispose() { }
    }
}
