namespace IXDELIA.PriraDex.Modbus.Rtu
{
    /// <summary>
    /// An AT command of the Bluetooth serial module: operation "NAME" with no parameter is the
    /// query "AT+NAME", with parameter "Drive1" the setting "AT+NAME=Drive1"; an empty operation
    /// is the bare "AT" test.
    /// </summary>
    public class ATCommand
    {
        public ATCommand(string op, string para)
        {
            Op = op;
            Para = para;
        }

        public string Op { get; }

        public string Para { get; }

        public override string ToString()
        {
            var text = string.IsNullOrEmpty(Op) ? "AT" : "AT+" + Op;
            return string.IsNullOrEmpty(Para) ? text : text + "=" + Para;
        }
    }
}
