/*
 * Checks oscilloscope parameter rows read through a SampleParametersDataService before
 * GetItemsAsync in ProviderBase returns them. It runs uniqueness checks on Id and on the
 * PrimaryNo/SubNo pair, a non-empty Name check, and Authority and CalculateMethod enum checks,
 * stopping at the first failure with a logged Id and an InvalidDataException naming the property.
 * Between the Authority and CalculateMethod checks it calls LinkParentAndChildren on the list, so
 * that call runs only when the earlier checks passed.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Data.Sqlite.DataService;
    using Global.Shared.Enumerations;
    using Global.Shared.Extensions;
    using Global.Shared.Models;

    public class SampleParametersProvider : ProviderBase
    {
        public SampleParametersProvider() : base(new SampleParametersDataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<OscilloscopeParameter>().ToList();

            // The first item in list order whose Id matches an item it does not Equal is reported.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }

            // The PrimaryNo and SubNo pair must be unique, though either value may repeat alone.
            // The message names only PrimaryNo.
            var duplicatedSerialNoItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.PrimaryNo == y.PrimaryNo && x.SubNo == y.SubNo));
            if (duplicatedSerialNoItem != null)
            {
                Logger.Error("Duplicate PrimaryNo and SubNo found, the Id is {0}", duplicatedSerialNoItem.Id);
                throw new InvalidDataException(nameof(duplicatedSerialNoItem.PrimaryNo));
            }

            // Authority must be a named member of the Authority enum.
            var authorityEnumInvalidItem = parameters.Find(x => !System.Enum.IsDefined(typeof(Authority), x.Authority));
            if (authorityEnumInvalidItem != null)
            {
                Logger.Error("Invalid level enum found, the Id is {0}", authorityEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(authorityEnumInvalidItem.Authority));
            }

            // This call runs after the earlier checks and before the CalculateMethod check. If
            // that check then throws, the linking has already run on these items.
            parameters.LinkParentAndChildren();

            var calculateMethodEnumInvalidItem = parameters.Find(x => !System.Enum.IsDefined(typeof(RawValueCalculateMethod), x.CalculateMethod));
            if (calculateMethodEnumInvalidItem != null)
            {
                Logger.Error("Invalid calculate method enum found, the Id is {0}", calculateMethodEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(calculateMethodEnumInvalidItem.CalculateMethod));
            }
        }
    }
}
