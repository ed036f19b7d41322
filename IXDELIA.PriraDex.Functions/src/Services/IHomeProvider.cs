/*
 * Names the home operations and declares asynchronous write and read calls keyed by operation. It
 * also declares a call that takes an IServo.
 */
using IXDELIA.Controls;
using IXDELIA.PriraDex.Models.Device;
using System.Threading.Tasks;


namespace IXDELIA.PriraDex.Functions.Services
{
    public enum HomeOperation
    {
        Home_Connect,
        Home_Run,
        Home_Stop,
        Home_ServoOn,
        Home_ServoOff,
        Home_Exit,
        Home_OpStatus,
        Home_State
    }

    public interface IHomeProvider
    {
        Task WriteAddress(HomeOperation operation);
        Task<int> ReadAddress(HomeOperation operation);
        void InitializeServo(IServo servo);
    }
}
