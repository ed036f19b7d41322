using System.Collections.Generic;
using System.Windows.Media;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// The curve colours offered to the user; models take their default line colours from it by
    /// index.
    /// </summary>
    public static class AvailableColors
    {
        public static List<Color> ColorItems { get; } = new List<Color>
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange, Colors.Purple, Colors.Brown, Colors.Black, Colors.Magenta
        };
    }
}
