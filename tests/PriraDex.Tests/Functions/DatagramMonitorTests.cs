using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Functions.ViewModels;
using PriraDex.Tests.DataSqlite;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Xunit;
using static PriraDex.Tests.Functions.FunctionsDrive;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// The datagram monitor on a drive of model 10_4_1, whose telegram words and decoders are the
    /// shipped database's (Datagram_10_4_1, DatagramDecoder_10_4_1); the monitor reads a word
    /// of calculation U16_8Bit as one register and one of U32_16Bit as two.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class DatagramMonitorTests
    {
        [Fact]
        public async Task TheDrivesTelegramListsItsWordsAndAPolledWordIsDecodedIntoValueAndBits()
        {
            TestDatabase.EnsureMade();
            var (container, drive, servo) = await ConnectAsync("ED3L-PN", 10, 4, 1);
            var page = new DatagramMonitorViewModel(container);
            try
            {
                drive[0x1700] = 111;
                drive[24641] = 5;
                page.OnNavigatedTo(null);
                await PageContainer.Until(() => page.ReceviceCollection.Count == 2);

                Assert.Equal(Group.G111, page.CurrentPoster);
                Assert.Equal(new[] { "Status word", "Actual speed" }, page.ReceviceCollection.Select(p => p.Name));
                Assert.Equal(new[] { "Control word", "Target speed" }, page.SendCollection.Select(p => p.Name));
                var status = page.ReceviceCollection[0];
                Assert.Equal(new[] { "Ready to switch on", "Switched on", "Operation enabled" }, status.Decoders.Select(d => d.Name));

                page.ReadValueCommand.Execute(status);
                await PageContainer.Until(() => status.Decoders[1].Value == 1);
                // The first decoder shows the word, the others its bits from bit 0 up.
                Assert.Equal(5, status.Int64Value);
                Assert.Equal(new[] { 5, 1, 0 }, status.Decoders.Select(d => d.Value));
            }
            finally
            {
                page.OnClosing(null);
                Release(servo);
            }
        }
    }
}
