/*
 * Draws a multi-line text box anchored to an edge, corner or centre of the plot area rather than
 * to data coordinates, with each line in its own color. Render joins the lines to measure the
 * block and builds a padded box with GetTextBounds around the point from GetAlignOrigin plus
 * Offset. It draws the box, then stacks the lines inside it. The box corners are kept in
 * actualBounds for HitTestOverride, so hits follow the last render.
 */
using global::OxyPlot;
using global::OxyPlot.Annotations;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using HitTestResult = OxyPlot.HitTestResult;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations
{
    /// <summary>
    ///     Represents a simple text annotation.
    /// </summary>
    public class ScreenLinesAnnotation : ScreenTextAnnotationBase
    {
        /// <summary>
        /// Padded box corners from the last Render, in the order top-left, top-right, bottom-right,
        /// bottom-left at zero rotation; null until then.
        /// </summary>
        private IList<ScreenPoint> actualBounds;

        /// <summary>
        ///     要绘制的文本
        /// </summary>
        public List<System.Tuple<string,Color> > Text { get; set; }

        /// <summary>
        ///     Gets or sets the text horizontal alignment.
        /// </summary>
        /// <value>The text horizontal alignment.</value>
        public HorizontalAlignment TextHorizontalAlignment { get; set; }

        /// <summary>
        ///     Gets or sets the text vertical alignment.
        /// </summary>
        /// <value>The text vertical alignment.</value>
        public VerticalAlignment TextVerticalAlignment { get; set; }

        /// <summary>
        ///     Gets or sets the background color for the text bounding box.
        /// </summary>
        /// <value>The background color.</value>
        public OxyColor Background { get; set; }

        /// <summary>
        ///     Gets or sets the padding.
        /// </summary>
        /// <value>The padding.</value>
        public OxyThickness Padding { get; set; }

        /// <summary>
        ///     Gets or sets the stroke color for the text bounding box.
        /// </summary>
        /// <value>The stroke color.</value>
        public OxyColor Stroke { get; set; }

        /// <summary>
        ///     Gets or sets the thickness stroke for the text bounding box.
        /// </summary>
        /// <value>The stroke thickness.</value>
        public double StrokeThickness { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ScreenLinesAnnotation" /> class.
        /// </summary>
        public ScreenLinesAnnotation()
        {
            // Defaults give a one-pixel black border, no fill and 4 pixels of padding on every
            // side.
            Stroke = OxyColors.Black;
            Background = OxyColors.Undefined;
            StrokeThickness = 1;
            Padding = new OxyThickness(4);
        }

        /// <summary>
        /// Left, Center or Right selects the left edge, horizontal centre or right edge of the plot
        /// area, and Top, Middle or Bottom the matching vertical position, so Right with Top gives
        /// the top-right corner. A value outside these cases leaves that coordinate at 0.
        /// </summary>
        public ScreenPoint GetAlignOrigin()
        {
            var x = 0d;
            var y = 0d;
            switch (TextHorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    x = PlotModel.PlotArea.Left;
                    break;
                case HorizontalAlignment.Center:
                    x = PlotModel.PlotArea.Center.X;
                    break;
                case HorizontalAlignment.Right:
                    x = PlotModel.PlotArea.Right;
                    break;
            }

            switch (TextVerticalAlignment)
            {
                case VerticalAlignment.Top:
                    y = PlotModel.PlotArea.Top;
                    break;
                case VerticalAlignment.Middle:
                    y = PlotModel.PlotArea.Center.Y;
                    break;
                case VerticalAlignment.Bottom:
                    y = PlotModel.PlotArea.Bottom;
                    break;
            }

            return new ScreenPoint(x, y);
        }

        /// <summary>
        ///     Renders the annotation on the specified context.
        /// </summary>
        /// <param name="rc">The rendering context.</param>
        public override void Render(IRenderContext rc)
        {
            base.Render(rc);
            // The inherited Offset shifts the anchor in pixels; with Right/Top, an Offset of (-10,
            // 10) places it 10 pixels left of and below the corner.
            var position = GetAlignOrigin() + Offset;
            var clippingRect = GetClippingRect();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (System.Tuple<string, Color>  line in Text)
            {
                stringBuilder.AppendLine(line.Item1);
            }
            var text = stringBuilder.ToString();
            var size = rc.MeasureText(text, ActualFont, ActualFontSize, ActualFontWeight);
            rc.SetClip(clippingRect);

            // The same alignments that chose the anchor decide which way the box grows from it, so
            // a Right-aligned box extends leftwards into the plot area.
            actualBounds = GetTextBounds(position, size, Padding, 0, TextHorizontalAlignment, TextVerticalAlignment);
            var outline = new OxyRect(actualBounds[0], actualBounds[2]);

            rc.DrawRectangle(outline, Background, Stroke, StrokeThickness);

            int count = 0;
            // Each line gets an equal share of the measured height; three lines measuring 45
            // pixels give 15-pixel slots.
            double offsetY = size.Height / Text.Count();
            foreach (System.Tuple<string, Color>  item in Text)
            {
                var offset = new ScreenPoint(actualBounds[0].X+ Padding.Left, actualBounds[0].Y + Padding.Top + offsetY/2+  offsetY * count++);
             
                // The WPF color's alpha and RGB channels are copied into an OxyColor; Left/Middle
                // alignment makes the computed point the line's left-centre.
                rc.DrawMathText(offset, item.Item1, OxyColor.FromArgb(item.Item2.A, item.Item2.R, item.Item2.G, item.Item2.B), ActualFont, ActualFontSize,
ActualFontWeight,0, HorizontalAlignment.Left, VerticalAlignment.Middle);

            }
            rc.ResetClip();
        }

        protected override HitTestResult HitTestOverride(HitTestArguments args)
        {
            if (actualBounds == null)
                return null;
            return !ScreenPointHelper.IsPointInPolygon(args.Point, actualBounds)
                ? null
                : new HitTestResult(this, args.Point);
        }

        /// <summary>
        /// Returns the four padded corners of a text block around position. The alignment sets the
        /// unpadded extent x0..x1 and y0..y1 relative to the anchor, and padding widens it; width
        /// 100 with Center gives -50..50, and left and right padding of 4 make it -54..54.
        /// </summary>
        private static IList<ScreenPoint> GetTextBounds(ScreenPoint position, OxySize size, OxyThickness padding,
            double rotation,
            HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            double x0;
            double x1;
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    x0 = -size.Width * 0.5;
                    x1 = -x0;
                    break;
                case HorizontalAlignment.Right:
                    x0 = -size.Width;
                    x1 = 0;
                    break;
                default:
                    x0 = 0;
                    x1 = size.Width;
                    break;
            }

            double y0;
            double y1;
            switch (verticalAlignment)
            {
                case VerticalAlignment.Middle:
                    y0 = -size.Height * 0.5;
                    y1 = -y0;
                    break;
                case VerticalAlignment.Bottom:
                    y0 = -size.Height;
                    y1 = 0;
                    break;
                default:
                    y0 = 0;
                    y1 = size.Height;
                    break;
            }

            // Degrees become radians; at rotation 0 the axes are (1, 0) and (0, 1), so the corners
            // are plain offsets from position.
            var cost = System.Math.Cos(rotation / 180 * System.Math.PI);
            var sint = System.Math.Sin(rotation / 180 * System.Math.PI);

            var xaxis = new ScreenVector(cost, sint);
            var yaxis = new ScreenVector(-sint, cost);
            var actualPoints = new[]
            {
                position + xaxis * (x0 - padding.Left) + yaxis * (y0 - padding.Top),
                position + xaxis * (x1 + padding.Right) + yaxis * (y0 - padding.Top),
                position + xaxis * (x1 + padding.Right) + yaxis * (y1 + padding.Bottom),
                position + xaxis * (x0 - padding.Left) + yaxis * (y1 + padding.Bottom)
            };
            return actualPoints;
        }
    }
}
