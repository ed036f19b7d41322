/*
 * Prism module that fills the container for the models layer. It registers communication services
 * and servo types per transport under the names 'Serial', 'USB' and 'EC', plus an 'Offline' servo.
 * It also registers the parameter processing and copy pipelines as shared lists, the parameter
 * data source, the offline servo manager, a ServoProvider and a shared servo list. Prism calls
 * RegisterTypes before OnInitialized, which subscribes to DisposeEvent.
 */
using System.Collections.Generic;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;

using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.OfflineServos;
using IXDELIA.PriraDex.Models.ParameterProcess;

namespace IXDELIA.PriraDex.Models
{
    public class ModelModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<IEventAggregator>().GetEvent<DisposeEvent>().Subscribe(() =>
             {

             });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register is transient, so each resolve builds a new object. The named registrations
            // share one interface and differ only by their key.
            containerRegistry.Register<ICommunicateServiceFactory, CommunicateServiceFactory>();
            containerRegistry.Register<ICommunicateService, SerialCommunicateService>("Serial");
            containerRegistry.Register<ICommunicateService, USBCommunicateService>("USB");
            containerRegistry.Register<ICommunicateService, ECCommunicateService>("EC");

            containerRegistry.Register<IServoFactory, ServoFactory>();
            containerRegistry.Register<IServo, SerialServo>("Serial");
            containerRegistry.Register<IServo, USBServo>("USB");
            containerRegistry.Register<IServo, ECServo>("EC");
            //脱机
            containerRegistry.Register<IServo, OfflineServo>("Offline");

            // RegisterInstance hands every resolver this same list object, with its elements in
            // the order written here.
            containerRegistry.RegisterInstance(new List<IParameterProcess<Parameter>>()
                {
                    new ED3LProcess(),
                    new SummitProcess()
                });
            containerRegistry.RegisterInstance(new List<IParameterCopyProcess<MonitorParameter>>()
                {
                    new MonitorParameterProcess()
                });
            containerRegistry.RegisterInstance(new List<IParameterCopyProcess<Parameter>>()
                {
                    new DolphinPulseProcess(),
                    new ParameterProcess.ParameterProcess(),
                });
            containerRegistry.Register<IDataSource<Parameter>, ParameterDataSource>();
            // A single OfflineServoManager is created and shared for the application's lifetime.
            containerRegistry.RegisterSingleton<IOfflineServoManager, OfflineServoManager>();
            containerRegistry.RegisterInstance(new ServoProvider(containerRegistry as IContainerProvider));

            // One mutable List<IServo> is shared by everything that resolves it, so additions made
            // by one consumer are seen by all.
            containerRegistry.RegisterInstance(new List<IServo>());
        }
    }
}
