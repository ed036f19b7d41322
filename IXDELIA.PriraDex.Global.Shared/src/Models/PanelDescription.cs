using System;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// Names an open panel: its view type and the motor it was opened for.
    /// </summary>
    public class PanelDescription
    {
        public Type ViewType { get; set; }

        public Motor Motor { get; set; }

        public int HashCode { get; set; }
    }
}
