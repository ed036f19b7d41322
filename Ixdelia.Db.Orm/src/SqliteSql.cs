/*
 * Binds AbstractSql to System.Data.SQLite: parameters become SQLiteParameter objects, and null
 * comparisons are rewritten before execution.
 */
using System;
using System.Data.SQLite;
using System.Data.Common;

namespace Ixdelia.Db.Orm
{
    public class SqliteSql : AbstractSql
    {
        public DbConnection Connection { get { return Conn; }}

        public SqliteSql(SQLiteConnection conn) : base(conn)
        {

        }

        /// <summary>
        /// Passes null to the base, then sets Conn here before any operation can use it.
        /// </summary>
        public SqliteSql(string connectionString) : base(null)
        {
            Conn = new SQLiteConnection(connectionString);
        }

        /// <summary>
        /// The cast assumes Conn is a SQLiteConnection.
        /// </summary>
        public void SetPassWord(string password)
        {
            SQLiteConnection c = Conn as SQLiteConnection;
            c.SetPassword(password);
        }

        protected override void AddParameters(string paraName, object value)
        {
            Commad.Parameters.Add(new SQLiteParameter() { ParameterName = paraName, Value = value });
        }

        protected override string DealWithSql(string rawSql)
        {
           // For example, ( [Name] )=(null) becomes ( [Name] )is null, and <>(null)) becomes is
           // not null).
           return rawSql.Replace("=(null)", "is null").Replace("<>(null))", "is not null)");
        }
    }
}
