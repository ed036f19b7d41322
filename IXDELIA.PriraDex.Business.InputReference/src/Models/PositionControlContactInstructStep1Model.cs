/*
 * Loads the parameters numbered 600 to 631 for the current device and splits them by parity into
 * two sorted display columns. Even numbers go to ParametersPart1 and odd numbers to
 * ParametersPart2. The constructor starts the load without awaiting it, so the columns fill in
 * after construction returns, and InitializeParametersAsync does nothing.
 */
using IXDELIA.PriraDex.Business.InputReference.Properties;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    internal class PositionControlContactInstructStep1Model : ModelBase
    {
        private ObservableCollection<Parameter> _parameters;
        /// <summary>
        /// The exposed columns are readonly and refilled in place, so bindings to them stay
        /// attached.
        /// </summary>
        private readonly ObservableCollection<Parameter> _parametersPart1 = new ObservableCollection<Parameter>();
        private readonly ObservableCollection<Parameter> _parametersPart2 = new ObservableCollection<Parameter>();

	    public PositionControlContactInstructStep1Model()
        {
            _parameters = new ObservableCollection<Parameter>();
            // 获取当前需要显示的参数集合
            GetParametersAsync();
        }

        public ObservableCollection<Parameter> ParametersPart1
        {
            get
            {
                return _parametersPart1;
            }
            
        }

        public ObservableCollection<Parameter> ParametersPart2
        {
            get
            {
                return _parametersPart2;
            }
        }

        /// <summary>
        /// Copies the parameters whose PrimaryNo parity matches even, sorts them, then clears
        /// target and adds them back. For example, source 601, 600, 602 with even true yields 600
        /// and 602.
        /// </summary>
        private static void FillColumn(ObservableCollection<Parameter> target, ObservableCollection<Parameter> source, bool even)
        {
            ObservableCollection<Parameter> sorted = new ObservableCollection<Parameter>();
            source.ForEach(p => { if ((p.PrimaryNo % 2 == 0) == even) { sorted.Add(p); } });
            sorted.Sort();
            target.Clear();
            sorted.ForEach(p => target.Add(p));
        }

        public string PositionControlContactInstructStep1DescriptionHelper
        {
            get
            {
                // Takes the range from the first entry of the even column. While that column is
                // empty, min and max are null and string.Format inserts empty text in their
                // places.
                int? min = ParametersPart1.FirstOrDefault()?.MinValue;
                int? max = ParametersPart1.FirstOrDefault()?.MaxValue;
                return string.Format(Resources.PositionControlContactInstructStep1Description, min, max);
            }
        }

        /// <summary>
        /// This is async void, so the constructor cannot await it and no caller receives its
        /// exceptions.
        /// </summary>
        private async void GetParametersAsync()
        {
            // When no current device is set, null is passed as the servo number.
            var ps = await new ParametersProvider().GetItemsAsync<Parameter>(CurrentDevice?.ServoNumber);
            ps.ForEach(p => 
            {
                // The range is 600 inclusive to 632 exclusive. Each match goes into both
                // AvailableParameters and the working list.
                if (p.PrimaryNo >= 600 && p.PrimaryNo < 632)
                {
                    AvailableParameters.Add(p);
                    _parameters.Add(p);
                }
            });
            // The columns are rebuilt only once the whole list has been gathered. For example, 600
            // goes to part 1 and 601 to part 2.
            FillColumn(_parametersPart1, _parameters, true);
            FillColumn(_parametersPart2, _parameters, false);
        }


        /// <summary>
        /// Returns a task that does nothing, because loading already happens in the constructor.
        /// </summary>
        public override Task InitializeParametersAsync() => Task.Run(() => { });
    }
}
