/*
 * Creates a client for the SQLite file Data/PriraDex.sqlite, opened writable. The shared default
 * password is set on the connection before it is handed over unopened.
 */
using Ixdelia.Db.Orm.Interfaces;
using System.Data.SQLite;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;

namespace Ixdelia.Db.Orm
{
    public static class SqlService
    {
        public static ISql GetClient()
        {
            string sqliteFile = "Data/PriraDex.sqlite";
            SQLiteConnection conn = new SQLiteConnection($"Data Source={sqliteFile}; Read Only=False");
            conn.SetPassword(ConstantValues.DefaultDatabasePassword);
            return new SqliteSql(conn);
        }
    }
}
