/*
 * Implements IModule for this data layer and declares no members of its own.
 */
namespace IXDELIA.PriraDex.Data.Sqlite
{
    using Global.Shared.Interfaces;

    public class SqliteModule : IModule
    {
    }
}
