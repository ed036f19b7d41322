/*
 * Rewrites string properties across all records of one type by swapping the first occurrence of
 * OldPart for ReplacePart. The Update overloads take one to four property selectors; each loads
 * every record, applies the selectors to each record in turn, then saves them all. SqlClient,
 * OldPart and ReplacePart must be set first; Add, Remove and Update(T) pass the record straight to
 * SqlClient.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using Ixdelia.Db.Orm.Interfaces;

namespace IXDELIA.PriraDex.Infrastructure.Upgrade
{
    public class SqlUpgadeHelper
    {
        public ISql SqlClient { get; set; }
        public string OldPart { get; set; }
        public string ReplacePart { get; set; }

        /// <summary>
        /// Every record is changed first and saved only after all changes succeeded. If one record
        /// lacks OldPart, the exception stops the method before any record is saved.
        /// </summary>
        public void Update<T, T1>(Expression<Func<T, T1>> exp) where T : new()
        {
            var all = SqlClient.FindAll<T>();
            all.ForEach(s => Update<T, T1>(s, exp));
            all.ForEach(s => SqlClient.Update(s));
        }

        public void Update<T, T1, T2>(Expression<Func<T, T1>> exp1, Expression<Func<T, T2>> exp2) where T : new()
        {
            var all = SqlClient.FindAll<T>();
            all.ForEach(s =>
            {
                // Selectors run in order on the same record, so naming one property twice replaces
                // two occurrences.
                Update<T, T1>(s, exp1);
                Update<T, T2>(s, exp2);
            });
            all.ForEach(s => SqlClient.Update(s));
        }

        public void Update<T, T1, T2, T3>(Expression<Func<T, T1>> exp1, Expression<Func<T, T2>> exp2,
            Expression<Func<T, T3>> exp3) where T : new()
        {
            var all = SqlClient.FindAll<T>();
            all.ForEach(s =>
            {
                Update<T, T1>(s, exp1);
                Update<T, T2>(s, exp2);
                Update<T, T3>(s, exp3);
            });
            all.ForEach(s => SqlClient.Update(s));
        }

        public void Update<T, T1, T2, T3, T4>(Expression<Func<T, T1>> exp1, Expression<Func<T, T2>> exp2,
            Expression<Func<T, T3>> exp3, Expression<Func<T, T4>> exp4) where T : new()
        {
            var all = SqlClient.FindAll<T>();
            all.ForEach(s =>
            {
                Update<T, T1>(s, exp1);
                Update<T, T2>(s, exp2);
                Update<T, T3>(s, exp3);
                Update<T, T4>(s, exp4);
            });
            all.ForEach(s => SqlClient.Update(s));

        }

        public void Add<T>(T t)
        {
            SqlClient.Insert(t);
        }

        public void Remove<T>(T t)
        {
            SqlClient.Delete(t);
        }

        public void Update<T>(T t)
        {
            SqlClient.Update(t);
        }


        private void Update<T, T1>(T t, Expression<Func<T, T1>> exp)
        {
            // The selector must be a plain member access such as s => s.Path. The current value
            // must be non-null, and the property must accept a string, because the result is
            // written back as one.
            var propertyName = (exp.Body as MemberExpression).Member.Name;
            var pro = typeof(T).GetProperty(propertyName);
            var value = pro.GetValue(t).ToString();
            var newValue = ReplaceFirstPart(value, OldPart, ReplacePart);
            // Prints each old and new value, so every rewrite can be checked on the console.
            Console.WriteLine(value + "---" + newValue);
            pro.SetValue(t, newValue);
        }

        /// <summary>
        /// 替换开始的路径 
        /// </summary>
        /// <param name="rowString"></param>
        /// <param name="oldPart"></param>
        /// <param name="replacePart"></param>
        /// <returns></returns>
        private string ReplaceFirstPart(string rowString, string oldPart, string replacePart)
        {
            // Ordinal match on the first occurrence anywhere in the string, not only at its start:
            // "/old/a" with OldPart "/old" and ReplacePart "/new" gives "/new/a".
            int index = rowString.IndexOf(oldPart, StringComparison.Ordinal);
            if (index == -1)
            {
                throw new Exception("在" + rowString + "没有找到替换字符串" + oldPart);
            }
            string first = rowString.Substring(0, index);
            string end = rowString.Substring(index + oldPart.Length);
            return first + replacePart + end;
        }
    }
}
