/*
 * Checks monitor parameter rows read through a MonitorParameterDataService once
 * ProviderBase.GetItemsAsync has filtered them, and runs before the list reaches the caller. The
 * checks run in a fixed order: unique Id, non-empty Name, a unique PrimaryNo/SubNo pair, then Type
 * and CalculateMethod being declared enum members. Only the first failure is reported: it logs the
 * Id and throws InvalidDataException whose message names the property, so later checks are
 * skipped.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Data.Sqlite.DataService;
    using Global.Shared.Enumerations;
    using Global.Shared.Models;

    public class MonitorParametersProvider : ProviderBase
    {
        public MonitorParametersProvider() : base(new MonitorParameterDataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<MonitorParameter>().ToList();

            // The first item, in list order, that shares its Id with an item it does not Equal is
            // reported.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            // A whitespace-only Name is not caught here.
            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }

            // PrimaryNo and SubNo must be unique together. Items (3, 0) and (3, 1) pass, but
            // adding another (3, 0) makes the earlier (3, 0) item fail. The message names only
            // PrimaryNo.
            var duplicatedSerialNoItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.PrimaryNo == y.PrimaryNo && x.SubNo == y.SubNo));
            if (duplicatedSerialNoItem != null)
            {
                Logger.Error("Duplicate PrimaryNo and SubNo found, the Id is {0}", duplicatedSerialNoItem.Id);
                throw new InvalidDataException(nameof(duplicatedSerialNoItem.PrimaryNo));
            }

            // Enum.IsDefined accepts only values that are named members of MonitorParameterType,
            // so a stored number with no matching member fails.
            var typeEnumInvalidItem = parameters.Find(x => !System.Enum.IsDefined(typeof(MonitorParameterType), x.Type));
            if (typeEnumInvalidItem != null)
            {
                Logger.Error("Invalid type enum found, the Id is {0}", typeEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(typeEnumInvalidItem.Type));
            }

            // This uses the same rule for RawValueCalculateMethod.
            var calculateMethodEnumInvalidItem = parameters.Find(x => !System.Enum.IsDefined(typeof(RawValueCalculateMethod), x.CalculateMethod));
            if (calculateMethodEnumInvalidItem != null)
            {
                Logger.Error("Invalid calculate method enum found, the Id is {0}", calculateMethodEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(calculateMethodEnumInvalidItem.CalculateMethod));
            }
        }
    }
}
