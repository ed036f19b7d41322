/*
 * Checks the order in which PrioritizedDirectoryModuleCatalog lists the modules it finds in a
 * folder. MakeModules compiles tiny IModule classes, some carrying a Priority attribute, into a
 * fresh folder beside the test assembly, and Initialize scans that folder. CatalogWithDependency
 * adds one DependsOn link after the scan, so the tests can see how a dependency and priorities
 * combine.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using Prism.Modularity;
using PriraDex;
using Xunit;

namespace PriraDex.Tests.Shell
{
    /// <summary>
    /// The program's module catalog over a Modules folder beside the test assembly, as App points it
    /// at the Modules folder beside PriraDex.exe. The module assemblies are built here: the program's
    /// own modules hold WPF views, which do not load under Mono.
    /// </summary>
    public class ModuleCatalogTests
    {
        /// <summary>
        /// Entries are "Name" or "Name:priority"; the folder name is returned so callers can build
        /// the catalog's relative ModulePath from it.
        /// </summary>
        private static string MakeModules(string folder, params string[] modules)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            // Wiping the folder first keeps assemblies from an earlier run out of the catalog.
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            var references = new[] { typeof(IModule).Assembly.Location, typeof(IXDELIA.PriraDex.Utility.Attribute.PriorityAttribute).Assembly.Location };
            foreach (var module in modules)
            {
                var name = module.Split(':')[0];
                // For "HomeLike:100" this puts [IXDELIA.PriraDex.Utility.Attribute.Priority(100)]
                // on the class; an entry without a colon gets no attribute.
                var priority = module.Contains(":") ? "[IXDELIA.PriraDex.Utility.Attribute.Priority(" + module.Split(':')[1] + ")]" : "";
                var source = "namespace Test." + name + " { " + priority + " public class " + name + " : Prism.Modularity.IModule { " +
                             "public void RegisterTypes(Prism.Ioc.IContainerRegistry r) { } public void OnInitialized(Prism.Ioc.IContainerProvider p) { } } }";
                var parameters = new CompilerParameters(references) { OutputAssembly = Path.Combine(path, "Test." + name + ".dll") };
                var result = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
                // The compiler's errors go into the assertion message so a failed build shows its
                // cause.
                Assert.False(result.Errors.HasErrors, string.Join("; ", result.Errors.Cast<CompilerError>()));
            }
            return folder;
        }

        private class CatalogWithDependency : PrioritizedDirectoryModuleCatalog
        {
            public string Module;
            public string DependsOn;

            protected override void InnerLoad()
            {
                base.InnerLoad();
                // Items is filled by the base scan; Single throws unless exactly one module bears
                // the name in Module.
                Items.Single(m => m.ModuleName == Module).DependsOn.Add(DependsOn);
            }
        }

        [Fact]
        public void ModulesComeInPriorityOrderWithoutAttributeCountingZero()
        {
            var catalog = new PrioritizedDirectoryModuleCatalog { ModulePath = @".\" + MakeModules("ModulesByPriority", "AlarmsLike:700", "ModelLike", "HomeLike:100", "ParametersLike:200") };
            catalog.Initialize();
            // ModelLike has no attribute and counts as 0, so it leads HomeLike 100, ParametersLike
            // 200 and AlarmsLike 700.
            Assert.Equal(new[] { "ModelLike", "HomeLike", "ParametersLike", "AlarmsLike" }, catalog.Modules.Select(m => m.ModuleName));
        }

        [Fact]
        public void DependencyComesBeforePriority()
        {
            var catalog = new CatalogWithDependency { ModulePath = @".\" + MakeModules("ModulesByDependency", "Alpha", "Zeta:500"), Module = "Alpha", DependsOn = "Zeta" };
            catalog.Initialize();
            // By priority Alpha (0) would lead Zeta (500), but Alpha depends on Zeta, so Zeta
            // comes first.
            Assert.Equal(new[] { "Zeta", "Alpha" }, catalog.Modules.Select(m => m.ModuleName));
        }

        [Fact]
        public void AModuleBetweenADependentAndItsDependencyInPriorityKeepsTheDependencyFirst()
        {
            var catalog = new CatalogWithDependency { ModulePath = @".\" + MakeModules("ModulesByDependencyAndPriority", "Alpha", "Mid:200", "Zeta:500"), Module = "Alpha", DependsOn = "Zeta" };
            catalog.Initialize();
            // Priorities give Alpha 0, Mid 200, Zeta 500; Alpha is moved after its dependency Zeta
            // rather than Zeta being moved before Mid.
            Assert.Equal(new[] { "Mid", "Zeta", "Alpha" }, catalog.Modules.Select(m => m.ModuleName));
        }

        [Fact]
        public void ModulesWhosePrioritiesCannotBeReadStillLoadDependencyFirst()
        {
            // The priority reader decodes the module's file URI as a URL, so a '+' in the folder
            // name becomes a space and the assembly is not found there.
            var catalog = new CatalogWithDependency { ModulePath = @".\" + MakeModules("Modules+Plus", "Alpha", "Beta", "Zeta:500"), Module = "Alpha", DependsOn = "Zeta" };
            catalog.Initialize();
            // With the priorities unread, the order still puts Zeta ahead of its dependent Alpha.
            Assert.Equal(new[] { "Beta", "Zeta", "Alpha" }, catalog.Modules.Select(m => m.ModuleName));
        }
    }
}
