// Stand-in for Prism 7 (not the real library): Prism.PrismApplicationBase, the application start sequence.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Regions.Behaviors;

namespace Prism
{
    /// <summary>
    /// Starts the application on OnStartup: <see cref="Initialize"/> makes the container, registers
    /// the framework's services and then the application's (<see cref="RegisterTypes"/>), maps the
    /// region adapters, creates the shell (main window, carrying the region manager, whose named
    /// regions are created then) and initializes the modules of <see cref="CreateModuleCatalog"/>;
    /// the shell is shown last.
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension _containerExtension;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        public virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            ViewModelLocator.ViewModelFactory = type => _containerExtension.Resolve(type);
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            ConfigureRegionAdapterMappings(Container.Resolve<RegionAdapterMappings>());
            ConfigureDefaultRegionBehaviors(Container.Resolve<IRegionBehaviorFactory>());

            var shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, Container.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                MainWindow = shell;
            }
            InitializeModules();
        }

        /// <summary>Shows the shell once everything is initialized.</summary>
        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IContainerExtension>(_containerExtension);
            containerRegistry.RegisterInstance<IContainerProvider>(_containerExtension);
            containerRegistry.RegisterInstance<IContainerRegistry>(_containerExtension);
            containerRegistry.RegisterInstance(CreateModuleCatalog());
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionViewRegistry, RegionViewRegistry>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            containerRegistry.RegisterInstance(new RegionAdapterMappings());
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        /// <summary>Maps the WPF content and items controls; the application adds its own hosts.</summary>
        protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
        }

        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            regionBehaviors.AddIfMissing(AutoPopulateRegionBehavior.BehaviorKey, typeof(AutoPopulateRegionBehavior));
        }

        protected abstract Window CreateShell();

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }
    }
}
