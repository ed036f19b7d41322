/*
 * Three channel choices with implicit values 0, 1 and 2.
 */
namespace IXDELIA.PriraDex.Monitor.DataModels.Enumerations
{
    public enum ChannelCombination
    {
        Channel_Com1,
        Channel_Com2,
        Channel_Com3
    }
}
