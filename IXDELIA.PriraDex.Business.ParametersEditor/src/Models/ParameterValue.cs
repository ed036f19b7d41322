namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// One saved parameter value, keyed by its register address.
    /// </summary>
    public class ParameterValue
    {
        public int Address { get; set; }

        public int Value { get; set; }
    }
}
