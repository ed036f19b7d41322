using IXDELIA.PriraDex.Models.Device;
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Connection
{
    /// <summary>
    /// Published by ServoProvider when a servo connects, when its link is lost, and on every poll.
    /// </summary>
    public class ConnectEvent : PubSubEvent<ConnectEventArgs>
    {
    }

    public class ConnectEventArgs
    {
        /// <summary>
        /// successful is true after a connect and while the panel is not in use; false on link loss.
        /// </summary>
        public ConnectEventArgs(bool successful, IServo connectedServo)
        {
            Successful = successful;
            ConnectedServo = connectedServo;
        }

        public bool Successful { get; }

        public IServo ConnectedServo { get; }
    }
}
