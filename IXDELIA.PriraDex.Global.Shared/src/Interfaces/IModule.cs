namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    /// <summary>
    /// Marks the module class of a part. It carries no members; a module does its work in its
    /// constructor.
    /// </summary>
    public interface IModule
    {
    }
}
