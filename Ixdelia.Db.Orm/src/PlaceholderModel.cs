/*
 * Declares PlaceholderModel, a public class with no members.
 */
namespace Ixdelia.Db.Orm
{
    public class PlaceholderModel
    {
    }
}
