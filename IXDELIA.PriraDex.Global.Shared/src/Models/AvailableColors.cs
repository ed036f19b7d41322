using System.Collections.Generic;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// The curve colours offered to the user, by index.
    /// </summary>
    public class AvailableColors
    {
        private readonly List<Color> _colors = new List<Color>
        {
            Colors.Red, Colors.Blue, Colors.Green, Colors.Orange, Colors.Purple, Colors.Brown, Colors.Black, Colors.Magenta
        };

        public Color this[int index] => _colors[index];

        public int Count => _colors.Count;
    }
}
