/*
 * Implements IModule for the jog feature; its constructor is empty, so creating it does no work.
 */
using System.Windows.Controls;
using IXDELIA.PriraDex.Business.Jog.Views;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using static IXDELIA.PriraDex.Global.Shared.Events;

namespace IXDELIA.PriraDex.Business.Jog
{
    public class JogModule : IModule
    {
        public JogModule()
        {
            
        }
    }
}
