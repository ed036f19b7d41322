using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;
using Prism.Events;
using System.Linq;

namespace IXDELIA.PriraDex.Data.Usb
{
    /// <summary>
    /// Prism event that carries a single argument object, so all of the payload lives in
    /// USBCommunicateEventArgs.
    /// </summary>
    public class USBCommunicateEvent : PubSubEvent<USBCommunicateEventArgs> { }

        public class USBCommunicateEventArgs
        {

        public string To { get; }

        public string From { get; }



        // A PubSubEvent can hold up maximun one param during publish.  Extend as needed.
        public USBCommunicateEventArgs(string to, string from)
            {
            To = to;
            From = from;
            }
        }

    }
