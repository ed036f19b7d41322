/*
 * Plugs the parameter screens into a Prism application. Registering types puts six views on the
 * navigation list and puts one shared tree list in the container. Once initialized, the module
 * places the parameters ribbon in the region named RibbonRegion. Prism calls RegisterTypes before
 * OnInitialized, so the views can be resolved by the time the ribbon navigates to them.
 */
using IXDELIA.PriraDex.Parameters.ViewModels;
using IXDELIA.PriraDex.Parameters.Views;

using IXDELIA.PriraDex.Models;

using IXDELIA.PriraDex.Infrastructure;

using IXDELIA.PriraDex.Utility.Attribute;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System.Collections.Generic;
using System.Windows;
using Ixdelia.EcMasterSharp;
using NLog;
using Newtonsoft.Json;

namespace IXDELIA.PriraDex.Parameters
{
    [Priority(200)]
    public class ParametersModule : IModule
    {
        /// <summary>
        /// 垂直加载ParametersRibbon界面
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("RibbonRegion",typeof(ParametersRibbon));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each view is registered for navigation under its class name, which is the key that
            // region navigation requests must use.
            containerRegistry.RegisterForNavigation<ParameterEditor>();
            containerRegistry.RegisterForNavigation<ParameterImport>();
            containerRegistry.RegisterForNavigation<ParameterCompare>();
            containerRegistry.RegisterForNavigation<BunchParameter>();
            containerRegistry.RegisterForNavigation<ParameterPDOMapping>();
            containerRegistry.RegisterForNavigation<ParameterAdjust>();
            // The bunch page hands the tree a range is chosen in to the SelectRange popup through
            // this one shared list.
            containerRegistry.RegisterInstance(new List<TreeViewModel>());
        }
    }
}
