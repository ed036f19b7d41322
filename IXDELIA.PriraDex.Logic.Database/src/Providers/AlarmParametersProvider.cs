/*
 * Checks alarm parameter rows after ProviderBase.GetItemsAsync has read them through an
 * AlarmDataService and applied any filters and match predicate, so only the returned subset is
 * checked. The first failed check logs the offending Id and throws InvalidDataException whose
 * message is the property name.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Data.Sqlite.DataService;
    using Global.Shared.Models;

    public class AlarmParametersProvider : ProviderBase
    {
        public AlarmParametersProvider() : base(new AlarmDataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<AlarmParameter>().ToList();

            // This is a quadratic scan that finds the first item, in list order, whose Id is
            // shared by another item it does not Equal. For Ids 4, 7, 4, the first item with Id 4
            // is reported.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            // A null or empty Name fails, but a Name made only of whitespace passes.
            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }
        }
    }
}
