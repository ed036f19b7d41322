/*
 * Holds an axis's Pn parameter values as a flat int array, serialized as repeated Pn elements.
 */
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    //参数相关
    [XmlRoot("ServoParasData")]
    public class ServoParasData
    {
        public ServoParasData()
        {
            // Starts with 1000 entries; the loop only restates the zero fill new arrays already
            // have.
            Pn = new int[1000];
            for (int i = 0; i < 1000; i++)
            {
                Pn[i] = 0;
            }
        }

        [XmlElement("Pn")]
        public int[] Pn { get; set; }
    }
}
