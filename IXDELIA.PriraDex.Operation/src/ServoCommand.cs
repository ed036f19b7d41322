/*
 * Holds the integer codes that are written to the drive's MOTION_COMMAND register, where each
 * write selects one servo or jog action; the PJOG view models pick the action by writing its code.
 */
namespace IXDELIA.PriraDex.Operation
{
    /// <summary>
    /// Values written to AddressConstant.MOTION_COMMAND, as ProgrammingJOGViewModel and
    /// GantryPJOGViewModel write them.
    /// </summary>
    public static class ServoCommand
    {
        public const int CONNECT = 1;
        public const int ServoON = 2;
        public const int ServoOFF = 3;
        public const int PJOGContinuous = 4;
        public const int PJOGDisconnect = 6;
        public const int PJOGCalculate = 7;
        public const int PJOGRecover = 8;
        public const int PJOGStep = 9;
        public const int JOGP1Reciprocate = 10;
        public const int JOGRecipCancel = 11;
    }
}
