using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using NLog;
using Xunit;

namespace PriraDex.Tests.Advance
{
    /// <summary>
    /// The offset adjustment page's gate before an adjustment. The page is built without its
    /// constructor (its container is not needed by the gate); its drive answers the status read
    /// as the test sets it.
    /// </summary>
    public class OffsetAdjustmentTests
    {
        /// <summary>An offline drive whose status read fails until told otherwise.</summary>
        private class Drive : OfflineServo, IServo
        {
            public bool Fails = true;

            public Drive() : base(new ServoConfigProvider())
            {
            }

            public new Task<int> ReadAsync(uint address) =>
                Fails ? Task.FromException<int>(new IOException("timeout")) : Task.FromResult(0);
        }

        [Fact]
        public async Task AFailedStatusReadLeavesTheAdjustmentsOpen()
        {
            var type = typeof(FFTViewModel).Assembly.GetType("IXDELIA.PriraDex.Advance.ViewModels.OffsetAdjustmentViewModel");
            var page = FormatterServices.GetUninitializedObject(type);
            var drive = new Drive();
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            type.GetField("_servo", flags).SetValue(page, drive);
            type.GetField("_adjustEnable", flags).SetValue(page, true);
            typeof(DocumentViewModel).GetField("_logger", flags).SetValue(page, LogManager.GetLogger("PriraDex.Tests"));
            var judge = type.GetMethod("JudgeIfCanAdjust", flags);

            // The failed read refuses this adjustment and reports no exception.
            Assert.False(await (Task<bool>)judge.Invoke(page, null));

            // Once the drive answers again, an adjustment may start.
            drive.Fails = false;
            Assert.True(await (Task<bool>)judge.Invoke(page, null));
        }
    }
}
