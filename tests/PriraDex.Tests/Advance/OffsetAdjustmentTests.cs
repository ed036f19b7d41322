using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Advance.ViewModels;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using NLog;
using PriraDex.Tests.Functions;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Xunit;

namespace PriraDex.Tests.Advance
{
    /// <summary>
    /// The offset adjustment page's gate before an adjustment. The page is built without its
    /// constructor (its container is not needed by the gate); its drive answers the status read
    /// as the test sets it. And the drive's start, poll and stop sequence the adjustments run.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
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

        [Fact]
        public async Task ACancelWhileThePollWaitsWritesTheStopCommand()
        {
            var (_, drive, servo) = await FunctionsDrive.ConnectAsync("ED3L-OFS", 10, 4, 1);
            try
            {
                // Main power on (status bit 5) and no alarm once the provider has read it, so the
                // run conditions hold while the poll waits.
                drive[0xF01] = 0x20;
                await servo.ExistAsync();
                await PageContainer.Until(() => servo.CurrentAlarmID == 0);
                drive.TakeWrites();
                using (var cancel = new CancellationTokenSource(250))
                {
                    await Assert.ThrowsAnyAsync<OperationCanceledException>(() => servo.StartCheckStopReturnAsync(
                        servo, Tuple.Create(0x2100u, 1), 0x2101u, value => value == 1, Tuple.Create(0x2100u, 0), 0u, cancel.Token));
                }

                Assert.Equal(new[] { (0x2100u, 1), (0x2100u, 0) }, drive.TakeWrites());
            }
            finally
            {
                FunctionsDrive.Release(servo);
            }
        }
    }
}
