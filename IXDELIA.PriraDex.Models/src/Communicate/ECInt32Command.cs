 /*
  * EtherCAT command for a 4-byte object, using the base read and write unchanged.
  */
 namespace IXDELIA.PriraDex.Models.Communicate
{
    public sealed class ECInt32Command : ECCommand<int>
    {
    }
}
