/*
 * Declares what a database client offers: reads by key, by condition or in full; insert; update
 * and delete by key or by condition; raw SQL execution; table-definition lookup; and, through
 * IDisposable, release of its resources.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;

namespace Ixdelia.Db.Orm.Interfaces
{
    public interface ISql : IDisposable
    {
        T FindByKey<T, TKey>(Expression<Func<T, TKey>> keyexp, TKey key) where T : new();
        List<T> FindAll<T>() where T : new();
        List<T> Query<T>(Expression<Func<T, bool>> condition) where T : new();
        int Insert<T>(T t);
        int Update<T>(T t);
        int Update<T>(T t, Expression<Func<T, bool>> contions);
        int Delete<T>(T t);
        int Delete<T>(Expression<Func<T, bool>> condition);
        int ExecuteSql(string sql, params DbParameter[] param);
        string GetCreateSql<T>();
        string GetCreateSql(string tableName);
    }
}
