namespace IXDELIA.PriraDex.Modbus.Rtu
{
    /// <summary>
    /// The module's reply to an AT command: Success when it ends with "OK", Value the text it
    /// returned (or the error text).
    /// </summary>
    public class ATResponse
    {
        public bool Success { get; set; }

        public string Value { get; set; }
    }
}
