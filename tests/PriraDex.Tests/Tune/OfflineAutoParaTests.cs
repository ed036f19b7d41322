using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Tune.ViewModels;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Mutex;
using NLog;
using OxyPlot.Axes;
using OxyPlot.Series;
using PriraDex.Tests.Models;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;

namespace PriraDex.Tests.Tune
{
    /// <summary>
    /// The offline auto tuning page and the tuning ribbon, for a drive made here as the current
    /// one: its registers answer as the test sets them, and what the page writes is kept. They run
    /// alone, MutexContainer being process-wide. The other tuning view models cannot be loaded
    /// under Mono (WPF types in their fields: the popups' Icon, OfflineManualTuningModel's line
    /// colours, OnlineManualPara's popup).
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class OfflineAutoParaTests : IDisposable
    {
        // Stand for the tuning views, which MutexContainer knows by name.
        private class OfflineAutoPara { }
        private class OnlineManualPara { }

        /// <summary>Strings by their keys, so the texts shown are the keys.</summary>
        private class Keys : ILocalizationManager
        {
            public string CurrentLanguage => "en-US";
            public IEnumerable<string> SupportedLanguages => new[] { "en-US" };
            public string GetString(string key) => key;
            public void SelectLanguage(string culture) { }
            public void LoadResourceFromExcel(string servoNumber) { }
        }

        /// <summary>An offline drive re-implementing the reads, writes and parameters the page uses.</summary>
        private class Drive : OfflineServo, IServo
        {
            public readonly Dictionary<uint, int> Registers = new Dictionary<uint, int>();
            public readonly Dictionary<int, int> Values = new Dictionary<int, int>();
            public readonly List<string> Writes = new List<string>();

            public Drive() : base(new ServoConfigProvider())
            {
                Name = "Drive";
                Status = ServoStatus.Offline;
                ((IList<IMotor>)Motors).Add(new Motor("M", 0));
                foreach (var no in new[] { 164, 165, 167, 168, 169, 171, 102, 103, 104, 105, 173, 181, 184, 187 })
                    Parameters.Add(new Parameter { PrimaryNo = no, Name = "Pn" + no, MinValue = -100000, MaxValue = 100000 });
            }

            public new List<Parameter> Parameters { get; } = new List<Parameter>();
            public new Task<int> ReadAsync(uint address) => Task.FromResult(Registers.TryGetValue(address, out var v) ? v : 0);
            public new Task<int> ReadNoErrorAsync(uint address) => ReadAsync(address);
            public new Task<int> Upload(Parameter parameter) => Task.FromResult(Values.TryGetValue(parameter.PrimaryNo, out var v) ? v : 0);

            public new Task WriteAsync(uint address, int value)
            {
                Writes.Add($"0x{address:X}={value}");
                return Task.CompletedTask;
            }

            public new Task Download(int pnNumber, int value)
            {
                Values[pnNumber] = value;
                Writes.Add($"Pn{pnNumber}={value}");
                return Task.CompletedTask;
            }
        }

        /// <summary>What the shell registers, then the Models module's types.</summary>
        private static readonly Lazy<IContainerExtension> Container = new Lazy<IContainerExtension>(() =>
        {
            var container = new UnityContainerExtension();
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterInstance<ILocalizationManager>(new Keys());
            container.RegisterInstance(LogManager.GetLogger("PriraDex.Tests"));
            container.RegisterInstance(new OnDisconnectingCompositeCommand());
            new ModelModule().RegisterTypes(container);
            return container;
        });

        private readonly Drive _drive = new Drive();

        public OfflineAutoParaTests()
        {
            var servos = Container.Value.Resolve<List<IServo>>();
            servos.Add(_drive);
            Container.Value.Resolve<IEventAggregator>().GetEvent<SelectedServoChangedEvent>().Publish(servos.IndexOf(_drive));
            // The jog moves the drive works out: acceleration, constant and top speed, forward
            // then backward. Bit 6 of 0x1412 says the calculation is done.
            _drive.Registers[0x1412] = 1 << 6;
            _drive.Registers[0x1062] = 100;
            _drive.Registers[0x1063] = 200;
            _drive.Registers[0x1064] = 3000;
            _drive.Registers[0x1065] = 50;
            _drive.Registers[0x1066] = 0;
            _drive.Registers[0x1067] = 600;
            _drive.Values[164] = -1000;
            _drive.Values[168] = 1000;
        }

        public void Dispose()
        {
            Container.Value.Resolve<List<IServo>>().Remove(_drive);
            MutexContainer.Close("Tuning_OfflinePara_Auto_Title");
            MutexContainer.Close("Tuning_OnlinePara_Manual_Title");
        }

        private OfflineAutoParaViewModel Open()
        {
            var page = new OfflineAutoParaViewModel(Container.Value);
            page.OnNavigatedTo(null);
            return page;
        }

        [Fact]
        public void OpeningReadsTheJogMovesAndDrawsSpeedAndPositionSignedByPn164AndPn168()
        {
            var page = Open();

            Assert.Equal(new[] { "0x1410=1", "0x1410=7" }, _drive.Writes);
            Assert.Equal(-1000, page.Pn164.Value);
            // Forward: a trapezoid of 100 ms up, 200 ms at top speed and 100 ms down, drawn
            // negative by Pn164; the position is its area in revolutions (rpm times ms / 60000).
            var forward = page.ForwardPlotModel;
            Assert.Equal(new[] { (0d, 0d), (100d, -3000d), (100d, -3000d), (300d, -3000d), (300d, -3000d), (400d, 0d) },
                forward.Series.Where(s => !(s is FunctionSeries)).Cast<LineSeries>().SelectMany(s => s.Points).Select(p => (p.X, p.Y)));
            var position = forward.Series.OfType<FunctionSeries>().Single().Points;
            Assert.Equal(-15, position.Last().Y, 6);
            var time = forward.Axes.Single(a => a.Key == "TimeAxis");
            Assert.Equal((-20d, 420d, 80d, AxisPosition.Top), (time.Minimum, time.Maximum, time.MajorStep, time.Position));
            // Backward: no constant part; drawn positive.
            var backward = page.BackwardPlotModel;
            Assert.Equal(0.5, backward.Series.OfType<FunctionSeries>().Single().Points.Last().Y, 6);
            time = backward.Axes.Single(a => a.Key == "TimeAxis");
            Assert.Equal((-5d, 105d, 20d, AxisPosition.Bottom), (time.Minimum, time.Maximum, time.MajorStep, time.Position));
        }

        [Fact]
        public void ApplyDownloadsTheJogParametersInOrderThenDrawsWhatTheDriveWorksOut()
        {
            var page = Open();
            page.Pn165.Value = 2500;
            page.Pn171.Value = 30;
            _drive.Registers[0x1064] = 2500;
            _drive.Writes.Clear();

            page.Apply();

            Assert.Equal(new[] { "Pn164=-1000", "Pn165=2500", "Pn167=0", "Pn168=1000", "Pn169=0", "Pn171=30", "0x1410=7" }, _drive.Writes);
            Assert.Equal(2500, page.PJOG0Top);
            Assert.Contains(page.ForwardPlotModel.Series.OfType<LineSeries>().SelectMany(s => s.Points), p => p.Y == -2500);
        }

        [Fact]
        public void AnOpenTuningPageKeepsTheOthersShutUntilItHasClosed()
        {
            var ribbon = new TuneRibbonViewModel(Container.Value);
            INotification warning = null;
            ribbon.InteractionRequest.Raised += (s, e) => warning = e.Context;

            ribbon.NavigateCommand.Execute(new NavigationParameter { TargetType = typeof(OfflineAutoPara) });
            var page = Open();
            ribbon.NavigateCommand.Execute(new NavigationParameter { TargetType = typeof(OnlineManualPara) });
            Assert.Equal("Tuning_OfflinePara_Auto_TitleMutex_Single_Warning", warning.Content);

            // A finished run not saved yet: closing asks first, and declining keeps the page open.
            _drive.Registers[0x1412] = 1 << 8;
            page.RunStopCommand.Execute(true);
            Assert.True(page.IsFinished);
            var answer = false;
            page.InteractionRequest.Raised += (s, e) => ((Confirmation)e.Context).Confirmed = answer;
            Assert.False(page.OnClosing(null));
            Assert.False(MutexContainer.CanRaise(typeof(OnlineManualPara)).Item1);

            answer = true;
            _drive.Writes.Clear();
            Assert.True(page.OnClosing(null));
            // Leaving, the page stops the servo (3) and ends tuning (6).
            Assert.Equal(new[] { "0x1410=3", "0x1410=6" }, _drive.Writes);
            warning = null;
            ribbon.NavigateCommand.Execute(new NavigationParameter { TargetType = typeof(OnlineManualPara) });
            Assert.Null(warning);
            Assert.False(MutexContainer.CanRaise(typeof(OfflineAutoPara)).Item1);
        }
    }
}
