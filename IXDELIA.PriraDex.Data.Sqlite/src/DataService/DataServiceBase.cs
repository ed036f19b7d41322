/*
 * Reads rows from a read-only, password-protected SQLite file in the Data folder under the current
 * directory, and maps them onto model types with Dapper. Each subclass supplies a base table name.
 * A ServoNumber selects the table named base_servo, or else the first table found by walking up
 * its Parent chain. GetItemsAsync builds the SELECT from the model's attributed properties, swaps
 * in a culture-suffixed column where one exists, and binds optional equality filters as
 * parameters. Every lookup opens its own connection, so one query can open several.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Dapper;
    using Global.Shared;
    using Global.Shared.Attributes;
    using Global.Shared.Models;
    using Models;

    public abstract class DataServiceBase
    {
        protected abstract string TableIdentifier { get; }

        /// <summary>
        /// Returns true if the servo or any ancestor reached through Parent has a table. A null
        /// argument returns false without checking the unsuffixed base table.
        /// </summary>
        public bool CheckIfTableExists(ServoNumber servoNumber)
        {
            while (servoNumber != null)
            {
                if (CheckIfTableExistsExactly(servoNumber))
                {
                    return true;
                }

                servoNumber = servoNumber.Parent;
            }

            return false;
        }

        public async Task<List<T>> GetItemsAsync<T>(
            ServoNumber driverName,
            Dictionary<string, object> filters = null)
        {
            using (var connection = new SQLiteConnection(GetDatabaseSource()))
            {
                connection.SetPassword("<DATABASE_PASSWORD>");
                await connection.OpenAsync();
                var parameters = new DynamicParameters();
                var queryCommand = GetQueryCommand<T>(driverName, parameters, filters);
                var result = await connection.QueryAsync<T>(queryCommand, parameters);
                return result.ToList();
            }
        }

        private string DriverNameToTableNameExactly(ServoNumber driverName)
        {
            // A null ServoNumber, or one whose text is empty, maps to the bare base name.
            return string.IsNullOrEmpty(driverName?.ToString())
                ? TableIdentifier
                : $"{TableIdentifier}_{driverName}";
        }

        /// <summary>
        /// Only properties marked with DatabaseColumnAttribute are selected; others stay default
        /// after mapping. The attribute is matched by name, so the row classes of the Models part,
        /// which carry their own DatabaseColumnAttribute, are read the same way.
        /// </summary>
        private static IEnumerable<string> GetColumnNames<T>()
        {
            return typeof(T)
                .GetProperties()
                .Where(x => IsDefinedByName(x, nameof(DatabaseColumnAttribute)))
                .Select(x => x.Name);
        }

        /// <summary>
        /// Only the attribute's simple type name is compared, not its namespace. Passing inherit
        /// true also counts attributes declared on an overridden base property.
        /// </summary>
        private static bool IsDefinedByName(System.Reflection.PropertyInfo property, string attributeName)
        {
            return Attribute.GetCustomAttributes(property, true).Any(x => x.GetType().Name == attributeName);
        }

        private static string GetDatabaseSource()
        {
            var currentDirectory = Methods.GetCurrentDirectory();
            if (currentDirectory == null)
            {
                throw new DirectoryNotFoundException("Cannot get current directory.");
            }
            
            var filePath = Path.Combine(currentDirectory, "Data", "PriraDex.sqlite");
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"Database file is not found, the path is {filePath}");
            }

            return $"Data Source={filePath}; Read Only=True";
        }

        private static IEnumerable<string> GetLocalizableColumnNames<T>()
        {
            return typeof(T)
                .GetProperties()
                .Where(x => IsDefinedByName(x, nameof(LocalizableDatabaseColumnAttribute)))
                .Select(x => x.Name);
        }

        private bool CheckIfColumnExists(ServoNumber driverName, string columnName)
        {
            using (var connection = new SQLiteConnection(GetDatabaseSource()))
            {
                connection.SetPassword("<DATABASE_PASSWORD>");
                
                connection.Open();
                var columns = connection.Query<ColumnInfo>(
                    $"PRAGMA table_info({DriverNameToTableName(driverName)})");

                return columns.Any(x => x.Name == columnName);
            }
        }
        
        private bool CheckIfTableExistsExactly(ServoNumber driverName)
        {
            var tableName = DriverNameToTableNameExactly(driverName);
            using (var connection = new SQLiteConnection(GetDatabaseSource()))
            {
                connection.SetPassword("<DATABASE_PASSWORD>");
                connection.Open();
                var command = new SQLiteCommand("SELECT name FROM SQLITE_MASTER WHERE type='table'", connection);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // string.Equals is ordinal and case-sensitive here, so a table whose
                        // stored name differs only in case is not matched.
                        if (reader.FieldCount > 0 && reader[0].ToString().Equals(tableName))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Uses the same parent walk as CheckIfTableExists but returns the first matching level's
        /// table name. It returns an empty string when no level has a table.
        /// </summary>
        private string DriverNameToTableName(ServoNumber servoNumber)
        {
            while (servoNumber != null)
            {
                if (CheckIfTableExistsExactly(servoNumber))
                {
                    return DriverNameToTableNameExactly(servoNumber);
                }

                servoNumber = servoNumber.Parent;
            }

            return string.Empty;
        }

        private string GetQueryCommand<T>(
            ServoNumber driverName,
            DynamicParameters parameters,
            Dictionary<string, object> filters = null)
        {
            var columnNames = GetColumnNames<T>();
            var localizableColumnNames = GetLocalizableColumnNames<T>();

            // Maps each selected column name to the alias it is read under. Plain columns alias
            // themselves.
            var columnNameDictionary = columnNames.ToDictionary(name => name, name => name);

            var currentCulture = Thread.CurrentThread.CurrentUICulture;
            foreach (var localizableColumnName in localizableColumnNames)
            {
                // Example: for property Title under UI culture de-DE, the code looks for
                // Title_de-DE. If that column exists the pair becomes `Title_de-DE` `Title`, so
                // Dapper still fills Title.
                var localizedColumnName = $"{localizableColumnName}_{currentCulture}";
                var localizedColumnExists = CheckIfColumnExists(driverName, localizedColumnName);
                // Add throws ArgumentException on a key already present, for example a property
                // carrying both attributes whose localized column is absent.
                columnNameDictionary.Add(
                    localizedColumnExists ? localizedColumnName : localizableColumnName,
                    localizableColumnName);
            }

            var columns = columnNameDictionary.Aggregate(
                string.Empty,
                (sum, next) => sum == string.Empty
                    ? $"`{next.Key}` `{next.Value}`"
                    : $"{sum}, `{next.Key}` `{next.Value}`");

            var queryCommand = $"SELECT {columns} FROM `{DriverNameToTableName(driverName)}` ";
            if (filters != null && filters.Count > 0)
            {
                var whereClause = string.Empty;
                var parameterIndex = 0;
                foreach (var filter in filters)
                {
                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        whereClause += " AND ";
                    }

                    var columnName = filter.Key?.Replace("`", "``");
                    // Equality never matches NULL in SQL, so null values become IS NULL and take
                    // no parameter.
                    if (filter.Value == null)
                    {
                        whereClause += $" `{columnName}` IS NULL ";
                    }
                    else
                    {
                        // The index advances only for non-null values. Example: {A: 5, B: null, C:
                        // x} gives `A` = @filter0 AND `B` IS NULL AND `C` = @filter1. Values are
                        // bound as their ToString text.
                        var parameterName = $"filter{parameterIndex++}";
                        parameters.Add(parameterName, filter.Value.ToString());
                        whereClause += $" `{columnName}` = @{parameterName} ";
                    }
                }

                queryCommand += $" WHERE {whereClause}";
            }

            return queryCommand;
        }
    }
}
