namespace IXDELIA.PriraDex.Logic.Database.Providers
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Data.Sqlite.DataService;
    using Global.Shared.Models;
    using NLog;

    /// <summary>
    ///     Database parameters provider base class
    /// </summary>
    public abstract class ProviderBase
    {
        /// <summary>
        /// Source of all rows; each subclass supplies its own data service through the constructor.
        /// </summary>
        private readonly DataServiceBase _dataService;

        /// <summary>
        ///     Initialize instance of <see cref="ProviderBase" />
        /// </summary>
        /// <param name="dataService">Data service of parameters</param>
        protected ProviderBase(DataServiceBase dataService)
        {
            _dataService = dataService;
        }

        /// <summary>
        ///     Check if parameter data exists
        /// </summary>
        /// <param name="driverName">Driver name</param>
        /// <returns>True if exists, else false</returns>
        public bool CheckIfDataExist(ServoNumber driverName)
        {
            return _dataService.CheckIfTableExists(driverName);
        }

        /// <summary>
        ///     Get the parameter items of <paramref name="driverName" />
        /// </summary>
        /// <param name="driverName">Driver name</param>
        /// <param name="filters">IDictionary of filters</param>
        /// <param name="match">Custom match</param>
        /// <returns>The verified parameter items</returns>
        public async Task<List<T>> GetItemsAsync<T>(ServoNumber driverName, Dictionary<string, object> filters = null, System.Predicate<T> match = null)
        {
            // Filters go to the data service, while match is applied in memory afterwards.
            var items = await _dataService.GetItemsAsync<T>(driverName, filters);

            // Rows failing match are dropped before verification, so only the rows returned are
            // checked for duplicates and limits.
            if (match != null)
                items.RemoveAll(x => !match(x));

            // Throws when the data is invalid, so callers get either fully verified items or an
            // exception, never a partial list.
            VerifyData(items);

            return items;
        }

        /// <summary>
        ///     Verify the parameter items
        /// </summary>
        protected abstract void VerifyData<T>(IEnumerable<T> items);

        /// <summary>
        /// A single logger shared by all subclasses, named after the class it is created in.
        /// </summary>
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
