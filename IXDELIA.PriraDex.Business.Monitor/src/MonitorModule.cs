/*
 * Declares MonitorModule as an empty class that implements IModule and adds no members of its own.
 */
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using System.Windows;

namespace IXDELIA.PriraDex.Business.Monitor
{
    public class MonitorModule : IModule
    {
    }
}
