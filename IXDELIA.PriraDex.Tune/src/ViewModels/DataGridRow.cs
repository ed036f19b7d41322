/*
 * Simple mutable row with Name, Value, Unit and CaulcatedValue properties and no logic.
 */
namespace IXDELIA.PriraDex.Tune.ViewModels
{
    public class DataGridRow
    {

        public string Name { get; set; }

        public int Value { get; set; }

        public string Unit { get; set; }

        public int CaulcatedValue { get; set; }
    }

}
