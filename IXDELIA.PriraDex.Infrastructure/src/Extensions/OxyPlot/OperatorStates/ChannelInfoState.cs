/*
 * Shows a white text overlay in a corner of the plot that lists, for each enabled Y axis key from
 * the provider, the axis title and the minimum and maximum Y of the line series on that axis. Each
 * line is drawn in the color paired with its key. Enter creates the annotation, adds it and fills
 * it, Exit removes it and clears the reference, and UpdateChannelInfo refreshes the lines while
 * the state is active.
 */
using IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.Annotations;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Infrastructure.Extensions.OxyPlot.OperatorStates
{
    /// <summary>
    /// 通道信息状态
    /// </summary>
    public class ChannelInfoState : StateBase
    {
        #region 字段和属性
        public ScreenLinesAnnotation ChannelInfoAnnotation { get; set; }

        /// <summary>
        /// Cleared and rebuilt on every update, then assigned to the annotation as its Text, so the
        /// annotation shows this same list object.
        /// </summary>
        private List<Tuple<string, Color>> ChannelInfo { get; set; } = new List<Tuple<string, Color>>();
        #endregion

        public ChannelInfoState(PlotView plotView, IRulerYAxisKeyProvider rulerYAxisKeyProvider) : base(plotView, rulerYAxisKeyProvider)
        {
        }

        public override void Enter()
        {
            ChannelInfoAnnotation = new ScreenLinesAnnotation
            {
                TextColor = OxyColor.Parse(Colors.White.ToString()),
                Offset = new ScreenVector(10, -10),
                TextHorizontalAlignment = HorizontalAlignment.Left,
                TextVerticalAlignment = VerticalAlignment.Bottom,
                StrokeThickness = 0
            };
            PlotView.Model.Annotations.Add(ChannelInfoAnnotation);
            UpdateChannelInfo();
        }

        public override void Exit()
        {
            PlotView.Model.Annotations.Remove(ChannelInfoAnnotation);
            ChannelInfoAnnotation = null;
            PlotView.InvalidatePlot(false);
        }

        public void UpdateChannelInfo()
        {
            // Null means Enter has not run or Exit has already run, so an update outside the
            // active state does nothing.
            if (ChannelInfoAnnotation == null) return;

            ChannelInfo.Clear();
            foreach (var ch in RulerYAxisKeyProvider.EnabledYAxisKeys)
            {
                var plotModel = PlotView.Model;
                var lineSeries = plotModel.Series.FirstOrDefault(s =>
                    (s as LineSeries)?.YAxisKey == ch.Item1) as LineSeries;
                // F3 keeps three decimals, e.g. a MinY of 0.12345 is shown as 0.123.
                var min = lineSeries.MinY.ToString("F3");
                var max = lineSeries.MaxY.ToString("F3");
                var info = $"[{lineSeries.YAxis.Title}] Min: {min} Max: {max}";
                ChannelInfo.Add(new Tuple<string, Color>(info, ch.Item2));
            }

            ChannelInfoAnnotation.Text = ChannelInfo;
            // Added again if it is no longer among the current model's annotations.
            if (!PlotView.ActualModel.Annotations.Contains(ChannelInfoAnnotation))
            {
                PlotView.ActualModel.Annotations.Add(ChannelInfoAnnotation);
            }

            // Passing false redraws without re-reading series data.
            PlotView.InvalidatePlot(false);
        }
    }
}
