/*
 * Checks general parameter rows read through a ParametersDataService, and offers a static lookup
 * of one parameter by address. GetItemsAsync in ProviderBase loads and filters the rows, then
 * calls VerifyData here. Each check below throws InvalidDataException naming the property at the
 * first failure, after logging the Id. GetParameterAsync builds a fresh provider per call, so no
 * state is kept between lookups.
 */
namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Data.Sqlite.DataService;
    using Global.Shared.Enumerations;
    using Global.Shared.Models;

    public class ParametersProvider : ProviderBase
    {
        public ParametersProvider() : base(new ParametersDataService())
        {
        }

        protected override void VerifyData<T>(IEnumerable<T> items)
        {
            var parameters = items.Cast<Parameter>().ToList();

            // This is a pairwise Id check; the first item in list order with a shared Id is
            // reported.
            var duplicatedItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (duplicatedItem != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", duplicatedItem.Id);
                throw new InvalidDataException(nameof(duplicatedItem.Id));
            }

            // Only a null or empty Name fails this check.
            var emptyItem = parameters.Find(x => string.IsNullOrEmpty(x.Name));
            if (emptyItem != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", emptyItem.Id);
                throw new InvalidDataException(nameof(emptyItem.Name));
            }

            // Two items may share PrimaryNo or SubNo alone, but not both at once.
            var duplicatedSerialNoItem = parameters.Find(x => parameters.Any(y => !x.Equals(y) && x.PrimaryNo == y.PrimaryNo && x.SubNo == y.SubNo));
            if (duplicatedSerialNoItem != null)
            {
                Logger.Error("Duplicate PrimaryNo and SubNo found, the Id is {0}", duplicatedSerialNoItem.Id);
                throw new InvalidDataException(nameof(duplicatedSerialNoItem.PrimaryNo));
            }

            // DataType and Authority must each hold a named member of their enum type. A number
            // outside the declared members fails.
            var dataTypeEnumInvalidItem = parameters.Find(x => !Enum.IsDefined(typeof(DataType), x.DataType));
            if (dataTypeEnumInvalidItem != null)
            {
                Logger.Error("Invalid dataType enum found, the Id is {0}", dataTypeEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(dataTypeEnumInvalidItem.DataType));
            }

            var levelEnumInvalidItem = parameters.Find(x => !Enum.IsDefined(typeof(Authority), x.Authority));
            if (levelEnumInvalidItem != null)
            {
                Logger.Error("Invalid level enum found, the Id is {0}", levelEnumInvalidItem.Id);
                throw new InvalidDataException(nameof(levelEnumInvalidItem.Authority));
            }

            // Together with the next check, this requires MinValue <= DefaultValue <= MaxValue.
            // For Min 0, Default 5, Max 3, this check passes and the MaxValue check fails.
            var minValueInvalidItem = parameters.Find(x => x.MinValue > x.DefaultValue);
            if (minValueInvalidItem != null)
            {
                Logger.Error("Invalid min value found, the Id is {0}", minValueInvalidItem.Id);
                throw new InvalidDataException(nameof(minValueInvalidItem.MinValue));
            }

            var maxValueInvalidItem = parameters.Find(x => x.MaxValue < x.DefaultValue);
            if (maxValueInvalidItem != null)
            {
                Logger.Error("Invalid max value found, the Id is {0}.", maxValueInvalidItem.Id);
                throw new InvalidDataException(nameof(maxValueInvalidItem.MaxValue));
            }
        }

        /// <summary>
        /// This throws DataException when no table exists for the servo number. Otherwise it asks
        /// for rows whose Address equals primaryAddress and whose SubNo equals secondaryAddress,
        /// which is null when omitted. Verification runs only on the rows the filters return.
        /// </summary>
        public static async Task<Parameter> GetParameterAsync(ServoNumber servoNumber, uint primaryAddress, uint? secondaryAddress = null)
        {
            var provider = new ParametersProvider();

            // Checking first gives a clear DataException before any read is attempted.
            if (!provider.CheckIfDataExist(servoNumber))
                throw new DataException($"Cannot found parameter table with servo number {servoNumber}.");

            var parameters = await provider.GetItemsAsync<Parameter>(servoNumber,
                new Dictionary<string, object>
                {
                    {"Address", primaryAddress},
                    {"SubNo", secondaryAddress}
                });

            // Returns the first matching row, or null when none matched.
            return parameters.FirstOrDefault();
        }
    }
}
