/*
 * Checks pin parameter rows read through a PinDataService once ProviderBase.GetItemsAsync has
 * applied filters and any match predicate. It requires unique Ids and non-empty Names, and the
 * first failure logs the Id and throws InvalidDataException naming that property.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Data.Sqlite.DataService;
    using Global.Shared.Models;

    public class PinParameterProvider : ProviderBase
    {
        public PinParameterProvider() : base(new PinDataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<PinParameter>().ToList();

            // This is a quadratic scan: each item is compared with every other item that it does
            // not Equal.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            // Names made only of whitespace pass this check.
            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }
        }
    }
}
