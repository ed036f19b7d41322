/*
 * Draws a chart-like outline made of a vertical axis at a fixed 50-pixel left margin, two
 * horizontal baselines, a smooth S-shaped ramp rising from the first baseline and a straight-sided
 * trapezoid on the second. MeasureOverride stores the offered size. DefiningGeometry then scales
 * the T1, T2 and Direction values to that size, publishes the scaled numbers through the Actual*
 * properties and raises Rendered once the geometry is built. A change to any of the four
 * dependency properties invalidates the visual, so the geometry is rebuilt on the next render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PathGeometry = System.Windows.Media.PathGeometry;

namespace IXDELIA.Controls.Primitives
{
    public class PLShape : Shape
    {
        /// <summary>
        /// T1 and T2 are horizontal lengths on a scale where 40000 spans the whole measured width;
        /// DefiningGeometry converts them to pixels.
        /// </summary>
        public static readonly DependencyProperty T1Property =
            DependencyProperty.Register("T1", typeof(int), typeof(PLShape), new PropertyMetadata(2000, OnValueChanged));

        public static readonly DependencyProperty T2Property =
            DependencyProperty.Register("T2", typeof(int), typeof(PLShape), new PropertyMetadata(29950, OnValueChanged));

        public static readonly DependencyProperty NProperty =
            DependencyProperty.Register("N", typeof(int), typeof(PLShape), new PropertyMetadata(3000, OnValueChanged));

        /// <summary>
        /// Direction selects which pair of baseline heights is used, and its integer value
        /// multiplies the vertical offset of both ramps, so it decides which way they rise.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(Direction), typeof(PLShape),
                new PropertyMetadata(Direction.CW, OnValueChanged));

        /// <summary>
        /// Size kept by MeasureOverride; DefiningGeometry and GetArcPoints take their width and
        /// height from it, so the geometry depends on a measure pass having run first.
        /// </summary>
        private Rect _rect;

        public int T1
        {
            get => (int) GetValue(T1Property);
            set => SetValue(T1Property, value);
        }

        public int T2
        {
            get => (int) GetValue(T2Property);
            set => SetValue(T2Property, value);
        }

        public int N
        {
            get => (int) GetValue(NProperty);
            set => SetValue(NProperty, value);
        }

        public Direction Direction
        {
            get => (Direction) GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        /// <summary>
        /// Raised from inside the DefiningGeometry getter after the Actual* values are set, so
        /// handlers see the numbers of the geometry just built; it fires on every read of the
        /// geometry, not once per property change.
        /// </summary>
        public event EventHandler Rendered;

        /// <summary>
        /// Shared change callback for all four properties; InvalidateVisual makes the Shape render
        /// again, which reads DefiningGeometry anew.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pLShape = d as PLShape;
            pLShape.OnValueChanged();
        }

        private void OnValueChanged()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Pixel values derived in DefiningGeometry, exposed so code handling Rendered can line
        /// things up with the drawn shape.
        /// </summary>
        public double ActualT1 { get; private set; }

        public double ActualT2 { get; private set; }

        public double ActualN { get; private set; }

        public double ActualY1 { get; private set; }

        public double ActualY2 { get; private set; }

        public double ActualMargin { get; private set; }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = _rect.Width;
                double height = _rect.Height;
                // With width 400, T1 2000 gives 400*2000/40000 = 20 px and T2 29950 gives 299.5
                // px, so the ramp span T1+T2+T1 = 339.5 px plus the 50 px margin ends at x =
                // 389.5.
                ActualT1 = width * T1 / 40000;
                ActualT2 = width * T2 / 40000;
                // Ramp height is a fixed 36% of the height, e.g. 252 px for a height of 700.
                ActualN = height * 0.36;
                ActualMargin = 50;

                // Y1 and Y2 are baseline heights above the bottom edge: for height 700 they are
                // 400 and 100 with Direction.CW and 600 and 300 otherwise. WPF's Y axis grows
                // downward, hence every point below uses height minus the offset.
                if (Direction == Direction.CW)
                {
                    ActualY1 = height * 4 / 7;
                    ActualY2 = height * 1 / 7;
                }
                else
                {
                    ActualY1 = height * 6 / 7;
                    ActualY2 = height * 3 / 7;
                }

                // All figures are open polylines (isClosed false): first the vertical axis from
                // the bottom edge to the top at x = margin, then the two baselines from the margin
                // to the right edge.
                var p1 = new System.Windows.Point(ActualMargin, height - 0);

                // Direction (X, -Y) Y => -N >= Y >= N
                var al = new List<PathFigure>();
                var als = new List<PathSegment>();
                als.Add(new LineSegment(new System.Windows.Point(ActualMargin, height - height), true));
                al.Add(new PathFigure(p1, als, false));

                var bl = new List<PathSegment>();
                bl.Add(new LineSegment(new System.Windows.Point(width, height - ActualY1), true));
                al.Add(new PathFigure(new System.Windows.Point(ActualMargin, height - ActualY1), bl, false));

                var cl = new List<PathSegment>();
                cl.Add(new LineSegment(new System.Windows.Point(width, height - ActualY2), true));
                al.Add(new PathFigure(new System.Windows.Point(ActualMargin, height - ActualY2), cl, false));

                // 螺旋曲线
                var dl = new List<PathSegment>();
                // The smooth ramp starts on the Y1 baseline; GetArcPoints returns absolute points
                // already shifted by the margin and flipped into screen coordinates.
                dl.Add(new PolyLineSegment(
                    GetArcPoints(ActualT1, ActualT2, ActualN, ActualMargin, ActualY1), true));
                al.Add(new PathFigure(new System.Windows.Point(ActualMargin, height - ActualY1), dl, false));
                // 正常曲线
                var el = new List<PathSegment>();
                // Over the same span T1+T2+T1, the trapezoid climbs to height N during the first
                // T1, holds level for T2 and drops back to the Y2 baseline over the last T1.
                el.Add(new PolyLineSegment
                {
                    Points =
                    {
                        new System.Windows.Point(ActualMargin + ActualT1, height - (int) Direction * ActualN - ActualY2),
                        new System.Windows.Point(ActualMargin + ActualT1 + ActualT2, height - (int) Direction * ActualN - ActualY2),
                        new System.Windows.Point(ActualMargin + ActualT1 + ActualT2 + ActualT1, height - ActualY2)
                    }
                });
                al.Add(new PathFigure(new System.Windows.Point(ActualMargin, height - ActualY2), el, false));

                var geometry = new PathGeometry(al);
                // The handler is copied before the null check so an unsubscribe between the check
                // and the call cannot leave a null delegate.
                var handler = Rendered;
                if (handler != null)
                    handler(this, EventArgs.Empty);
                return geometry;
            }
        }

        /// <summary>
        /// Keeps the offered constraint, not the desired size, as the drawing area; Rect(Size)
        /// places it at the origin.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _rect = new Rect(constraint);
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Samples the ramp at 10001 evenly spaced x values across t1+t2+t1: a quadratic rise to
        /// ap1 = t1*n/2, a linear rise of ap2 = t2*n, then a mirrored quadratic adding ap1 again.
        /// At x = t1 the quadratic's slope 2*ap1/t1 equals n, the same as the linear slope ap2/t2,
        /// so the joins have no corner.
        /// </summary>
        private System.Windows.Point[] GetArcPoints(double t1, double t2, double n, double margin, double yBase)
        {
            var num = 10000;
            var ap1 = t1 * n / 2;
            var ap2 = t2 * n;

            var points = new System.Windows.Point[num + 1];

            var dValues = new double[num + 1];
            var xValues = new double[num + 1];

            // Y Max
            double dMax = 0;

            // X Step
            var step = (t1 + t2 + t1) / num;

            for (var i = 0; i < num + 1; i++)
            {
                // X value
                var x = i * step;

                // Y value
                double dMul;

                // With t1 20, t2 299.5 and n 252: ap1 = 2520, ap2 = 75474, and the last sample
                // reaches ap1+ap2+ap1 = 80514.
                if (x <= t1)
                    dMul = x / t1 * (x / t1) * ap1;
                else if (x <= t1 + t2)
                    dMul = ap1 + (x - t1) / t2 * ap2;
                else
                    dMul = ap1 + ap2 + ap1 -
                           (t1 + t2 + t1 - x) / t1 * ((t1 + t2 + t1 - x) / t1) * ap1;

                // Temporary storage
                xValues[i] = x;
                dValues[i] = dMul;

                // The samples never decrease, so dMax ends as the last sample's value; dividing by
                // it rescales the curve so its total rise is exactly n pixels.
                if (dMul > dMax)
                    dMax = dMul;
            }

            // Y 坐标轴开始处等于 "n" 个像素
            for (var i = 0; i < num + 1; i++)
                points[i] = new System.Windows.Point(xValues[i] + margin,
                    _rect.Height - (int) Direction * dValues[i] * n / dMax - yBase);

            return points;
        }
    }
}
