/*
 * Draws a horizontal, dimension-style arrow across the measured area: filled triangular heads at
 * both ends on the line y = 10, a shaft between them, and vertical extension lines down the left
 * and right edges. MeasureOverride stores the available size in _rect, and DefiningGeometry reads
 * _rect on every access, so the geometry follows the latest measure pass.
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
    public class ReferenceArrow : Shape
    {
        /// <summary>
        /// Each arrowhead is 5√3 (about 8.66) long and 10 wide, which makes an equilateral triangle
        /// with 10 px sides. The shaft is drawn at y = 10.
        /// </summary>
        private const double ARROW_SIDE = 10;

        /// <summary>
        /// Orientation is not used by the geometry; the arrow is always horizontal.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ReferenceArrow),
                new PropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Assigned only in MeasureOverride; before the first measure it is a zero-size rect at the
        /// origin.
        /// </summary>
        private Rect _rect;

        public Orientation Orientation
        {
            get => (Orientation) GetValue(OrientationProperty);

            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// Builds a new geometry from _rect on each read rather than caching one.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                var start = new System.Windows.Point(_rect.Left, ARROW_SIDE);
                var end = new System.Windows.Point(_rect.Right, ARROW_SIDE);

                var seg1 = new List<PathSegment>();
                var poly1 = new PolyLineSegment();
                poly1.Points.Add(start);
                // The left head has its tip on start and its base 5√3 to the right, spanning y 5
                // to 15; for start (0,10) the corners are (0,10), (8.66,5) and (8.66,15).
                poly1.Points.Add(new System.Windows.Point(start.X + 5 * Math.Sqrt(3), start.Y - 5));
                poly1.Points.Add(new System.Windows.Point(start.X + 5 * Math.Sqrt(3), start.Y + 5));
                seg1.Add(poly1);

                var seg2 = new List<PathSegment>();
                var poly2 = new PolyLineSegment();
                poly2.Points.Add(end);
                // The right head mirrors the left one; for end (100,10) the corners are (100,10),
                // (91.34,5) and (91.34,15).
                poly2.Points.Add(new System.Windows.Point(end.X - 5 * Math.Sqrt(3), end.Y - 5));
                poly2.Points.Add(new System.Windows.Point(end.X - 5 * Math.Sqrt(3), end.Y + 5));
                seg2.Add(poly2);

                var seg3 = new List<PathSegment>();
                var line = new LineSegment(end, true);
                seg3.Add(line);

                var seg4 = new List<PathSegment>();
                // The extension lines run from the top corners to the bottom corners, so with zero
                // height they have no length.
                var line2 = new LineSegment(_rect.BottomLeft, true);
                seg4.Add(line2);

                var seg5 = new List<PathSegment>();
                var line3 = new LineSegment(_rect.BottomRight, true);
                seg5.Add(line3);

                // The order of the figures is: two filled heads, the shaft, then the left and
                // right extension lines from top to bottom.
                return new PathGeometry(new List<PathFigure>
                {
                    new PathFigure(start, seg1, true) {IsFilled = true},
                    new PathFigure(end, seg2, true) {IsFilled = true},
                    new PathFigure(start, seg3, true) {IsFilled = true},
                    new PathFigure(_rect.TopLeft, seg4, true) {IsFilled = true},
                    new PathFigure(_rect.TopRight, seg5, true) {IsFilled = true}
                });
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // An unbounded dimension becomes 0, so an unbounded width gives a zero-width rect and
            // both heads start at x = 0.
            var width = double.IsInfinity(constraint.Width) ? 0 : constraint.Width;
            var height = double.IsInfinity(constraint.Height) ? 0 : constraint.Height;
            _rect = new Rect(new Size(width, height));
            // _rect is assigned before the base measure, which works from DefiningGeometry.
            return base.MeasureOverride(constraint);
        }
    }
}
