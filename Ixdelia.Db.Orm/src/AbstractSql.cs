/*
 * Builds and runs SQL for plain objects by reflection. Each public operation first calls
 * OpenIfNot, which opens Conn if needed and creates a fresh command. It then builds SQL text from
 * the table name, from T's public properties (named by [Column] or by the property name) and, for
 * conditions, from the text NodeVistor renders. Values are bound through the abstract
 * AddParameters, and the finished text passes through DealWithSql before it runs. Rows read back
 * become new T instances with one property set per column.
 */
using Ixdelia.Db.Orm.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ixdelia.Db.Orm
{
    public abstract class AbstractSql : ISql
    {
        /// <summary>
        /// Shared connection used by every operation; OpenIfNot opens it on first use and Dispose
        /// disposes it.
        /// </summary>
        protected DbConnection Conn;
        /// <summary>
        /// Command of the operation in progress. AddParameters implementations add to it, so it
        /// must already be replaced by OpenIfNot before any parameter is added.
        /// </summary>
        protected DbCommand Commad;

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="paraName"></param>
        /// <param name="value"></param>
        protected abstract void AddParameters(string paraName, object value);

        /// <summary>
        /// Only stores the connection; it is not opened until the first operation.
        /// </summary>
        public AbstractSql(DbConnection _Conn)
        {
            Conn = _Conn;
        }
        /// <summary>
        /// Hook applied to the finished SQL text; the base returns it unchanged.
        /// </summary>
        protected virtual string DealWithSql(string rawSql) { return rawSql; }
        /// <summary>
        /// Deletes the row whose key column equals t's key. The first property marked [Key]
        /// supplies both the column name and the value, and a null key value is sent as DBNull.
        /// </summary>
        public virtual int Delete<T>(T t)
        {
            OpenIfNot();
            StringBuilder builder = new StringBuilder();
            string tableName = this.GetTableName<T>();
            builder.AppendLine("delete from " + tableName + " ");
            string keyName = "";
            object value = null;
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                if (property.GetCustomAttribute<System.ComponentModel.DataAnnotations.KeyAttribute>() != null)
                {
                    keyName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                    value = property.GetValue(t) ?? DBNull.Value;
                    break;
                }
            }
            // keyName stays empty when no property carries [Key], and the call ends here with an
            // exception.
            if (string.IsNullOrEmpty(keyName) || value == null)
            {
                throw new Exception("No key exsit cannot delete....");
            }
            // The key is matched by its [Column] name, else by the property name.
            builder.AppendLine("where [" + keyName + "]=@" + keyName);
            AddParameters(keyName, value);
            Commad.CommandText = builder.ToString();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return Commad.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes every row matching condition. NodeVistor writes the condition's values into the
        /// text as literals, so no parameters are added.
        /// </summary>
        public virtual int Delete<T>(Expression<Func<T, bool>> condition)
        {
            OpenIfNot();
            StringBuilder builder = new StringBuilder();
            string tableName = this.GetTableName<T>();
            builder.AppendLine("delete from " + tableName + " ");
            builder.AppendLine("where " + GetConditionString(condition));
            Commad.CommandText = builder.ToString();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return Commad.ExecuteNonQuery();
        }

        /// <summary>
        /// Reads every row of T's table into new T instances, one per row, in reader order.
        /// </summary>
        public virtual List<T> FindAll<T>() where T : new()
        {
            OpenIfNot();
            PropertyInfo[] properties = typeof(T).GetProperties();
            Commad.CommandText = "select * from " + this.GetTableName<T>();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            List<T> list = new List<T>();
            using (var reader = Commad.ExecuteReader())
            while (reader.Read())
            {
                T t = new T();
                foreach (var property in properties)
                {
                    string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                    // NULL columns are skipped, so that property keeps the value the parameterless
                    // constructor gave it. Other values are assigned without conversion, so each
                    // property type must accept the type the provider returns.
                    if(reader[proName].GetType() != typeof(System.DBNull))
                    {
                        property.SetValue(t, reader[proName] ?? null);
                    }
                }
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// Returns the first row whose column equals key, or default(T) (null for a class) when
        /// none matches. keyexp must be a plain member access such as x =&gt; x.Id; otherwise
        /// member is null and the next line throws. The member's own name is used as the column
        /// name.
        /// </summary>
        public virtual T FindByKey<T, TKey>(Expression<Func<T, TKey>> keyexp, TKey key) where T : new()
        {
            OpenIfNot();
            MemberExpression member = keyexp.Body as MemberExpression;
            string keyName = member.Member.Name;
            Commad.CommandText = "select * from " + this.GetTableName<T>() +" where "+ keyName + "=@" + keyName;
            Commad.CommandText = DealWithSql(Commad.CommandText);
            // The @ prefix matches the @keyName placeholder written into the text.
            AddParameters("@" + keyName, key);
            using (var reader = Commad.ExecuteReader())
            {
                // Only the first row is read; any further matches are ignored.
                if (!reader.Read())
                {
                    return default(T);
                }
                T t = new T();
                foreach (var property in typeof(T).GetProperties())
                {
                    string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                    if (reader[proName].GetType() != typeof(System.DBNull))
                    {
                        property.SetValue(t, reader[proName] ?? null);
                    }
                }
                return t;
            }
        }

        /// <summary>
        /// Works like FindAll with a WHERE clause rendered from condition. For example, x =&gt;
        /// x.Age &gt; 3 gives select * from T where ( [Age] )&gt;(3).
        /// </summary>
        public virtual List<T> Query<T>(Expression<Func<T, bool>> condition) where T : new()
        {
            OpenIfNot();
            var contions = GetConditionString(condition);
            Commad.CommandText = "select * from " + this.GetTableName<T>() + " where " + contions;
            Commad.CommandText = DealWithSql(Commad.CommandText);
            List<T> list = new List<T>();
            using (var reader = Commad.ExecuteReader())
            while (reader.Read())
            {
                T t = new T();
                foreach (var property in typeof(T).GetProperties())
                {
                    string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                    if (reader[proName].GetType() != typeof(System.DBNull))
                    {
                        property.SetValue(t, reader[proName] ?? null);
                    }
                }
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// Writes every non-key property of t to the row whose [Key] column equals t's key. Null
        /// values are sent as DBNull.
        /// </summary>
        public virtual int Update<T>(T t)
        {
            OpenIfNot();
            StringBuilder builder = new StringBuilder();
            string tableName = this.GetTableName<T>();
            builder.AppendLine("update " + tableName + " ");
            builder.Append("Set ");
            string keyName = "";
            object keyValue = null;
            PropertyInfo[] properties = typeof(T).GetProperties();
            int count = 0;
            foreach (PropertyInfo property in properties)
            {
                string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                if (property.GetCustomAttribute<System.ComponentModel.DataAnnotations.KeyAttribute>() != null)
                {
                    keyName = proName;
                    keyValue = property.GetValue(t) ?? DBNull.Value;
                    continue;
                }

                // ++count numbers the placeholders from 1. With properties Id [Key], Name and Age,
                // the set list is [Name]=@p1, then [Age]=@p2.
                builder.AppendLine(string.Format("[{0}]=@p{1},", proName, ++count));
                AddParameters(string.Format("@p{0}", count), (property.GetValue(t) ?? DBNull.Value));
            }
            // keyName stays empty when no property carries [Key].
            if (string.IsNullOrEmpty(keyName) || keyValue == null)
            {
                throw new Exception("No key exsit cannot update....");
            }
            // Strips the trailing comma and the line break AppendLine added, e.g. "[A]=@p1,\r\n"
            // ends as "[A]=@p1".
            builder = builder.Remove(builder.Length - 1 - Environment.NewLine.Length, 1 + Environment.NewLine.Length);
            // Puts back a line break so the where clause starts on its own line.
            builder.AppendLine();
            builder.AppendLine("where [" + keyName + "]=@" + keyName);
            AddParameters("@" + keyName, keyValue);
            Commad.CommandText = builder.ToString();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return Commad.ExecuteNonQuery();
        }

        public virtual int Update<T>(T t, Expression<Func<T, bool>> contions)
        {
            OpenIfNot();
            StringBuilder builder = new StringBuilder();
            string tableName = this.GetTableName<T>();
            builder.AppendLine("update " + tableName + " ");
            builder.Append("Set ");
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                if (property.GetCustomAttribute<System.ComponentModel.DataAnnotations.KeyAttribute>() != null)
                {
                    continue;
                }

                builder.AppendLine("[" + proName + "]=@" + proName + ",");
                AddParameters("@" + proName, (property.GetValue(t) ?? DBNull.Value));
            }
            // Same comma and line-break removal as in Update<T>(T t). No line break is put back
            // here, so the where keyword follows the last assignment after its leading spaces.
            builder = builder.Remove(builder.Length - 1 - Environment.NewLine.Length, 1 + Environment.NewLine.Length);
            builder.AppendLine("    where");
            builder.AppendLine(GetConditionString(contions));
            builder.AppendLine();
            Commad.CommandText = builder.ToString();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return Commad.ExecuteNonQuery();
        }

        /// <summary>
        /// Resolves the name in order: a name registered in TableMapper, then the [Table]
        /// attribute, then the type name. A registered empty string falls through to the attribute.
        /// </summary>
        public virtual string GetTableName<T>()
        {
            var name = TableMapper.GetTableName(typeof(T));
            if(!string.IsNullOrEmpty(name))
            {
                return name;
            }
            return (typeof(T).GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.TableAttribute>()?.Name ?? typeof(T).Name);
        }

        /// <summary>
        /// Walks condition with a fresh visitor, since a NodeVistor keeps all text it has appended.
        /// </summary>
        private static string GetConditionString<T>(Expression<Func<T, bool>> condition)
        {
            NodeVistor<T> vistor = new NodeVistor<T>();
            vistor.Visit(condition);
            return vistor.GetConditionString();
        }

        public virtual int Insert<T>(T t)
        {
            OpenIfNot();
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Insert into " + this.GetTableName<T>() +"(");
            List<string> keys = new List<string>();
            List<string> values = new List<string>();
            PropertyInfo[] properties = typeof(T).GetProperties();
            // Numbering starts at 0 here because count is incremented after use.
            int count = 0;
            foreach (PropertyInfo property in properties)
            {
                string proName = property.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.ColumnAttribute>()?.Name ?? property.Name;
                keys.Add("[" + proName + "]");
                values.Add("@p" + count);

                AddParameters("@p" + count, (property.GetValue(t) ?? DBNull.Value));
                count++;
            }
            builder.Append(string.Join(",", keys) + ") values (");
            builder.Append(string.Join(",", values));
            Commad.CommandText = builder.ToString() +")";
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return Commad.ExecuteNonQuery();
        }

        /// <summary>
        /// Opens Conn unless it is already open, and always replaces Commad. Parameters added to an
        /// earlier command therefore do not carry over.
        /// </summary>
        private void OpenIfNot()
        {
            if (Conn.State != ConnectionState.Open)
            {
                Conn.Open();
            }
            Commad = Conn.CreateCommand();
        }

        /// <summary>
        /// Runs caller-written SQL, copying each given parameter's name and value into a new
        /// provider parameter, and returns the affected row count.
        /// </summary>
        public virtual int ExecuteSql(string sql, params DbParameter[] param)
        {
            OpenIfNot();
            Commad = Conn.CreateCommand();
            Commad.CommandText = sql;
            foreach (var p in param)
            {
                AddParameters(p.ParameterName, p.Value);
            }
            var result = Commad.ExecuteNonQuery();
            Commad.CommandText = DealWithSql(Commad.CommandText);
            return result;
        }

        public virtual string GetCreateSql<T>()
        {
            // Resolves the name the same way as GetTableName.
            var tableName = this.GetTableName<T>();
            return GetCreateSql(tableName);
        }

        /// <summary>
        /// Reads the stored CREATE statement for tableName from SQLite's sqlite_master catalog; a
        /// null name is queried as an empty string.
        /// </summary>
        public virtual string GetCreateSql(string tableName)
        {
            OpenIfNot();
            Commad = Conn.CreateCommand();
            Commad.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name=@tableName";
            AddParameters("@tableName", tableName ?? "");
            using (var reader = Commad.ExecuteReader())
            {
                reader.Read();
                return reader["sql"].ToString();
            }
        }

        /// <summary>
        /// Disposes the connection that all operations share.
        /// </summary>
        public virtual void Dispose()
        {
            Conn.Dispose();
        }
    }
}
