/*
 * Holds a process-wide map from type to table name that AbstractSql.GetTableName checks first.
 * AddOrUpdate replaces an existing entry, and an unregistered type yields an empty string.
 */
using System;
using System.Collections.Generic;

namespace Ixdelia.Db.Orm
{
    public static class TableMapper
    {
        public static Dictionary<Type, string> mappings = new Dictionary<Type, string>();

        public static void AddOrUpdate(Type t, string name)
        {
            if(mappings.ContainsKey(t))
            {
                mappings[t] = name;
            }
            else
            {
                mappings.Add(t, name);
            }
        }
        public static string GetTableName(Type t)
        {
            if(!mappings.ContainsKey(t))
            {
                return "";
            }
            return mappings[t];
        }
    }
}
