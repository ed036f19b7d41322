// Stand-in for Prism 7 (not the real library): Prism.Modularity, modules, catalogs and the module manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    /// <summary>A program part loaded at start: registers its types, then initializes.</summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleInfo
    {
        string ModuleName { get; set; }

        /// <summary>Assembly-qualified name of the module class.</summary>
        string ModuleType { get; set; }

        /// <summary>Names of the modules to initialize before this one.</summary>
        Collection<string> DependsOn { get; set; }

        /// <summary>File URI of the module's assembly; null when it is already loaded.</summary>
        string Ref { get; set; }
    }

    /// <summary>Describes one module. Serializable, so catalogs can hand it between application domains.</summary>
    [Serializable]
    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo()
        {
        }

        public ModuleInfo(Type moduleType)
        {
            ModuleName = moduleType.Name;
            ModuleType = moduleType.AssemblyQualifiedName;
        }

        public string ModuleName { get; set; }

        public string ModuleType { get; set; }

        public Collection<string> DependsOn { get; set; } = new Collection<string>();

        public string Ref { get; set; }
    }

    public interface IModuleCatalog
    {
        /// <summary>The modules in the order they are to be initialized.</summary>
        IEnumerable<IModuleInfo> Modules { get; }

        void Initialize();
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private List<IModuleInfo> _sorted;

        public Collection<IModuleInfo> Items { get; } = new Collection<IModuleInfo>();

        public IEnumerable<IModuleInfo> Modules => _sorted ?? (IEnumerable<IModuleInfo>)Items;

        public ModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            Items.Add(moduleInfo);
            _sorted = null;
            return this;
        }

        /// <summary>Loads the catalog's entries, checks them and puts them in initialization order.</summary>
        public virtual void Initialize()
        {
            InnerLoad();
            var names = new HashSet<string>();
            foreach (var module in Items)
            {
                if (!names.Add(module.ModuleName)) throw new InvalidOperationException($"Module name '{module.ModuleName}' is used twice.");
            }
            foreach (var module in Items)
            {
                var missing = module.DependsOn.FirstOrDefault(d => !names.Contains(d));
                if (missing != null) throw new InvalidOperationException($"Module '{module.ModuleName}' depends on '{missing}', which is not in the catalog.");
            }
            _sorted = Sort(new List<IModuleInfo>(Items)).ToList();
        }

        protected virtual void InnerLoad()
        {
        }

        /// <summary>Orders the modules so each comes after those it depends on; otherwise keeps their order.</summary>
        protected virtual IEnumerable<IModuleInfo> Sort(IEnumerable<IModuleInfo> modules)
        {
            var pending = modules.ToList();
            var sorted = new List<IModuleInfo>();
            while (pending.Count > 0)
            {
                var next = pending.FirstOrDefault(m => m.DependsOn.All(d => sorted.Any(s => s.ModuleName == d) || pending.All(p => p.ModuleName != d)));
                if (next == null) throw new InvalidOperationException("The module dependencies form a cycle: " + string.Join(", ", pending.Select(m => m.ModuleName)));
                pending.Remove(next);
                sorted.Add(next);
            }
            return sorted;
        }
    }

    /// <summary>
    /// A catalog of the modules found in the assemblies of a folder (<see cref="ModulePath"/>,
    /// relative paths taken from the application's base directory). The assemblies are inspected in
    /// a child application domain, so those without modules are not loaded into the application.
    /// </summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        public string ModulePath { get; set; }

        protected override void InnerLoad()
        {
            if (string.IsNullOrEmpty(ModulePath)) throw new InvalidOperationException("ModulePath is not set.");
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModulePath.Replace('\\', Path.DirectorySeparatorChar));
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException($"Module folder '{path}' does not exist.");

            var childDomain = BuildChildDomain(AppDomain.CurrentDomain);
            try
            {
                var loaderType = typeof(ModuleInfoLoader);
                var loader = (ModuleInfoLoader)childDomain.CreateInstanceFrom(loaderType.Assembly.Location, loaderType.FullName).Unwrap();
                foreach (var module in loader.GetModuleInfos(path)) AddModule(module);
            }
            finally
            {
                AppDomain.Unload(childDomain);
            }
        }

        /// <summary>A new application domain set up like <paramref name="parentDomain"/>.</summary>
        protected virtual AppDomain BuildChildDomain(AppDomain parentDomain)
        {
            if (parentDomain == null) throw new ArgumentNullException(nameof(parentDomain));
            return AppDomain.CreateDomain("ModuleDiscovery", parentDomain.Evidence, parentDomain.SetupInformation);
        }

        /// <summary>Runs in the child domain: lists the public, non-abstract IModule classes of each assembly.</summary>
        private class ModuleInfoLoader : MarshalByRefObject
        {
            public ModuleInfo[] GetModuleInfos(string path)
            {
                var modules = new List<ModuleInfo>();
                foreach (var file in Directory.GetFiles(path, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    Type[] types;
                    try
                    {
                        types = Assembly.LoadFrom(file).GetExportedTypes();
                    }
                    catch (BadImageFormatException)
                    {
                        continue;
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t)))
                    {
                        modules.Add(new ModuleInfo(type) { Ref = new Uri(file).AbsoluteUri });
                    }
                }
                return modules.ToArray();
            }
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Initializes the catalog's modules in its order: for each, loads its assembly, makes it
    /// through the container, then calls RegisterTypes and OnInitialized.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IContainerExtension _container;
        private readonly IModuleCatalog _catalog;

        public ModuleManager(IContainerExtension container, IModuleCatalog catalog)
        {
            _container = container;
            _catalog = catalog;
        }

        public void Run()
        {
            _catalog.Initialize();
            foreach (var info in _catalog.Modules)
            {
                var moduleType = info.Ref == null
                    ? Type.GetType(info.ModuleType, true)
                    : Assembly.LoadFrom(new Uri(info.Ref).LocalPath).GetExportedTypes().First(t => t.AssemblyQualifiedName == info.ModuleType);
                var module = (IModule)_container.Resolve(moduleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
        }
    }
}
