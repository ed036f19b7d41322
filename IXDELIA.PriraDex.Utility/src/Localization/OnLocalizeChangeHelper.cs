using System;
using OxyPlot;

namespace IXDELIA.PriraDex.Utility.Localization
{
    /// <summary>
    /// Tells the helpers of a plot that its model's texts were localized again, e.g. after a
    /// language change. Subscribers compare the model with their own.
    /// </summary>
    public static class OnLocalizeChangeHelper
    {
        public static event Action<PlotModel> OnLocalizeChanged;

        public static void Publish(PlotModel model)
        {
            OnLocalizeChanged?.Invoke(model);
        }
    }
}
