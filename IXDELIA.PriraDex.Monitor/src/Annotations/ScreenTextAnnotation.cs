/*
 * Draws one string in a bordered box anchored to an edge, corner or centre of the plot area rather
 * than to data coordinates. Render measures Text and builds the padded box with GetTextBounds
 * around the point from GetAlignOrigin plus Offset. It draws the box, then draws the text at that
 * point with the same alignments. actualBounds keeps the box corners for HitTestOverride, so hits
 * follow the last render.
 */
using System;
using OxyPlot;
using OxyPlot.Annotations;
using System.Collections.Generic;

namespace IXDELIA.PriraDex.Monitor.Annotations
{
    /// <summary>
    ///  简单文本标注
    /// </summary>
    public class ScreenTextAnnotation : Annotation
    {
        /// <summary>
        /// Box corners from the last Render; null until then, which makes hit testing report no
        /// hit.
        /// </summary>
        private IList<ScreenPoint> actualBounds;

        /// <summary>
        ///     要绘制的文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        ///     文本对齐方式
        /// </summary>
        public HorizontalAlignment TextHorizontalAlignment { get; set; }

        /// <summary>
        /// Top, Middle or Bottom picks the anchor's vertical position and which way the box extends
        /// from it.
        /// </summary>
        public VerticalAlignment TextVerticalAlignment { get; set; }

        public OxyColor Background { get; set; }

        /// <summary>
        /// Pixel shift added to the aligned anchor; screen y grows downward, so (0, 20) moves the
        /// text down 20 pixels.
        /// </summary>
        public ScreenVector Offset { get; set; }

        /// <summary>
        /// Space between text and border; it enlarges the box around the anchored text but does not
        /// move the text.
        /// </summary>
        public OxyThickness Padding { get; set; }

        public OxyColor Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public ScreenTextAnnotation()
        {
            // Defaults: one-pixel black border, no fill, padding 4 on every side.
            Stroke = OxyColors.Black;
            Background = OxyColors.Undefined;
            StrokeThickness = 1;
            Padding = new OxyThickness(4);
        }

        /// <summary>
        /// Maps the alignments to plot-area edges or centres, so Center with Bottom gives the
        /// midpoint of the bottom edge; values outside the listed cases leave that coordinate at 0.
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

        public override void Render(IRenderContext rc)
        {
            base.Render(rc);
            var position = GetAlignOrigin() + Offset;
            var clippingRect = GetClippingRect();
            var size = rc.MeasureText(Text, ActualFont, ActualFontSize, ActualFontWeight);
            rc.SetClip(clippingRect);

            // Passing the text's alignments keeps box and text on the same side of the anchor;
            // Center/Middle centres both on it.
            actualBounds = GetTextBounds(position, size, Padding, 0, TextHorizontalAlignment, TextVerticalAlignment);
            var outline = new OxyRect(actualBounds[0], actualBounds[2]);

            rc.DrawRectangle(outline, Background, Stroke, StrokeThickness);
            // Drawn after the rectangle so it sits on top; GetSelectableFillColor returns the
            // selection color instead of the text color while selected.
            rc.DrawMathText(position, Text, GetSelectableFillColor(ActualTextColor), ActualFont, ActualFontSize,
                ActualFontWeight, 0, TextHorizontalAlignment, TextVerticalAlignment);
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
        /// Same geometry as the text's own placement: height 20 with Bottom alignment gives y0 =
        /// -20 and y1 = 0, so with padding 4 the box spans from 24 pixels above the anchor to 4
        /// below it.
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

            // Rotation is in degrees; at 0 the axes are (1, 0) and (0, 1).
            var cost = Math.Cos(rotation / 180 * Math.PI);
            var sint = Math.Sin(rotation / 180 * Math.PI);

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
