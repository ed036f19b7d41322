/*
 * Loads the current device's parameters whose PrimaryNo falls in one fixed block into an
 * observable list, registers each of them in AvailableParameters too, and formats a resource
 * description with the first entry's MinValue and MaxValue. The constructor starts the load
 * without awaiting it, so Parameters is empty at first and fills once the provider returns.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    internal class PositionControlContactInstructStep4Model : ModelBase
    {
        #region constructor

        public PositionControlContactInstructStep4Model()
        {
            Parameters = new ObservableCollection<Parameter>();
            GetParametersAsync();
        }
        #endregion

        #region member

        public ObservableCollection<Parameter> Parameters { get; set; }

        /// <summary>
        /// While the list is still empty, FirstOrDefault gives null and both placeholders format as
        /// empty text; the string is rebuilt on every read.
        /// </summary>
        public string PositionControlContactInstructStep4DescriptionHelper => string.Format(Properties.Resources.PositionControlContactInstructStep4Description,
            Parameters.FirstOrDefault()?.MinValue,
            Parameters.FirstOrDefault()?.MaxValue);

        #endregion

        #region method

        /// <summary>
        /// Returns a task that does no work, because the list is filled by the constructor's loader
        /// instead.
        /// </summary>
        public sealed override Task InitializeParametersAsync()
        {
            return Task.Run((() =>
            {
                return;
            }));
        }

        private async void GetParametersAsync()
        {
            var ps = await new ParametersProvider().GetItemsAsync<Parameter>(CurrentDevice?.ServoNumber);
            ps.ForEach((p =>
            {
                // Lower bound inclusive, upper exclusive: PrimaryNo 664 through 679, sixteen
                // numbers in all.
                if (p.PrimaryNo >= 664 && p.PrimaryNo < 680)
                {
                    AvailableParameters.Add(p);
                    Parameters.Add(p);
                }
            }));
            // Sorting runs once, after every matching parameter has been added.
            Parameters.Sort();
        }
        #endregion
    }
}
