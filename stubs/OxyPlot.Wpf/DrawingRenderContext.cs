// Stand-in for OxyPlot.Wpf (not the real library): draws what a PlotModel renders onto a WPF
// DrawingContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal class DrawingRenderContext : RenderContextBase
    {
        private readonly DrawingContext _dc;
        private bool _clipped;

        public DrawingRenderContext(DrawingContext dc)
        {
            _dc = dc;
            RendersToScreen = true;
        }

        /// <summary>
        /// The aliased argument is ignored here and in DrawPolygon, so edges are always drawn
        /// anti-aliased, while the OxyPlot.Wpf render contexts switch the edge mode to aliased when
        /// it is true.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            var pen = ToPen(stroke, thickness, dashArray, lineJoin);
            if (pen != null && points.Count > 1) _dc.DrawGeometry(null, pen, Figure(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count > 1) _dc.DrawGeometry(ToBrush(fill), ToPen(stroke, thickness, dashArray, lineJoin), Figure(points, true));
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            _dc.DrawEllipse(ToBrush(fill), ToPen(stroke, thickness, null, LineJoin.Miter), new Point(rect.Center.X, rect.Center.Y), rect.Width / 2, rect.Height / 2);
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate,
            HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, ToBrush(fill));
            if (maxSize != null)
            {
                formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
            }
            var dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;
            _dc.PushTransform(new TranslateTransform(p.X, p.Y));
            _dc.PushTransform(new RotateTransform(rotate));
            _dc.DrawText(formatted, new Point(dx, dy));
            _dc.Pop();
            _dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override bool SetClip(OxyRect clippingRect)
        {
            ResetClip();
            _dc.PushClip(new RectangleGeometry(new Rect(clippingRect.Left, clippingRect.Top, clippingRect.Width, clippingRect.Height)));
            _clipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (!_clipped) return;
            _dc.Pop();
            _clipped = false;
        }

        private static Geometry Figure(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, true);
            }
            geometry.Freeze();
            return geometry;
        }

        private static FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var weight = FontWeight.FromOpenTypeWeight((int)Math.Max(1, Math.Min(999, double.IsNaN(fontWeight) ? 400 : fontWeight)));
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize > 0 ? fontSize : 12, brush, 1.0);
        }

        internal static Color ToColor(OxyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);

        private static Brush ToBrush(OxyColor color)
        {
            if (!color.IsVisible()) return null;
            var brush = new SolidColorBrush(ToColor(color));
            brush.Freeze();
            return brush;
        }

        private static Pen ToPen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0) return null;
            var pen = new Pen(ToBrush(stroke), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter,
            };
            if (dashArray != null) pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            pen.Freeze();
            return pen;
        }
    }
}
