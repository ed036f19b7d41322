/*
 * Draws a rotary dial. The Angle dependency property, in degrees, rotates the template's
 * PART_Thumb, and each arrange pass rebuilds a ring of ticks and labels inside the template's
 * PART_RootGrid. ArrangeOverride writes the Size property, whose setter starts the rebuild, so the
 * scale follows the control's current height. The generated elements are tracked in one list, so
 * each rebuild first removes the previous set. Both the rotation and the scale find their template
 * parts by name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// Rotary dial whose Angle, in degrees, rotates the template's PART_Thumb.
    /// </summary>
    public class Dial : Control
    {
        public static readonly DependencyProperty AngleProperty;
        private const double PERIOD = 360.0;
        private const int LARGE_SCALE_COUNT = 8;
        private const int SMALL_SCALE_COUNT = 4;
        private Size _size;
        /// <summary>
        /// Holds every major tick, minor tick and label border added to the grid, 48 per build (8 ×
        /// (1 + 4 + 1)), so the next rebuild removes exactly these and leaves other grid children
        /// alone.
        /// </summary>
        private readonly List<UIElement> _scaleElements = new List<UIElement>();

        static Dial()
        {
            // Angle starts at 0 degrees and every change goes through OnAngleChanged; the style
            // key override makes the control use the default style keyed by its own type.
            AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Dial), new PropertyMetadata((double)0, new PropertyChangedCallback(Dial.OnAngleChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Dial), new FrameworkPropertyMetadata(typeof(Dial)));
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        private Size Size
        {
            get { return this._size; }
            // Each arrange pass sets this, and the scale is built from the new height because
            // every tick pivots about the centre.
            set
            {
                this._size = value;
                this.OnSizeChanged();
            }
        }

        private static void OnAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Dial).OnAngleChanged((double)e.NewValue);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Every arrange pass goes through the Size setter, so even an unchanged size rebuilds
            // the whole scale.
            this.Size = arrangeBounds;
            return base.ArrangeOverride(arrangeBounds);
        }

        public override void OnApplyTemplate()
        {
            // The property callback runs only on later changes, so the current Angle is applied
            // here once the thumb exists.
            base.OnApplyTemplate();
            (this.Template.FindName("PART_Thumb", this) as Thumb).RenderTransform = new RotateTransform(this.Angle);
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            double horizontalChange = e.HorizontalChange;
            double num1 = e.VerticalChange;
            double num2 = this.Size.Height / 2.0;
            // Picks the branch by the sign of the horizontal change and adds π/2 or π to the
            // arctangent; the result in radians is then turned into degrees, so π gives 180.
            double num3 = horizontalChange >= 0.0 ? Math.PI / 2.0 + Math.Atan(num1 - num2 / horizontalChange) : Math.PI + Math.Atan(num1 - num2 / horizontalChange);
            this.Angle = num3 / Math.PI * 180.0;
        }

        private void OnAngleChanged(double angle)
        {
            // Rotation is only applied when the template holds a Thumb named PART_Thumb.
            if (this.Template.FindName("PART_Thumb", this) is Thumb)
                (this.Template.FindName("PART_Thumb", this) as Thumb).RenderTransform = new RotateTransform(angle);
        }

        private void OnSizeChanged()
        {
            Grid grid = (this.Template.FindName("PART_RootGrid", this) as Grid);
            // Removing the last build's elements first keeps repeated arrange passes from stacking
            // duplicate ticks and labels in the grid.
            foreach (UIElement element in this._scaleElements)
                grid.Children.Remove(element);
            this._scaleElements.Clear();
            // Eight labelled major ticks 45° apart make up the full 360°.
            for (int index1 = 0; index1 < LARGE_SCALE_COUNT; ++index1)
            {
                Rectangle rectangle1 = new Rectangle();
                rectangle1.Width = 5.0;
                rectangle1.Height = 20.0;
                rectangle1.Fill = this.Foreground;
                rectangle1.VerticalAlignment = VerticalAlignment.Top;
                rectangle1.Margin = new Thickness(0.0, 5.0, 0.0, 0.0);
                // Puts the pivot at the grid centre: height 200, margin 5, tick height 20 gives
                // (100 - 5) / 20 = 4.75, that is, 95 px below the tick's top.
                rectangle1.RenderTransformOrigin = new Point(0.5, ((this.Size.Height / 2.0 - rectangle1.Margin.Top) / rectangle1.Height));
                rectangle1.RenderTransform = new RotateTransform(45.0 * (double)index1);
                grid.Children.Add(rectangle1);
                this._scaleElements.Add(rectangle1);
                // Four minor ticks per major step, 45 / 4 = 11.25° apart; the first lies under the
                // major tick.
                for (int index2 = 0; index2 < SMALL_SCALE_COUNT; ++index2)
                {
                    Rectangle rectangle2 = new Rectangle();
                    rectangle2.Width = 2.0;
                    rectangle2.Height = 10.0;
                    rectangle2.Fill = this.Foreground;
                    rectangle2.VerticalAlignment = VerticalAlignment.Top;
                    rectangle2.Margin = new Thickness(0.0, 7.0, 0.0, 0.0);
                    // With height 200 the minor tick pivots at (100 - 7) / 10 = 9.3 of its own
                    // height, which is the same centre the major ticks turn about.
                    rectangle2.RenderTransformOrigin = new Point(0.5, ((this.Size.Height / 2.0 - rectangle2.Margin.Top) / rectangle2.Height));
                    rectangle2.RenderTransform = new RotateTransform((45.0 * index1 + 45.0 / 4.0 * (double)index2));
                    grid.Children.Add(rectangle2);
                    this._scaleElements.Add(rectangle2);
                }
                // The label is turned back by the same angle its border is rotated, so the text
                // stays upright; at index 2 the border turns 90° and the label -90°.
                Label label1 = new Label()
                {
                    Content = (45.0 * (double)index1).ToString(),
                    Foreground = Foreground,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new RotateTransform(-45.0 * (double)index1)
                };
                Border border = new Border()
                {
                    Width = 35.0,
                    Height = 30.0,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0.0, 22.0, 0.0, 0.0),
                    Child = label1
                };
                // Same centre pivot as the ticks, measured from the border's 22 px top margin.
                border.RenderTransformOrigin = new Point(0.5, ((this.Size.Height / 2.0 - border.Margin.Top) / border.Height));
                border.RenderTransform = new RotateTransform(45.0 * (double)index1);
                grid.Children.Add(border);
                this._scaleElements.Add(border);
            }
        }
    }
}
