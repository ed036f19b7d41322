/*
 * Shows two draggable vertical cursors, A and B, and a separate info window that compares the
 * series at both positions. Enter adds the cursors at one third and two thirds of the plot width,
 * opens the window at its saved bounds and fills it. Each cursor drag calls ShowCursorInfo through
 * the base handlers, and it rebuilds the window's rows from the samples nearest each cursor and
 * the Y values between them. Exit detaches the handlers, removes both cursors, saves the window
 * bounds to settings and closes the window. ShowCursorInfo reads InfoWindow, so it works only
 * between Enter and Exit.
 */
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using PlotView = OxyPlot.Wpf.PlotView;
using HorizontalAlignment = OxyPlot.HorizontalAlignment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    /// <summary>
    /// 双游标
    /// </summary>
    public class DoubleCursorState : CursorState
    {
        private LineAnnotation Cursor1 { get; set; }

        private LineAnnotation Cursor2 { get; set; }

        private DoubleCursorInfoWindow InfoWindow { get; set; }

        public DoubleCursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider)
            : base(plotView, rulerYAxisKeyProvider)
        {

        }

        public override void Enter()
        {
            base.Enter();

            this.PlotView.Model.MouseDown += this.Model_MouseDown;
            this.PlotView.Model.MouseMove += this.Model_MouseMove;

            // The initial X is the data value under one third of the view's pixel width. The "A"
            // label sits at the line's end (TextLinePosition 1), aligned left with 5 pixels of
            // padding.
            var cursor1 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = this.PlotView.Model.DefaultXAxis.InverseTransform(this.PlotView.ActualWidth / 3),
                ToolTip = "A",
                Color = OxyColors.White,
                Text = "A",
                TextOrientation = AnnotationTextOrientation.Horizontal,
                TextColor = OxyColors.White,
                TextLinePosition = 1,
                TextHorizontalAlignment = HorizontalAlignment.Left,
                TextPadding = 5
            };
            this.Cursor1 = cursor1;
            Cursor1.MouseDown += this.Cursor_MouseDown;
            Cursor1.MouseMove += this.Cursor_MouseMove;
            Cursor1.MouseUp += this.Cursor_MouseUp;
            this.PlotView.Model.Annotations.Add(Cursor1);

            // Same setup as A, placed under two thirds of the view width so the cursors start
            // apart.
            var cursor2 = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = this.PlotView.Model.DefaultXAxis.InverseTransform(this.PlotView.ActualWidth / 3 * 2),
                ToolTip = "B",
                Color = OxyColors.White,
                Text = "B",
                TextOrientation = AnnotationTextOrientation.Horizontal,
                TextColor = OxyColors.White,
                TextLinePosition = 1,
                TextHorizontalAlignment = HorizontalAlignment.Left,
                TextPadding = 5
            };
            this.Cursor2 = cursor2;
            Cursor2.MouseDown += this.Cursor_MouseDown;
            Cursor2.MouseMove += this.Cursor_MouseMove;
            Cursor2.MouseUp += this.Cursor_MouseUp;
            this.PlotView.Model.Annotations.Add(Cursor2);

            this.PlotView.Model.InvalidatePlot(false);

            // A new window is created on every Enter and is owned by the main window.
            this.InfoWindow = new DoubleCursorInfoWindow();
            this.InfoWindow.Owner = Application.Current.MainWindow;
            this.InfoWindow.Closed += this.InfoWindow_Closing;
            Settings setting = Settings.Default;
            // An empty stored rectangle means no bounds were saved, so the window keeps its
            // default size and position.
            if (!setting.WindowDounds.IsEmpty)
            {
                this.InfoWindow.Width = setting.WindowDounds.Width;
                this.InfoWindow.Height = setting.WindowDounds.Height;
                this.InfoWindow.Left = setting.WindowDounds.Left;
                this.InfoWindow.Top = setting.WindowDounds.Top;
            }
            this.InfoWindow.Show();
            // This needs InfoWindow, which is set above, because ShowCursorInfo reads the view
            // model from its DataContext.
            this.ShowCursorInfo();
        }

        public override void Exit()
        {
            base.Exit();

            this.PlotView.Model.MouseDown -= this.Model_MouseDown;
            this.PlotView.Model.MouseMove -= this.Model_MouseMove;
            this.Cursor1.MouseDown -= this.Cursor_MouseDown;
            this.Cursor1.MouseMove -= this.Cursor_MouseMove;
            this.Cursor1.MouseUp -= this.Cursor_MouseUp;
            this.Cursor2.MouseDown -= this.Cursor_MouseDown;
            this.Cursor2.MouseMove -= this.Cursor_MouseMove;
            this.Cursor2.MouseUp -= this.Cursor_MouseUp;
            this.PlotView.Model.Annotations.Remove(this.Cursor1);
            this.PlotView.Model.Annotations.Remove(this.Cursor2);

            this.PlotView.Model.InvalidatePlot(false);
            Settings setting = Settings.Default;
            // The bounds are read before Close, so the next Enter reopens the window where it was
            // left.
            setting.WindowDounds = new Rect(this.InfoWindow.Left, this.InfoWindow.Top, this.InfoWindow.Width, this.InfoWindow.Height);
            setting.Save();
            this.InfoWindow.Closing -= this.InfoWindow_Closing;
            this.InfoWindow.Close();
            this.InfoWindow = null;
        }

        public override void ShowCursorInfo()
        {
            var data = this.InfoWindow.DataContext as DoubleCursorInfoWindowViewModel;
            // Rows are rebuilt from scratch on every call rather than updated in place.
            data.CursorInfo.Clear();
            foreach (var item in this.RulerYAxisKeyProvider.EnabledYAxisKeys)
            {
                // Finds the first LineSeries plotted against this enabled Y axis key, where Item1
                // is the key.
                var line = this.PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == item.Item1) as LineSeries;

                var nearestPoint1 = this.GetNearestPoint(line.Points, new DataPoint(this.Cursor1.X, 0));
                var nearestPoint2 = this.GetNearestPoint(line.Points, new DataPoint(this.Cursor2.X, 0));
                // Samples between the two nearest X values, inclusive, feed the statistics
                // whichever cursor is on the left.
                var rangeY = this.GetRangeY(line.Points, nearestPoint1.X, nearestPoint2.X);

                // The first enabled series also adds one X axis row with X at A, X at B and B
                // minus A, for example 2.000, 5.000 and 3.000.
                if (data.CursorInfo.Count == 0)
                {
                    data.CursorInfo.Add(new DoubleCursorInfoWindowModel()
                    {
                        YAxisTitle = $"{line.XAxis.Title} [{line.XAxis.Unit}]",
                        YAxisValue1 = $"{nearestPoint1.X:F3}",
                        YAxisValue2 = $"{nearestPoint2.X:F3}",
                        Value2SubValue1 = $"{nearestPoint2.X - nearestPoint1.X:F3}"
                    });
                }

                data.CursorInfo.Add(new DoubleCursorInfoWindowModel()
                {
                    YAxisTitle = $"{line.YAxis.Title}{(line.YAxis.Unit != null ? " [" + line.YAxis.Unit + "]" : string.Empty)}",
                    YAxisValue1 = $"{nearestPoint1.Y:F3}",
                    YAxisValue2 = $"{nearestPoint2.Y:F3}",
                    Value2SubValue1 = $"{nearestPoint2.Y - nearestPoint1.Y:F3}",
                    Average = $"{this.CalcAvg(rangeY):F3}",
                    Min = $"{this.CalcMin(rangeY):F3}",
                    Max = $"{this.CalcMax(rangeY):F3}",
                    RMS = $"{this.CalcRMS(rangeY):F3}"
                });
            }
        }

        /// <summary>
        /// The four statistics helpers return 0 for an empty range, where LINQ's Average, Min and
        /// Max would throw. Count() re-runs the deferred filter from GetRangeY.
        /// </summary>
        private double CalcAvg(IEnumerable<double> values)
        {
            if (values.Count() > 0)
            {
                return values.Average();
            }
            else
            {
                return 0;
            }
        }

        private double CalcRMS(IEnumerable<double> values)
        {
            if (values.Count() > 0)
            {
                // Root mean square: values 3 and 4 give sqrt((9 + 16) / 2), about 3.536.
                return Math.Sqrt(values.Average(val => val * val));
            }
            else
            {
                return 0;
            }
        }

        private double CalcMin(IEnumerable<double> values)
        {
            if (values.Count() > 0)
            {
                return values.Min();
            }
            else
            {
                return 0;
            }
        }

        private double CalcMax(IEnumerable<double> values)
        {
            if (values.Count() > 0)
            {
                return values.Max();
            }
            else
            {
                return 0;
            }
        }

        private IEnumerable<double> GetRangeY(IEnumerable<DataPoint> points, double startX, double endX)
        {
            // Ordering the bounds makes the range independent of cursor order; startX 5 and endX 2
            // select samples with X from 2 to 5.
            var min = Math.Min(startX, endX);
            var max = Math.Max(startX, endX);
            return points.Where(p => p.X >= min && p.X <= max).Select(p => p.Y);
        }

        /// <summary>
        /// Attached to the window's Closed event; it clears the provider's UseCursor flag.
        /// </summary>
        private void InfoWindow_Closing(object sender, EventArgs e)
        {
            this.RulerYAxisKeyProvider.UseCursor = false;
        }
    }
}
