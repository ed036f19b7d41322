/*
 * Builds a Unity container with the event aggregator, region services, an en-US localization
 * manager, a logger and the disconnecting composite command. The Home ribbon and Device pane view
 * models are then driven through published events and their interaction requests. Handlers on
 * those requests stand in for dialogs: one counts connect popups, and the other records the
 * confirmation and answers it. Each test gets a fresh container from the constructor, and Dispose
 * puts both UI cultures back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Home.ConnectConfig;
using IXDELIA.PriraDex.Home.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using NLog;
using PriraDex.Tests.Models;
using PriraDex.Tests.Utility;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using Prism.Unity;
using Xunit;

namespace PriraDex.Tests.Home
{
    /// <summary>
    /// Settings stub whose properties are plain storage; only CultureName is set, for the
    /// localization manager.
    /// </summary>
    internal class Settings : ISettingsService
    {
        public int BaudRate { get; set; }
        public byte COM { get; set; }
        public byte StartSlaveAddress { get; set; }
        public byte EndSlaveAddress { get; set; }
        public string Protocol { get; set; }
        public string CultureName { get; set; }
    }

    /// <summary>
    /// The Home ribbon and Device pane on a container holding what the shell registers. The
    /// connect and authorize dialogs' view models cannot be loaded under Mono (their Icon is a WPF
    /// ImageSource); the offline connect they do is tested in Models/OfflineServoTests.
    /// </summary>
    [Collection(nameof(UICultureCollection))]
    public class HomeViewModelTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor builds the localization manager, so these
        /// hold the cultures as they were before the test.
        /// </summary>
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly CultureInfo _defaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public HomeViewModelTests()
        {
            // The container registers itself, so anything resolving IContainerProvider gets this
            // same container.
            _container.RegisterInstance<IContainerProvider>(_container);
            _container.RegisterSingleton<IEventAggregator, EventAggregator>();
            _container.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            _container.RegisterSingleton<IRegionManager, RegionManager>();
            _container.RegisterInstance<ILocalizationManager>(new LocalizationManager(new Settings { CultureName = "en-US" }, _container.Resolve<IEventAggregator>()));
            _container.RegisterInstance(LogManager.GetLogger("PriraDex.Tests"));
            // One shared instance: commands a test registers on it are the ones the Device pane
            // runs when it disconnects.
            _container.RegisterInstance(new OnDisconnectingCompositeCommand());
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _defaultUICulture;
        }

        [Fact]
        public void StartupOpensTheConnectDialogAndASelectedServoEnablesAuthorizing()
        {
            var ribbon = new HomeRibbonViewModel(_container);
            var connectDialogs = 0;
            ribbon.PopupInteractionRequest.Raised += (s, e) => connectDialogs++;
            var events = _container.Resolve<IEventAggregator>();

            // Publishing StartupEvent must raise the ribbon's popup request exactly once.
            events.GetEvent<StartupEvent>().Publish();

            Assert.Equal(1, connectDialogs);
            Assert.False(ribbon.AuthorizeCommand.CanExecute(null));
            // Authorize stays disabled until a selection is published; publishing 0 is enough to
            // enable it.
            events.GetEvent<SelectedServoChangedEvent>().Publish(0);
            Assert.True(ribbon.AuthorizeCommand.CanExecute(null));
        }

        [Fact]
        public void DisconnectingFromTheDevicePaneAsksFirstThenStopsThePagesAndReleasesTheServo()
        {
            var device = new DeviceViewModel(_container, _container.Resolve<IEventAggregator>());
            var servo = new OfflineServo(new ServoConfigProvider()) { Name = "ED3L-04AEA", Status = ServoStatus.Offline };
            var stopped = new List<object>();
            _container.Resolve<OnDisconnectingCompositeCommand>().RegisterCommand(new DelegateCommand<object>(stopped.Add));
            var answer = false;
            Confirmation asked = null;
            // The handler answers every confirmation with the current value of answer, so the same
            // command can be declined first and then accepted.
            device.InteractionRequest.Raised += (s, e) => { asked = (Confirmation)e.Context; asked.Confirmed = answer; };

            // Declined: the question names the servo, no disconnect command runs and the status
            // stays Offline.
            device.RemoveCurrentServoCommand.Execute(servo);
            Assert.Equal("Are you sure to disconnect from ED3L-04AEA?", asked.Content);
            Assert.Empty(stopped);
            Assert.Equal(ServoStatus.Offline, servo.Status);

            answer = true;
            // Accepted: the registered command receives the servo itself, and the status becomes
            // Broken.
            device.RemoveCurrentServoCommand.Execute(servo);
            Assert.Same(servo, stopped.Single());
            // The status the pane's connect handler drops a drive on (that handler runs on the WPF
            // dispatcher, so not under Mono).
            Assert.Equal(ServoStatus.Broken, servo.Status);
        }
    }
}
