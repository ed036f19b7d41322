// Stand-in for OxyPlot.Wpf (not the real library): PlotBase draws its PlotModel, hands mouse and key
// input to its PlotController, shows the tracker and zoom rectangle, and saves itself as a bitmap.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public abstract class PlotBase : Control, IPlotView
    {
        private readonly PlotController _defaultController = new PlotController();
        private TrackerHitResult _tracker;
        private OxyRect? _zoomRectangle;

        protected PlotBase()
        {
            Focusable = true;
            ClipToBounds = true;
            // A model is drawn only after an update, which a Plot gets first here, with its axes.
            Loaded += (s, e) => InvalidatePlot();
        }

        public abstract PlotModel ActualModel { get; }
        /// <summary>
        /// This is always the stub's own PlotController, since there is no Controller property,
        /// while OxyPlot.Wpf's PlotView uses the Controller it is given and falls back to a default
        /// one only when none is set.
        /// </summary>
        public IPlotController ActualController => _defaultController;
        Model IView.ActualModel => ActualModel;
        IController IView.ActualController => ActualController;
        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        public Cursor PanCursor { get; set; } = Cursors.Hand;

        /// <summary>Updates the model (with its data when updateData) and redraws; callable from any thread.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            UpdateModel(updateData);
            if (Dispatcher.CheckAccess()) InvalidateVisual();
            else Dispatcher.BeginInvoke(new Action(InvalidateVisual));
        }

        protected virtual void UpdateModel(bool updateData)
        {
            var model = ActualModel;
            if (model == null) return;
            lock (model.SyncRoot) ((IPlotModel)model).Update(updateData);
        }

        public void ResetAllAxes()
        {
            ActualModel?.ResetAllAxes();
            InvalidatePlot(false);
        }

        public void SetCursorType(CursorType cursorType)
        {
            // Only the pan cursor can be set here and the zoom cursors are fixed, while
            // OxyPlot.Wpf also offers properties for the zoom rectangle, horizontal and vertical
            // zoom cursors.
            Cursor = cursorType == CursorType.Pan ? PanCursor
                : cursorType == CursorType.ZoomRectangle ? Cursors.SizeNWSE
                : cursorType == CursorType.ZoomHorizontal ? Cursors.SizeWE
                : cursorType == CursorType.ZoomVertical ? Cursors.SizeNS
                : Cursors.Arrow;
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
            _tracker = trackerHitResult;
            InvalidateVisual();
        }

        public void HideTracker()
        {
            _tracker = null;
            InvalidateVisual();
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
            _zoomRectangle = rectangle;
            InvalidateVisual();
        }

        public void HideZoomRectangle()
        {
            _zoomRectangle = null;
            InvalidateVisual();
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        /// <summary>The plot as it is drawn now, at its current size.</summary>
        public BitmapSource ToBitmap()
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Background ?? Brushes.White, null, new Rect(RenderSize));
                RenderModel(dc);
            }
            var bitmap = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(ActualWidth)), Math.Max(1, (int)Math.Ceiling(ActualHeight)), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>Saves ToBitmap as a PNG file.</summary>
        public void SaveBitmap(string fileName)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(ToBitmap()));
            using (var stream = File.Create(fileName)) encoder.Save(stream);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A background, transparent or not, makes the whole area receive the mouse.
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            RenderModel(dc);
            // The zoom rectangle is drawn directly as a translucent yellow box with a black
            // outline, and no template is used, unlike OxyPlot.Wpf, which takes its look from a
            // zoom rectangle template.
            if (_zoomRectangle is OxyRect zoom)
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x40, 0xFF, 0xFF, 0x00)), new Pen(Brushes.Black, 1), new Rect(zoom.Left, zoom.Top, zoom.Width, zoom.Height));
            // The tracker is drawn here as a plain text box offset 8 pixels from the hit point,
            // with no tracker template or TrackerDefinitions, unlike OxyPlot.Wpf, which shows it
            // in a TrackerControl.
            if (_tracker != null && !string.IsNullOrEmpty(_tracker.Text))
            {
                var text = new FormattedText(_tracker.Text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Black, 1.0);
                var box = new Rect(_tracker.Position.X + 8, _tracker.Position.Y + 8, text.Width + 8, text.Height + 6);
                dc.DrawRectangle(Brushes.LightYellow, new Pen(Brushes.Gray, 1), box);
                dc.DrawText(text, new Point(box.X + 4, box.Y + 3));
            }
        }

        private void RenderModel(DrawingContext dc)
        {
            var model = ActualModel;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0) return;
            var context = new DrawingRenderContext(dc);
            lock (model.SyncRoot) ((IPlotModel)model).Render(context, ActualWidth, ActualHeight);
            context.ResetClip();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Handled) return;
            Focus();
            CaptureMouse();
            e.Handled = ActualController.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                ChangedButton = (OxyMouseButton)Enum.Parse(typeof(OxyMouseButton), e.ChangedButton.ToString()),
                ClickCount = e.ClickCount,
                Position = Position(e),
                ModifierKeys = Modifiers(),
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!e.Handled) e.Handled = ActualController.HandleMouseMove(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Handled) return;
            e.Handled = ActualController.HandleMouseUp(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
            ReleaseMouseCapture();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled) e.Handled = ActualController.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Delta = e.Delta, Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (!e.Handled) e.Handled = ActualController.HandleMouseEnter(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (!e.Handled) e.Handled = ActualController.HandleMouseLeave(this, new OxyMouseEventArgs { Position = Position(e), ModifierKeys = Modifiers() });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            var key = Enum.TryParse(e.Key.ToString(), out OxyKey oxyKey) ? oxyKey : OxyKey.Unknown;
            e.Handled = ActualController.HandleKeyDown(this, new OxyKeyEventArgs { Key = key, ModifierKeys = Modifiers() });
        }

        private ScreenPoint Position(MouseEventArgs e)
        {
            var point = e.GetPosition(this);
            return new ScreenPoint(point.X, point.Y);
        }

        private static OxyModifierKeys Modifiers()
        {
            var keys = Keyboard.Modifiers;
            var result = OxyModifierKeys.None;
            if ((keys & ModifierKeys.Shift) != 0) result |= OxyModifierKeys.Shift;
            if ((keys & ModifierKeys.Control) != 0) result |= OxyModifierKeys.Control;
            if ((keys & ModifierKeys.Alt) != 0) result |= OxyModifierKeys.Alt;
            if ((keys & ModifierKeys.Windows) != 0) result |= OxyModifierKeys.Windows;
            return result;
        }
    }
}
