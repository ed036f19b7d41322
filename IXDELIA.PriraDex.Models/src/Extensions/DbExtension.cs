/*
 * Loads items of type T for one servo number through DataService. The service locator's container
 * supplies the current servo and every registered IParameterProcess<T>. A callback given to the
 * data service runs each processor against the loaded parameters and that servo.
 */
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonServiceLocator;

namespace IXDELIA.PriraDex.Models.Extensions
{
    public static class DbExtension
    {
        public static async Task<List<T>> GetItemAsync<T>(string servoNumber)
        {

            IContainerProvider containerProvider = ServiceLocator.Current.GetInstance<IContainerProvider>();

            // The current servo is resolved once, before loading, and the same instance is handed
            // to every processor call.
            var iservo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();

            var processers = containerProvider.Resolve<List<IParameterProcess<T>>>();


            // The processors run in the order the resolved list holds them, so a later processor
            // sees the changes an earlier one made.
            var items = await DataService.GetItemsAsync<T>(servoNumber, (parameter) =>
             {
                 foreach (var item in processers)
                     item.Process(parameter, iservo);
             });

            return items;

        }

    }
}
