/*
 * Checks IO parameter rows that ProviderBase.GetItemsAsync read through an IODataService, after
 * filtering, before they are returned. There are two checks, unique Id and non-empty Name, and the
 * first failure logs the Id and throws InvalidDataException naming that property.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Data.Sqlite.DataService;
    using Global.Shared.Models;

    public class IOParameterProvider : ProviderBase
    {
        public IOParameterProvider() : base(new IODataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<IOParameter>().ToList();

            // This compares every pair of items, so cost grows with the square of the count. Items
            // that Equal each other are never counted as duplicates of one another.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            // Only null or "" is rejected; whitespace-only names are accepted.
            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }
        }
    }
}
