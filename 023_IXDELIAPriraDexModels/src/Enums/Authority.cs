namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// User authority. Common, Advanced and Developer keep the values of the earlier version; the
    /// other members are the names the pages use. Stored as text and read back with Enum.Parse.
    /// </summary>
    public enum Authority
    {
        Common,
        Advanced,
        Developer,
        Manufacturer,
        EquipmentManager,
        Administrator,
        Adminstrator,
        Admin,
        AdvancedUser,
        Viewer,
        ViewOnly,
        Researcher,
        Guest,
        TraceProAuthority,
        ProAuthority,
        Author,
        Operator,
        Technician,
        High,
        General,
        Engineer,
        Minimum,
        广播地址写
    }
}
