using global::OxyPlot;
using global::OxyPlot.Annotations;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations
{
    /// <summary>
    /// A text box placed on the screen, not in data coordinates: Offset from its anchor in
    /// pixels. Move shifts it by a drag delta, which is how the cursor states drag the box.
    /// </summary>
    public abstract class ScreenTextAnnotationBase : Annotation
    {
        /// <summary>
        ///     Gets or sets the screen vector offset from the text position.
        /// </summary>
        public ScreenVector Offset { get; set; }

        /// <summary>
        /// Shifts the box by x and y pixels, e.g. (4, -3) moves it 4 right and 3 up.
        /// </summary>
        public void Move(double x, double y)
        {
            Offset = new ScreenVector(Offset.X + x, Offset.Y + y);
        }
    }
}
