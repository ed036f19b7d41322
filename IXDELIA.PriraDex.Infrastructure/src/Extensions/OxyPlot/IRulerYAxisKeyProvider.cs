using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot
{
    /// <summary>
    /// A plot model as the mouse modes see it: the Y axis the ruler measures on, the Y axes of the
    /// shown curves with their line colours (the cursor and channel readouts list these), and
    /// whether a cursor mode is on.
    /// </summary>
    public interface IRulerYAxisKeyProvider
    {
        string RulerYAxisKey { get; }

        IEnumerable<Tuple<string, Color>> EnabledYAxisKeys { get; }

        bool UseCursor { get; set; }
    }
}
