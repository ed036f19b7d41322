/*
 * Draws five guide lines and three labels over a child element named curve once that element
 * reports it has rendered. MeasureOverride records the available size in _rect, and
 * OnCurveRendered later reads _rect.Height together with the curve's Actual* layout values to
 * place the lines and labels. Line endpoints are given top-down, so each Y is written as
 * _rect.Height minus a bottom-up offset. The labels use Canvas.SetBottom and take the bottom-up
 * offset directly. The Direction value, cast to int, scales the ActualN lift applied to the line
 * ends and to the txtN label.
 */
using System.Windows;
using System.Windows.Controls;
using IXDELIA.Controls.Primitives;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// PLCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class PLCtrl : UserControl
    {
        #region Fields
        /// <summary>
        /// Size captured on the last measure pass. Only its Height is read, by OnCurveRendered, so
        /// the lines are placed against the height the control was last measured with.
        /// </summary>
        private Rect _rect;

        public static readonly DependencyProperty T1Property = DependencyProperty.Register("T1", typeof(int), typeof(PLCtrl),new PropertyMetadata(2000));
        public static readonly DependencyProperty T2Property = DependencyProperty.Register("T2", typeof(int), typeof(PLCtrl), new PropertyMetadata(29950));
        public static readonly DependencyProperty NProperty = DependencyProperty.Register("N", typeof(int), typeof(PLCtrl), new PropertyMetadata(3000));
        
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(Direction), typeof(PLCtrl), new PropertyMetadata(Direction.CW));
        #endregion

        #region Properties
        public int T1
        {
            get { return (int)GetValue(T1Property); }
            set { SetValue(T1Property, value); }
        }

        public int T2
        {
            get { return (int)GetValue(T2Property); }
            set { SetValue(T2Property, value); }
        }

        public int N
        { 
            get { return (int)GetValue(NProperty); }
            set { SetValue(NProperty, value); }
        }

        public Direction Direction
        {
            get { return (Direction)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
        #endregion

        #region Constructors
        public PLCtrl()
        {
            InitializeComponent();
            // Placing the overlays needs the curve's computed Actual* values, so it waits until
            // the curve raises Rendered instead of happening here. Each Rendered event repositions
            // everything again.
            curve.Rendered += OnCurveRendered;
        }
        #endregion

        #region EventHandlers
        private void OnCurveRendered(object sender, System.EventArgs e)
        {
            curveH.Visibility = Visibility.Visible;
            curveH.X1 = curve.ActualMargin;
            // The horizontal segment sits at the lifted height: with _rect.Height 300, Direction
            // as 1, ActualN 80 and ActualY1 20, Y is 300 - 80 - 20 = 200 from the top.
            curveH.Y1=_rect.Height-(int)Direction* curve.ActualN -curve.ActualY1;
            // It spans from ActualMargin to the right end at ActualMargin + 2*ActualT1 + ActualT2;
            // for margin 10, T1 50 and T2 100 that is x 10 to 210.
            curveH.X2=curve.ActualMargin+curve.ActualT1*2+curve.ActualT2;
            curveH.Y2=_rect.Height - (int)Direction * curve.ActualN-curve.ActualY1;

            curveV.Visibility = Visibility.Visible;
            // Vertical drop at that same right end, from the lifted height down to the ActualY1
            // baseline.
            curveV.X1 = curve.ActualMargin + curve.ActualT1 * 2+curve.ActualT2;
            curveV.Y1 = _rect.Height - (int)Direction * curve.ActualN - curve.ActualY1;
            curveV.X2 = curve.ActualMargin + curve.ActualT1 * 2 + curve.ActualT2;
            curveV.Y2 = _rect.Height - curve.ActualY1;

            line1.Visibility = Visibility.Visible;
            // line1 and line2 mark the ends of the T1 and T2 spans (x 60 and 160 in the example
            // above). They measure from the ActualY2 baseline rather than ActualY1.
            line1.X1 = curve.ActualMargin + curve.ActualT1;
            line1.Y1 = _rect.Height - (int)Direction * curve.ActualN - curve.ActualY2;
            line1.X2 = curve.ActualMargin + curve.ActualT1;
            line1.Y2 = _rect.Height-curve.ActualY2;

            line2.Visibility = Visibility.Visible;
            line2.X1 = curve.ActualMargin + curve.ActualT1 + curve.ActualT2;
            line2.Y1 = _rect.Height - (int)Direction * curve.ActualN - curve.ActualY2;
            line2.X2 = curve.ActualMargin + curve.ActualT1 + curve.ActualT2;
            line2.Y2 = _rect.Height - curve.ActualY2;

            lineN.Visibility = Visibility.Visible;
            // lineN runs across the first T1 span only, at the same lifted height as the top of
            // line1.
            lineN.X1 = curve.ActualMargin;
            lineN.Y1 = _rect.Height - (int)Direction * curve.ActualN - curve.ActualY2;
            lineN.X2 = curve.ActualMargin + curve.ActualT1;
            lineN.Y2 = _rect.Height - (int)Direction * curve.ActualN - curve.ActualY2;

            txtT1.Visibility = Visibility.Visible;
            // Labels show the curve's own T1, T2 and N values, not this control's properties of
            // the same names.
            txtT1.Content = curve.T1;
            // The left edge is shifted a fixed 38 units left of line1, and the bottom offset moves
            // with Direction.
            Canvas.SetLeft(txtT1, curve.ActualMargin+ curve.ActualT1 - 38);
            Canvas.SetBottom(txtT1, curve.ActualY2 - (int)Direction * 13 - 13);

            txtT2.Visibility = Visibility.Visible;
            txtT2.Content = curve.T2;
            Canvas.SetLeft(txtT2, curve.ActualMargin + curve.ActualT1+curve.ActualT2);
            Canvas.SetBottom(txtT2, curve.ActualY2 - (int)Direction * 13 - 13);

            txtN.Visibility = Visibility.Visible;
            txtN.Content = curve.N;
            Canvas.SetLeft(txtN, curve.ActualMargin - 38);
            // txtN sits left of the margin at the lifted height, measured from the bottom, so no
            // _rect.Height subtraction is needed.
            Canvas.SetBottom(txtN, curve.ActualY1 + (int)Direction * curve.ActualN - 13);
        }
        #endregion

        #region Methods
        protected override Size MeasureOverride(Size constraint)
        {
            // A parent that measures with unbounded height passes infinity here, so the desired
            // height is kept instead.
            Size desired = base.MeasureOverride(constraint);
            _rect = new Rect(new Size(constraint.Width, double.IsInfinity(constraint.Height) ? desired.Height : constraint.Height));
            return desired;
        }
        #endregion

    }
}
