/*
 * Contract for a byte channel that can be opened, closed, queried for state, read and written by
 * count, with identifying text.
 */
using System.IO;

namespace IXDELIA.PriraDex.Data.Usb
{
    public interface ICommunication
    {


        FileAccess AccessMode { get;set; }


        string Id { get; }
        string Description { get; }

        void Open();
        bool IsOpen();
        void Close();
        int Read(byte[] buffer, int count);
        int Write(byte[] buffer, int count);
    }
}
