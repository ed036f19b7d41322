namespace IXDELIA.PriraDex.Operation
{
    /// <summary>
    /// Drive registers of the PJOG pages, the addresses ProgrammingJOGViewModel and
    /// GantryPJOGViewModel write as numbers.
    /// </summary>
    public static class AddressConstant
    {
        /// <summary>
        /// Status word; bits 11 to 14 hold the drive state (3: ready for servo on).
        /// </summary>
        public const uint DRIVER_STATUS = 0x0F01;

        /// <summary>
        /// Takes the ServoCommand values.
        /// </summary>
        public const uint MOTION_COMMAND = 4192;

        /// <summary>
        /// Shifted right by 6 it is 1 once a PJOG calculation is done; the timings follow at
        /// 4194 to 4199.
        /// </summary>
        public const uint MOTION_STATUS = 4193;

        /// <summary>
        /// 1 while the servo is on.
        /// </summary>
        public const uint SON_STATUS = 5890;
    }
}
