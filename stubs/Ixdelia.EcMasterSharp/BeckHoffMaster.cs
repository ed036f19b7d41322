// Stand-in for the maker's EtherCAT master library Ixdelia.EcMasterSharp, which cannot be had.
// A device stand-in: with no EtherCAT adapter driver here, Init finds no slave, the bus never
// reaches OP and no SDO transfer succeeds, so the project's no-slave path runs. Only the members
// the project calls are here.
using System;
using System.Collections.Generic;

namespace Ixdelia.EcMasterSharp
{
    public enum SlaveState
    {
        INIT,
        OP,
        Broken
    }

    /// <summary>A slave found on the bus.</summary>
    public class Slave
    {
        public Slave(int slaveIndex, string slaveName)
        {
            SlaveIndex = slaveIndex;
            SlaveName = slaveName;
        }

        public int SlaveIndex { get; }

        public string SlaveName { get; }
    }

    /// <summary>EtherCAT master on the adapter with MAC address <see cref="MacId"/>, configured by an ENI file.</summary>
    public class BeckHoffMaster
    {
        private readonly List<Slave> _slaves = new List<Slave>();
        private SlaveState _state = SlaveState.INIT;

        public byte[] MacId { get; set; }

        public string EniFilePath { get; set; }

        public IEnumerable<Slave> Slaves => _slaves;

        /// <summary>Raised with the new state when the bus state changes.</summary>
        public event Action<object, SlaveState> StateChangeNotify;

        /// <summary>Opens the adapter and scans the bus; no adapter driver is here, so no slave is found.</summary>
        public void Init()
        {
            _slaves.Clear();
        }

        public void Close()
        {
            _slaves.Clear();
            _state = SlaveState.INIT;
        }

        /// <summary>Requests a state of the slaves from <paramref name="slaveIndex"/>; with no slave the bus stays in INIT.</summary>
        public void SetSlaveState(int slaveIndex, SlaveState state)
        {
            if (_slaves.Count == 0 || _state == state) return;
            _state = state;
            StateChangeNotify?.Invoke(this, state);
        }

        public SlaveState GetCurrentState()
        {
            return _state;
        }

        /// <summary>Reads an object into <paramref name="data"/>; false when the slave does not answer.</summary>
        public bool ReadSdo(ushort slaveIndex, ushort index, ushort subIndex, byte[] data)
        {
            return false;
        }

        /// <summary>Writes <paramref name="data"/> to an object; false when the slave does not answer.</summary>
        public bool WriteSdo(ushort slaveIndex, ushort index, ushort subIndex, byte[] data)
        {
            return false;
        }
    }
}
