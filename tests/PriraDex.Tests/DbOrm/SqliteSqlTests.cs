/*
 * Tests the SqliteSql object mapper on a fresh SQLite file per test. It covers insert, find by
 * key, query, update and delete by entity or by expression, table name mapping and an encrypted
 * file. OrmNullableRow reads the same OrmRow table with a nullable Value. Dispose releases pooled
 * connections before deleting the file.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Ixdelia.Db.Orm;
using Xunit;

namespace PriraDex.Tests.DbOrm
{
    public class OrmRow
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public long Value { get; set; }
    }

    [Table("OrmRow")]
    public class OrmNullableRow
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public long? Value { get; set; }
    }

    public class SqliteSqlTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own file name from a
        /// new GUID.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "orm-" + Guid.NewGuid().ToString("N") + ".sqlite");

        private SqliteSql Open(string password = null)
        {
            var conn = new SQLiteConnection("Data Source=" + file);
            var sql = new SqliteSql(conn);
            if (password != null)
            {
                sql.SetPassWord(password);
            }
            return sql;
        }

        private SqliteSql OpenWithRows()
        {
            var sql = Open();
            sql.ExecuteSql("create table OrmRow (Id integer primary key, Name text, Value integer)");
            sql.Insert(new OrmRow { Id = 1, Name = "a", Value = 10 });
            // Row 2's apostrophe and row 3's null Name are read back and matched by later queries,
            // which covers quoting and null handling.
            sql.Insert(new OrmRow { Id = 2, Name = "b'c", Value = 20 });
            sql.Insert(new OrmRow { Id = 3, Name = null, Value = 30 });
            return sql;
        }

        [Fact]
        public void InsertThenFindByKeyAndQueryByExpression()
        {
            using (var sql = OpenWithRows())
            {
                Assert.Equal("b'c", sql.FindByKey<OrmRow, long>(x => x.Id, 2).Name);
                Assert.Null(sql.FindByKey<OrmRow, long>(x => x.Id, 9));
                // Only rows 2 and 3 have Value above 10. The OR query below picks row 1 by Id and
                // row 3 by Value.
                Assert.Equal(new long[] { 2, 3 }, sql.Query<OrmRow>(x => x.Value > 10).ConvertAll(r => r.Id));
                string name = "b'c";
                Assert.Equal(2, sql.Query<OrmRow>(x => x.Name == name && x.Value >= 20).Single().Id);
                Assert.Equal(new long[] { 1, 3 }, sql.Query<OrmRow>(x => x.Id < 2 || x.Value == 30).ConvertAll(r => r.Id));
            }
        }

        [Fact]
        public void UpdateAndDeleteTouchOnlyTheRowsTheConditionNames()
        {
            using (var sql = OpenWithRows())
            {
                Assert.Equal(1, sql.Update(new OrmRow { Id = 1, Name = "z", Value = 11 }));
                Assert.Equal(11, sql.FindByKey<OrmRow, long>(x => x.Id, 1).Value);
                // With a condition, the entity's Id does not choose the rows. Both rows with Value
                // 20 and 30 take the new Name and Value, so the count is 2.
                Assert.Equal(2, sql.Update(new OrmRow { Id = 0, Name = "big", Value = 99 }, x => x.Value >= 20));
                Assert.Equal(2, sql.Query<OrmRow>(x => x.Name == "big").Count);
                // Without a condition only the key is matched, so row 1 goes. Row 2 then goes by
                // its new Value 99 and its Id, leaving row 3.
                Assert.Equal(1, sql.Delete(new OrmRow { Id = 1 }));
                Assert.Equal(1, sql.Delete<OrmRow>(x => x.Value == 99 && x.Id == 2));
                Assert.Equal(3, sql.FindAll<OrmRow>().Single().Id);
            }
        }

        [Fact]
        public void QueryMatchesANullVariableAndANullableColumn()
        {
            using (var sql = OpenWithRows())
            {
                string name = null;
                // A captured variable holding null is expected to match row 3, whose Name is null.
                Assert.Equal(3, sql.Query<OrmRow>(x => x.Name == name).Single().Id);
                // OrmNullableRow compares its long? column with 30 through the same table and
                // picks row 3.
                Assert.Equal(3, sql.Query<OrmNullableRow>(x => x.Value == 30).Single().Id);
            }
        }

        [Fact]
        public void TableCanBeDroppedAfterReadingIt()
        {
            using (var sql = OpenWithRows())
            {
                Assert.Equal(3, sql.FindAll<OrmRow>().Count);
                Assert.Equal(2, sql.FindByKey<OrmRow, long>(x => x.Id, 2).Id);
                // The drop follows the reads on the same connection. SQLite refuses it while a
                // read's statement is still open.
                sql.ExecuteSql("drop table OrmRow");
            }
        }

        [Fact]
        public void MappedTableNameIsUsed()
        {
            using (var sql = Open())
            {
                sql.ExecuteSql("create table Mapped (Id integer primary key, Name text, Value integer)");
                TableMapper.AddOrUpdate(typeof(PlaceholderModel), "Mapped");
                Assert.Equal("Mapped", sql.GetTableName<PlaceholderModel>());
                // The TableMapper entry decides the name used for PlaceholderModel, both in the
                // name lookup and in the create statement. Unmapped OrmRow keeps its class name.
                Assert.Contains("Mapped", sql.GetCreateSql<PlaceholderModel>());
                Assert.Equal("OrmRow", sql.GetTableName<OrmRow>());
            }
        }

        [Fact]
        public void PasswordSetOnNewFileOpensItAgain()
        {
            using (var sql = Open("secret"))
            {
                sql.ExecuteSql("create table OrmRow (Id integer primary key, Name text, Value integer)");
                sql.Insert(new OrmRow { Id = 5, Name = "p", Value = 1 });
            }
            using (var sql = Open("secret"))
            {
                Assert.Equal("p", sql.FindByKey<OrmRow, long>(x => x.Id, 5).Name);
            }
            using (var sql = Open())
            {
                // Without the password, the first read is expected to throw.
                Assert.ThrowsAny<Exception>(() => sql.FindAll<OrmRow>());
            }
        }

        public void Dispose()
        {
            // Pooled connections and unfinalized SQLite objects keep the file open. Clearing the
            // pools and running finalizers lets the delete through, and any IOException that
            // remains is ignored.
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { File.Delete(file); } catch (IOException) { }
        }
    }
}
