/*
 * Orders modules discovered in a directory by their dependencies and by a PriorityAttribute on
 * each module class. Sort gets a name-to-priority map from a loader created in a temporary
 * AppDomain. That domain is unloaded afterward, so assemblies loaded only for inspection do not
 * stay in the main domain. Modules are then taken one at a time from those whose dependencies are
 * already placed, lowest priority number first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using IXDELIA.PriraDex.Utility.Attribute;
using Prism.Modularity;

namespace PriraDex
{
    public class PrioritizedDirectoryModuleCatalog : DirectoryModuleCatalog
    {
        private Dictionary<string, int> GetModulePriorities(IEnumerable<IModuleInfo> modules)
        {
            var loaderDomain = BuildChildDomain(AppDomain.CurrentDomain);

            try
            {
                var loaderType = typeof(ModulePriorityLoader);

                if (loaderType.FullName == null) return null;
                // The loader is a MarshalByRefObject, so this call runs inside the child domain
                // through a proxy.
                return ((ModulePriorityLoader)loaderDomain.CreateInstanceFrom(
                            loaderType.Assembly.Location, loaderType.FullName).Unwrap())
                    .GetPriorities(modules);
            }
            catch (Exception)
            {
                // We don't care about any errors here.
            }
            finally
            {
                AppDomain.Unload(loaderDomain);
            }

            // Any failure, such as a duplicate module name in GetPriorities, leads here, and Sort
            // then treats every priority as 0.
            return null;
        }

        protected override IEnumerable<IModuleInfo> Sort(IEnumerable<IModuleInfo> modules)
        {
            var priorities = GetModulePriorities(modules);
            var modulesList = base.Sort(modules).ToList();

            var sortedList = new List<IModuleInfo>();
            while (modulesList.Count > 0)
            {
                // Example: A (5), C (3), and B (1) depending on A. A and C are ready, so C goes
                // first, then A, then B. OrderBy is stable, so ties keep base.Sort's order.
                var next = modulesList
                    .Where(m => m.DependsOn.All(d => !modulesList.Any(o => o.ModuleName == d)))
                    .OrderBy(m => priorities == null ? 0 : priorities[m.ModuleName])
                    .First();
                modulesList.Remove(next);
                sortedList.Add(next);
            }
            return sortedList;
        }

        private class ModulePriorityLoader : MarshalByRefObject
        {
            public Dictionary<string, int> GetPriorities(IEnumerable<IModuleInfo> modules)
            {
                var priorities = new Dictionary<string, int>();
                var assemblies = new Dictionary<string, Assembly>();

                foreach (ModuleInfo module in modules)
                {
                    int priority;

                    if (module.Ref == null)
                    {
                        priority = 0;
                    }
                    else
                    {
                        if (!assemblies.ContainsKey(module.Ref))
                            assemblies.Add(module.Ref, Assembly.LoadFrom(WebUtility.UrlDecode(module.Ref)));

                        // The attribute is matched by full type name rather than Type identity, so
                        // it still matches when its assembly is loaded again through LoadFrom.
                        var attr = assemblies[module.Ref].GetExportedTypes()
                            .First(t => t.AssemblyQualifiedName != null && t.AssemblyQualifiedName.Equals(module.ModuleType, StringComparison.Ordinal))
                            .GetCustomAttributesData()
                            .FirstOrDefault(cad =>
                            cad.Constructor.DeclaringType != null && cad.Constructor.DeclaringType.FullName == typeof(PriorityAttribute).FullName);

                        if (attr != null)
                            priority = (int)attr.ConstructorArguments[0].Value;
                        else
                            priority = 0;
                    }
                    priorities.Add(module.ModuleName, priority);
                }

                return priorities;
            }
        }
    }
}
