/*
 * Shows one draggable vertical cursor and a movable on-plot text box with the values at the
 * cursor. Enter places the cursor under the middle of the plot width, attaches the base drag
 * handlers to it and the base text-drag handlers to the box, then fills the box. Each cursor move
 * calls ShowCursorInfo again. Exit detaches the cursor and model handlers and removes both
 * annotations.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using PlotView = OxyPlot.Wpf.PlotView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    /// <summary>
    /// 单游标
    /// </summary>
    public class SingleCursorState : CursorState
    {
        private LineAnnotation Cursor { get; set; }

        private ScreenLinesAnnotation CursorInfoAnnotation { get; set; }

        /// <summary>
        /// Holds the info box's text lines with their colours, cleared and refilled on each
        /// refresh.
        /// </summary>
        private List<Tuple<string, Color>> CursorInfo { get; set; } = new List<Tuple<string, Color>>();

        #region contructor

        public SingleCursorState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider) 
            : base(plotView, rulerYAxisKeyProvider)
        {
        }

        #endregion

        #region override functions

        public override void Enter()
        {
            base.Enter();

            this.PlotView.Model.MouseDown += this.Model_MouseDown;
            this.PlotView.Model.MouseMove += this.Model_MouseMove;

            var cursor = new LineAnnotation()
            {
                Type = LineAnnotationType.Vertical,
                X = PlotView.Model.DefaultXAxis.InverseTransform(PlotView.ActualWidth / 2),
                ToolTip = "Cursor",
                Color = OxyColors.White
            };
            this.Cursor = cursor;
            Cursor.MouseDown += this.Cursor_MouseDown;
            Cursor.MouseMove += this.Cursor_MouseMove;
            Cursor.MouseUp += this.Cursor_MouseUp;
            PlotView.Model.Annotations.Add(Cursor);

            // The box is aligned right and top, offset 10 pixels left and down, with a
            // semi-transparent background and no border.
            this.CursorInfoAnnotation = new ScreenLinesAnnotation()
            {
                TextColor = OxyColor.Parse(Colors.White.ToString()),
                Offset = new ScreenVector(-10, 10),
                TextHorizontalAlignment = HorizontalAlignment.Right,
                TextVerticalAlignment = VerticalAlignment.Top,
                Background = OxyColor.Parse("#40D5D5D5"),
                StrokeThickness = 0
            };
            // Lets the box be dragged by the mouse's screen movement through the base
            // TextAnnotation handlers.
            CursorInfoAnnotation.MouseDown += this.TextAnnotation_MouseDown;
            CursorInfoAnnotation.MouseMove += this.TextAnnotation_MouseMove;
            PlotView.Model.Annotations.Add(CursorInfoAnnotation);

            this.ShowCursorInfo();
        }

        public override void Exit()
        {
            base.Exit();

            this.PlotView.Model.MouseDown -= this.Model_MouseDown;
            this.PlotView.Model.MouseMove -= this.Model_MouseMove;
            this.Cursor.MouseDown -= this.Cursor_MouseDown;
            this.Cursor.MouseMove -= this.Cursor_MouseMove;
            this.Cursor.MouseUp -= this.Cursor_MouseUp;
            PlotView.Model.Annotations.Remove(this.CursorInfoAnnotation);
            PlotView.Model.Annotations.Remove(this.Cursor);
            PlotView.Model.InvalidatePlot(false);
        }

        public override void ShowCursorInfo()
        {
            CursorInfo.Clear();
            foreach (var item in RulerYAxisKeyProvider.EnabledYAxisKeys)
            {
                var line = PlotView.Model.Series.FirstOrDefault(s => (s as LineSeries)?.YAxisKey == item.Item1) as LineSeries;
                // The readout shows the sample nearest the cursor X, not an interpolated value.
                var nearestPoint = GetNearestPoint(line.Points, new DataPoint(Cursor.X, 0));

                // Only the first enabled series adds the X line, in white.
                if (CursorInfo.Count == 0)
                {
                    CursorInfo.Add(new Tuple<string, Color>($"{line.XAxis.Title} {nearestPoint.X:F3} {line.XAxis.Unit}", Colors.White));
                }
                var info = $"{line.YAxis.Title} \t {nearestPoint.Y:F3} {line.YAxis.Unit}";
                // Each Y line takes the colour paired with its key in Item2.
                CursorInfo.Add(new Tuple<string, Color>(info, item.Item2));
            }
            // Assigning the rebuilt list and redrawing makes the box show the new lines.
            this.CursorInfoAnnotation.Text = CursorInfo;
            PlotView.Model.InvalidatePlot(false);
        }

        #endregion
    }
}
