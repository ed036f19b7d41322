namespace IXDELIA.PriraDex.Models.Enums
{
    /// <summary>
    /// User authority, ordered: a common user (0) below an advanced user (1) below a
    /// researcher/manufacturer (2), the values of the earlier version. The servos start Common; the
    /// password dialog sets AdvancedUser or Researcher. The other members are the names the pages
    /// use, each one of the three levels. Stored as text and read back with Enum.Parse.
    /// </summary>
    public enum Authority
    {
        Common,
        Advanced,
        Developer,
        General = Common,
        Guest = Common,
        Operator = Common,
        Viewer = Common,
        ViewOnly = Common,
        Minimum = Common,
        AdvancedUser = Advanced,
        Technician = Advanced,
        ProAuthority = Advanced,
        Researcher = Developer,
        Manufacturer = Developer,
        High = Developer,
        EquipmentManager = Developer,
        Engineer = Developer,
        Administrator = Developer,
        Adminstrator = Developer,
        Admin = Developer,
        Author = Developer,
        TraceProAuthority = Developer,
        广播地址写 = Developer
    }
}
