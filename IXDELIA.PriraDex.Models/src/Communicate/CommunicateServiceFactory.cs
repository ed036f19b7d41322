/*
 * Builds a communicate service by resolving the implementation registered under the given key in
 * the Prism container, then applying the config, which also runs the service's connection step
 * before the service is returned.
 */
using IXDELIA.PriraDex.Models.Connection;
using Prism.Ioc;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public class CommunicateServiceFactory : ICommunicateServiceFactory
    {
        private readonly IContainerProvider _containerProvider;
        public CommunicateServiceFactory(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
        }

        public ICommunicateService Create(string key, CommunicateConfig communicateConfig)
        {
            var communicateService = _containerProvider.Resolve<ICommunicateService>(key);
            communicateService.SetConfig(communicateConfig);
            return communicateService;
        }
    }
}
