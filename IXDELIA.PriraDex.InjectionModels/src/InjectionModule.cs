/*
 * Acts as a Prism module that builds three lists: rules for editing IO configuration, filters for
 * UI element visibility, and providers of trigger thresholds. It registers each list as a single
 * shared instance in the container. OnInitialized does nothing.
 */
using System.Collections.Generic;
using Prism.Ioc;
using Prism.Modularity;
using IXDELIA.PriraDex.InjectionModels.VisibilityFilters;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.InjectionModels.GetTriggerThreshold;

namespace IXDELIA.PriraDex.InjectionModels
{
    public class InjectionModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            List<ICanUpdateIoConfigStatus> list1 = new List<ICanUpdateIoConfigStatus>()
            {
                new ED3LCanUpdateIoConfig()
            };
            List<IShowUIElementFilter> list2 = new List<IShowUIElementFilter>()
            {
                new SecondEncoderFilter(),
                new CpidFilter()
            };

            List<IGetTriggerThreshold> list3 = new List<IGetTriggerThreshold>()
            {
                new Ed3LGetTriggerThreshold(),
                new Ed3SGetTriggerThreshold()
            };

            // RegisterInstance keys each list on its exact List type, so a consumer must resolve
            // that concrete generic type and receives this same instance every time.
            containerRegistry.RegisterInstance(list1);
            containerRegistry.RegisterInstance(list2);
            containerRegistry.RegisterInstance(list3);
        }
            

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
