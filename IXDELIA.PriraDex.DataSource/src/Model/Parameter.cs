using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.DataSource.Model
{
    /// <summary>
    /// A row of a parameter file (Modules\DataJson\&lt;servo number&gt;_Pn.json). Name and
    /// Description are resource keys; Name_ZH/EN and Des_ZH/EN are the texts written into the
    /// resource files. A row with ParameterUpdate carries a change for some drives instead of a
    /// parameter (see ParameterDataProcess).
    /// </summary>
    public class Parameter
    {
        public int PrimaryNo { get; set; }
        public int? SubNo { get; set; }
        public Authority Authority { get; set; }
        public DataType DataType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public long MinValue { get; set; }
        public long MaxValue { get; set; }
        public long DefaultValue { get; set; }
        public string Unit { get; set; }
        public int Address { get; set; }
        public ParameterProperty Property { get; set; }
        public bool? IsInRecipe { get; set; }
        public bool NeedRestart { get; set; }
        public string Name_ZH { get; set; }
        public string Name_EN { get; set; }
        public string Des_ZH { get; set; }
        public string Des_EN { get; set; }
        public ParameterUpdate ParameterUpdate { get; set; }

        /// <summary>
        /// Prefix shown before the parameter number, as in "Pn 005.1".
        /// </summary>
        public string GetPredix()
        {
            return "Pn";
        }
    }
}
