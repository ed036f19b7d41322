/*
 * Resolves and assigns which of eight per-axis input ports carries the origin and near-point
 * signals. The read methods fetch an axis's port-to-signal table from a MainPanelViewModel owned
 * by the module. They reject tables that give two ports the same value, then return the index of
 * the first port holding the wanted signal. The write methods pass a port index and a text label
 * to the same view model.
 */
using IXDELIA.PriraDex.Business.Di.Views;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using System.Windows.Controls;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Business.Di.ViewModels;
using System.IO;

namespace IXDELIA.PriraDex.Business.Di
{
    public class DiModule : IDiModule, IModule
    {
        /// <summary>
        /// Only the first eight entries of the fetched table are examined; a shorter table throws,
        /// and the read methods surface that as IOException.
        /// </summary>
        private const int InputPortCount = 8;
        private const uint OriginSignal = 14u;
        private const uint NearPointSignal = 13u;

        private readonly MainPanelViewModel _mainPanelViewModel;

        public DiModule()
        {
            _mainPanelViewModel = new MainPanelViewModel();
        }

        /// <summary>
        /// Returns NOT_DEFINED_PORT when two of the eight entries are equal or when none equals
        /// OriginSignal; for example, entries 3, 14, 5, … with no repeats give port 1.
        /// </summary>
        public async Task<HomeInputPort> ReadOrgPort(uint axisNumber)
        {
            HomeInputPort port = HomeInputPort.NOT_DEFINED_PORT;
            try
            {
                var homeInputPorts = await _mainPanelViewModel.GetPnBitData(axisNumber);

                for (int i = 0; i < InputPortCount; i++)
                {
                    // Pairwise check: any repeated value, even one unrelated to the wanted signal,
                    // makes the mapping ambiguous and ends the search.
                    for (int j = i + 1; j < InputPortCount; j++)
                    {
                        if (homeInputPorts[i] == homeInputPorts[j])
                        {
                            return port;
                        }
                    }
                }

                for (int i = 0; i < InputPortCount; i++)
                {
                    if (homeInputPorts[i] == OriginSignal)
                    {
                        port = (HomeInputPort)i;
                        break;
                    }
                }

                return port;
            }
            catch
            {
                // Any failure while reading or scanning is rethrown as a plain IOException.
                throw new IOException();
            }
        }

        /// <summary>
        /// Same rules as ReadOrgPort, but searches for NearPointSignal instead.
        /// </summary>
        public async Task<HomeInputPort> ReadShomPort(uint axisNumber)
        {
            HomeInputPort port = HomeInputPort.NOT_DEFINED_PORT;
            try
            {
                var homeInputPorts = await _mainPanelViewModel.GetPnBitData(axisNumber);

                for (int i = 0; i < InputPortCount; i++)
                {
                    for (int j = i + 1; j < InputPortCount; j++)
                    {
                        if (homeInputPorts[i] == homeInputPorts[j])
                        {
                            return port;
                        }
                    }
                }

                for (int i = 0; i < InputPortCount; i++)
                {
                    if (homeInputPorts[i] == NearPointSignal)
                    {
                        port = (HomeInputPort)i;
                        break;
                    }
                }

                return port;
            }
            catch
            {
                throw new IOException();
            }
        }

        /// <summary>
        /// The port enum is sent as its integer index, with the label naming which signal to
        /// assign.
        /// </summary>
        public async Task WriteOrgPort(HomeInputPort port, uint axisNumber)
        {
            await _mainPanelViewModel.SetPnByPortBitFromPageTurnZero((int)port, "ORG", axisNumber);
        }

        public async Task WriteShomPort(HomeInputPort port, uint axisNumber)
        {
            await _mainPanelViewModel.SetPnByPortBitFromPageTurnZero((int)port, "SHOM", axisNumber);
        }
    }
}
