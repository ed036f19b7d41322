using IXDELIA.PriraDex.Utility.Mutex;
using Xunit;

namespace PriraDex.Tests.Utility
{
    public class MutexContainerTests
    {
        // Stand for the tuning views, which MutexContainer knows by name.
        private class OnlineManualPara { }
        private class OfflineAutoPara { }
        private class Tuningless { }
        private class ParameterEditor { }

        [Fact]
        public void AnOpenTuningPageRefusesTheOthersUntilClosed()
        {
            MutexContainer.Raise(typeof(OnlineManualPara));
            MutexContainer.Raise(typeof(ParameterEditor));
            try
            {
                var refused = MutexContainer.CanRaise(typeof(OfflineAutoPara));
                Assert.False(refused.Item1);
                Assert.Equal(new[] { "Tuning_OnlinePara_Manual_Title" }, refused.Item2);
                Assert.False(MutexContainer.CanRaise(typeof(Tuningless)).Item1);
                // The open page itself and pages that are no tuning page are not refused.
                Assert.True(MutexContainer.CanRaise(typeof(OnlineManualPara)).Item1);
                Assert.True(MutexContainer.CanRaise(typeof(ParameterEditor)).Item1);
            }
            finally
            {
                MutexContainer.Close("Tuning_OnlinePara_Manual_Title");
            }
            // Closing twice, or a key that is not held, changes nothing.
            MutexContainer.Close("Tuning_OnlinePara_Manual_Title");
            MutexContainer.Close("Tuning_OfflinePara_Auto_Title");

            var allowed = MutexContainer.CanRaise(typeof(OfflineAutoPara));
            Assert.True(allowed.Item1);
            Assert.Empty(allowed.Item2);
        }
    }
}
