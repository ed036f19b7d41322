using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Monitor.DataModels.Models;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PriraDex.Tests.DataSqlite;
using PriraDex.Tests.Home;
using PriraDex.Tests.Models;
using PriraDex.Tests.Utility;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace PriraDex.Tests.Monitor
{
    /// <summary>
    /// An oscilloscope channel as the pages fill it: the parameter chosen decides the data type
    /// its words are read as, which sets the words the sampling counts, writes and decodes. The
    /// oscilloscope model and the pages cannot be loaded under Mono (the model hands the plot
    /// tools WPF colours), so their writes to the drive and their decoding are not run here.
    /// </summary>
    [Collection(nameof(UICultureCollection))]
    public class ChannelTests : IDisposable
    {
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly CultureInfo _defaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;
        private readonly ILocalizationManager _localizationManager;
        private readonly Channel _channel;

        public ChannelTests()
        {
            var container = ModelsContainer.Instance;
            lock (typeof(ChannelTests))
            {
                if (!((UnityContainerExtension)container).Instance.IsRegistered<ILocalizationManager>())
                {
                    container.RegisterInstance<ILocalizationManager>(new LocalizationManager(new Settings { CultureName = "en-US" }, new EventAggregator()));
                }
            }
            _localizationManager = container.Resolve<ILocalizationManager>();

            // Channel 0 of the page: its own Y axis and line on the plot, all data types offered.
            var plot = new PlotModel();
            var yAxis = new LinearAxis { Key = "YAxis0" };
            var series = new LineSeries { YAxisKey = yAxis.Key };
            plot.Axes.Add(yAxis);
            plot.Series.Add(series);
            _channel = new Channel(0, yAxis, series);
            foreach (var type in new[] { SpecifyDataType.INTEGER16Bit, SpecifyDataType.UNIGER16Bit, SpecifyDataType.INTEGER32Bit,
                         SpecifyDataType.UNIGER32Bit, SpecifyDataType.INTEGER64Bit, SpecifyDataType.UNIGER64Bit, SpecifyDataType.FLOAT32Bit })
            {
                _channel.SpecifyDataTypes.Items.Add(new SpecifyDataTypeHelper(_localizationManager) { SpecifyDataType = type });
            }
            _channel.Parameters.Items.Add(new OscilloscopeParameter { Name = "None", Address = 0, DataType = DataType.UINT });
        }

        public void Dispose()
        {
            _channel.Dispose();
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _defaultUICulture;
        }

        private OscilloscopeParameter AddParameter(string name, int address, DataType dataType, RawValueCalculateMethod method)
        {
            var parameter = new OscilloscopeParameter { Name = name, Address = address, DataType = dataType, CalculateMethod = method, Unit = "r/min" };
            _channel.Parameters.Items.Add(parameter);
            return parameter;
        }

        [Theory]
        [InlineData(DataType.Int, RawValueCalculateMethod.One, SpecifyDataType.Int16, 1)]
        [InlineData(DataType.UINT, RawValueCalculateMethod.One, SpecifyDataType.Int16U, 1)]
        [InlineData(DataType.UnsignedInt, RawValueCalculateMethod.Two, SpecifyDataType.Int32U, 2)]
        [InlineData(DataType.FloatPoint, RawValueCalculateMethod.Two, SpecifyDataType.Float, 2)]
        [InlineData(DataType.Int64, RawValueCalculateMethod.Four, SpecifyDataType.Int64, 4)]
        // As the database stores them, and as the status monitor names them.
        [InlineData(DataType.Hex, RawValueCalculateMethod.CombineByGreateThan0xFFFF, SpecifyDataType.Int32U, 2)]
        [InlineData(DataType.Int32, RawValueCalculateMethod.CombineByShift64, SpecifyDataType.Int64, 4)]
        public void ChoosingAParameterInTheGridPicksTheDataTypeOfItsWords(DataType dataType, RawValueCalculateMethod method, SpecifyDataType expected, int words)
        {
            var parameter = AddParameter("ID_36_Name", 0x0E10, dataType, method);

            _channel.Parameters.SelectedItem = parameter;

            Assert.Same(parameter, _channel.SelectedParameter);
            Assert.Equal(expected, _channel.SelecteSpecifyDataType.TryGetSpecifyDataTypeEnum());
            Assert.Equal(words, _channel.WordCount);
            Assert.Equal(0x0E10u, _channel.SpecifyAddress);
            Assert.True(_channel.IsValid);
            Assert.True(_channel.Series.IsVisible);
            Assert.Equal("r/min", _channel.YAxis.Unit);

            // The pages reset every channel to the "None" entry, which samples nothing.
            _channel.SelectedParameter = _channel.Parameters.Items[0];
            Assert.False(_channel.IsValid);
            Assert.False(_channel.Series.IsVisible);
        }

        [Fact]
        public void ARawAddressSelectsItsParameterOrTheOtherEntry()
        {
            var speed = AddParameter("ID_36_Name", 0x0E10, DataType.Int, RawValueCalculateMethod.One);
            var other = AddParameter("OtherSampleParameter", 0, DataType.UINT, RawValueCalculateMethod.One);
            _channel.EnableSpecifyAddress = true;

            _channel.SpecifyAddress = 0x0E10;
            Assert.Same(speed, _channel.SelectedParameter);

            _channel.SpecifyAddress = 0x001A;
            Assert.Same(other, _channel.SelectedParameter);
            Assert.Equal(0x001Au, _channel.SpecifyAddress);
            Assert.True(_channel.IsValid);
            Assert.Equal("ch1 0x001A", _channel.DisplayName);
            Assert.Equal("ch1 0x001A", _channel.YAxis.Title);

            _channel.SpecifyAddress = 0;
            Assert.False(_channel.IsValid);
        }

        [Fact]
        public void ACaptureStaysWithItsParameter()
        {
            var speed = AddParameter("ID_36_Name", 0x0E10, DataType.Int, RawValueCalculateMethod.One);
            var torque = AddParameter("ID_18_Name", 0x0E12, DataType.Int, RawValueCalculateMethod.One);
            _channel.SelectedParameter = speed;
            _channel.Series.Points.AddRange(new[] { new DataPoint(0, 1), new DataPoint(0.0625, 2) });
            // What the oscilloscope does when a capture ends.
            _channel.BackupChannelsPoints();

            _channel.SelectedParameter = torque;
            Assert.Empty(_channel.Series.Points);

            _channel.SelectedParameter = speed;
            Assert.Equal(new[] { 1d, 2d }, _channel.Series.Points.Select(p => p.Y));
        }
    }

    /// <summary>
    /// The status monitor's rows of the shipped drive (10_4_1), read as its view model reads them.
    /// The page's view and view model use WPF (filters, dispatcher) and do not load under Mono, so
    /// the view's filters and the poll loop's type tests are restated on the rows.
    /// </summary>
    public class StatusMonitorRowsTests
    {
        [Fact]
        public async Task RowsLoadMonitoredUnderTheTypesTheViewShowsAndThePollLoopDecodes()
        {
            TestDatabase.EnsureMade();
            var rows = await DataService.GetItemsAsync<MonitorParameter>("10_4_1");
            rows.Sort();
            rows.LinkParentAndChildren();

            // StatusMonitor.xaml.cs: monitored value rows, and switch bits of a monitored word.
            var values = rows.Where(r => r.Type == MonitorParameterType.数值型参数 && r.SubNo == null && r.IsMonitoring).ToList();
            var bits = rows.Where(r => r.Type == MonitorParameterType.开关量参数 && r.SubNo != null && ((MonitorParameter)r.Parent).IsMonitoring).ToList();
            Assert.Contains(values, r => r.PrimaryNo == 0);
            Assert.Contains(bits, r => r.PrimaryNo == 5 && r.SubNo == 0);

            // The poll loop reads a value row as Status of one word, a switch word as Channel.
            Assert.All(values, r => Assert.Equal(MonitorParameterType.Status, r.Type));
            Assert.Contains(values, r => r.CalculateMethod == RawValueCalculateMethod.NoCalculation);
            Assert.All(bits, r => Assert.Equal(MonitorParameterType.Channel, ((MonitorParameter)r.Parent).Type));
        }
    }
}
