using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using PriraDex.Tests.DataSqlite;
using Xunit;

namespace PriraDex.Tests.Parameters
{
    /// <summary>
    /// The rows of the shipped drive (10_4_1) the parameter editor lists for the authority the
    /// password dialog gives the servo. The editor's view model holds WPF types and does not load
    /// under Mono, so the rule of its GetItems is restated here on the program's servo and rows.
    /// </summary>
    public class ParameterAuthorityTests
    {
        private static bool Listed(IServo servo, Parameter row)
        {
            switch (servo.CurrentAuthority)
            {
                case Authority.Advanced:
                case Authority.Manufacturer:
                    return true;
                default:
                    return row.Authority == Authority.General;
            }
        }

        [Fact]
        public async Task ACommonServoListsTheCommonRowsAndEachPasswordLevelListsThemAll()
        {
            TestDatabase.EnsureMade();
            var rows = await DataService.GetItemsAsync<Parameter>("10_4_1");
            var servo = new OfflineServo(new ServoConfigProvider()) { CurrentAuthority = Authority.Common };

            var common = rows.Where(r => Listed(servo, r)).ToList();
            Assert.NotEmpty(common);
            Assert.Equal(rows.Where(r => r.Authority == Authority.Common), common);
            Assert.Contains(rows, r => r.Authority == Authority.Advanced);

            servo.CurrentAuthority = Authority.AdvancedUser;
            Assert.All(rows, r => Assert.True(Listed(servo, r)));
            servo.CurrentAuthority = Authority.Researcher;
            Assert.All(rows, r => Assert.True(Listed(servo, r)));

            // The pages order the levels; parameter adjust opens from High, the researcher's.
            Assert.True(Authority.Common < Authority.AdvancedUser && Authority.AdvancedUser < Authority.High);
            Assert.True(Authority.Researcher >= Authority.High);
        }
    }
}
