using System;
using System.Collections.Generic;
using CommonServiceLocator;
using IXDELIA.PriraDex.Models;
using NLog;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;

namespace PriraDex.Tests.Models
{
    /// <summary>
    /// Tests on the Models container run alone: it sets the process-wide ServiceLocator, and they
    /// add tables to the shared test database.
    /// </summary>
    [Xunit.CollectionDefinition(nameof(ModelsContainer), DisableParallelization = true)]
    public class ModelsContainerCollection
    {
    }

    /// <summary>
    /// The container as the program has it when the Models module has registered its types: the
    /// services the shell registers first (container, event aggregator, logger), ServiceLocator
    /// set to the container, then ModelModule.RegisterTypes.
    /// </summary>
    internal static class ModelsContainer
    {
        private static readonly Lazy<IContainerExtension> Made = new Lazy<IContainerExtension>(Make);

        public static IContainerExtension Instance => Made.Value;

        private static IContainerExtension Make()
        {
            // The program's database, where the program reads it.
            DataSqlite.TestDatabase.EnsureMade();
            var container = new UnityContainerExtension();
            container.RegisterInstance<IContainerExtension>(container);
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterInstance<IContainerRegistry>(container);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance(LogManager.GetLogger("PriraDex.Tests"));
            var locator = new Locator(container.Instance);
            ServiceLocator.SetLocatorProvider(() => locator);
            new ModelModule().RegisterTypes(container);
            return container;
        }

        private class Locator : ServiceLocatorImplBase
        {
            private readonly IUnityContainer _container;

            public Locator(IUnityContainer container) { _container = container; }

            protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
        }
    }
}
