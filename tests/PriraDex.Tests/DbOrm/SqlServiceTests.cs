/*
 * Opens each parameter adjustment table through SqlService, with the working folder set to the one
 * the program runs in. The single entity type Parameter_E is mapped to each model's table in turn.
 * For model 10, the row count is compared with what DataService reads for model 10_4_1.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ixdelia.Db.Orm;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.DbEntities;
using PriraDex.Tests.DataSqlite;
using Xunit;

namespace PriraDex.Tests.DbOrm
{
    public class SqlServiceTests
    {
        /// <summary>
        /// The tables of the parameter adjustment page's models, read as the page reads them, from
        /// the program's database in the folder the program runs in.
        /// </summary>
        [Fact]
        public async Task TheParameterAdjustmentTablesOpenOnTheProgramsDatabase()
        {
            var directory = Environment.CurrentDirectory;
            // The working folder is process-wide. It is set to the folder holding Data, two levels
            // up from the database file, and restored in finally.
            Environment.CurrentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(TestDatabase.EnsureMade()));
            try
            {
                foreach (var model in new[] { "2", "10_2", "2_4_1", "10" })
                {
                    // TableMapper is shared state, so after the loop Parameter_E stays mapped to
                    // Parameter_10.
                    TableMapper.AddOrUpdate(typeof(Parameter_E), "Parameter_" + model);
                    using (var sql = SqlService.GetClient())
                    {
                        var rows = sql.FindAll<Parameter_E>();
                        if (model == "10")
                        {
                            Assert.Equal((await DataService.GetItemsAsync<Parameter>("10_4_1")).Count, rows.Count);
                        }
                    }
                }
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
        }
    }
}
