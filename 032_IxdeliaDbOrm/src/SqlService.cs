using Ixdelia.Db.Orm.Interfaces;
using System.Data.SQLite;

namespace Ixdelia.Db.Orm
{
    public static class SqlService
    {
        /// <summary>
        /// Each call creates a new connection to the fixed database file.
        /// </summary>
        public static ISql GetClient()
        {
            string sqliteFile = "Data/PriraDex.sqlite";
            SQLiteConnection conn = new SQLiteConnection($"Data Source={sqliteFile}; Read Only=False");
            conn.SetPassword("DB_PASSWORD_PLACEHOLDER");
            return new SqliteSql(conn);
        }
    }
}
