namespace IXDELIA.PriraDex.Data.Sqlite.DataService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Global.Shared.Models;

    /// <summary>
    /// The program's entry to the drive tables: the row type names the table ("AlarmParameter"
    /// reads "Alarm", "Parameter" reads "Parameters", ...) and the servo number text
    /// ("series_subSeries_version") picks "&lt;table&gt;_&lt;servo number&gt;", falling back to
    /// the parent numbers as DataServiceBase does.
    /// </summary>
    public static class DataService
    {
        private static readonly Dictionary<string, DataServiceBase> DataServices =
            new Dictionary<string, DataServiceBase>
            {
                { "Parameter", new ParametersDataService() },
                { "AlarmParameter", new AlarmDataService() },
                { "IOParameter", new IODataService() },
                { "MonitorParameter", new MonitorParameterDataService() },
                { "OscilloscopeParameter", new SampleParametersDataService() },
                { "PinParameter", new PinDataService() },
                { "BlackBoxOscilloscopeParameter", new BlackBoxOscilloscopeDataService() },
                { "DatagramParameter", new DatagramDataService() },
                { "DatagramDecoder", new DatagramDecoderDataService() }
            };

        public static Task<List<T>> GetItemsAsync<T>(string servoNumber)
        {
            return GetItemsAsync<T>(servoNumber, null, null);
        }

        public static Task<List<T>> GetItemsAsync<T>(string servoNumber, Action<List<T>> loadInvokedActionAfter)
        {
            return GetItemsAsync(servoNumber, null, loadInvokedActionAfter);
        }

        /// <summary>
        /// Reads the rows, keeps those match accepts (all when match is null), then hands the list
        /// to loadInvokedActionAfter before returning it.
        /// </summary>
        public static async Task<List<T>> GetItemsAsync<T>(
            string servoNumber,
            Func<T, bool> match,
            Action<List<T>> loadInvokedActionAfter)
        {
            if (!DataServices.TryGetValue(typeof(T).Name, out var dataService))
            {
                throw new ArgumentException($"No table holds items of type {typeof(T).Name}.");
            }

            var items = await dataService.GetItemsAsync<T>(ToServoNumber(servoNumber));
            if (match != null)
            {
                items.RemoveAll(x => !match(x));
            }

            loadInvokedActionAfter?.Invoke(items);
            return items;
        }

        /// <summary>
        /// "10_4_1" gives series 10, sub-series 4, version 1; "10" gives the series alone. Null or
        /// empty text gives null, which reads the table without a number.
        /// </summary>
        private static ServoNumber ToServoNumber(string servoNumber)
        {
            if (string.IsNullOrEmpty(servoNumber))
            {
                return null;
            }

            var parts = servoNumber.Split('_');
            var result = new ServoNumber(int.Parse(parts[0]));
            if (parts.Length > 1)
            {
                result.SubSeries = int.Parse(parts[1]);
            }

            if (parts.Length > 2)
            {
                result.ParametersVersion = int.Parse(parts[2]);
            }

            return result;
        }
    }
}
