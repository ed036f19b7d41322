namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    /// <summary>
    /// What a parameter edit box shows beside its value; All shows both the range and the unit.
    /// </summary>
    public enum ShowRangeUnit
    {
        All
    }
}
