// Stand-in for OxyPlot.Avalonia's PlotView (the package is not served): shows its PlotModel as a
// picture drawn by OxyPlot.SkiaSharp, drawn again when the model or the control's size changes.
// The mouse wheel zooms through the Controller.
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using OxyPlot.SkiaSharp;

namespace OxyPlot.Avalonia
{
    public class PlotView : Control, IPlotView
    {
        public static readonly StyledProperty<PlotModel> ModelProperty = AvaloniaProperty.Register<PlotView, PlotModel>(nameof(Model));

        private Bitmap _picture;

        static PlotView()
        {
            AffectsRender<PlotView>(ModelProperty);
            ModelProperty.Changed.AddClassHandler<PlotView>((v, e) => v.InvalidatePlot(true));
            BoundsProperty.Changed.AddClassHandler<PlotView>((v, e) => v.InvalidatePlot(false));
        }

        public PlotModel Model
        {
            get => GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller { get; set; }

        Model IView.ActualModel => Model;
        public PlotModel ActualModel => Model;
        /// <summary>
        /// A null Controller stays null here, so the wheel does nothing, whereas OxyPlot's PlotView
        /// falls back to a default PlotController.
        /// </summary>
        IController IView.ActualController => Controller;
        public OxyRect ClientArea => new OxyRect(0, 0, Bounds.Width, Bounds.Height);

        /// <summary>
        /// Draws the model again at the control's size.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            var model = Model;
            _picture?.Dispose();
            _picture = null;
            if (model != null && Bounds.Width >= 1 && Bounds.Height >= 1)
            {
                using (var stream = new MemoryStream())
                {
                    new PngExporter { Width = (int)Bounds.Width, Height = (int)Bounds.Height }.Export(model, stream);
                    stream.Position = 0;
                    _picture = new Bitmap(stream);
                }
            }
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            if (_picture != null)
                context.DrawImage(_picture, new Rect(Bounds.Size));
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            var p = e.GetPosition(this);
            if (Controller?.HandleMouseWheel(this, new OxyMouseWheelEventArgs { Position = new ScreenPoint(p.X, p.Y), Delta = (int)(e.Delta.Y * 120) }) == true)
                InvalidatePlot(false);
            base.OnPointerWheelChanged(e);
        }

        /// <summary>
        /// These do nothing in this stub, whereas OxyPlot.Avalonia's PlotView shows the tracker and
        /// zoom rectangle, sets clipboard text and changes the cursor.
        /// </summary>
        public void HideTracker() { }
        public void HideZoomRectangle() { }
        public void SetClipboardText(string text) { }
        public void ShowTracker(TrackerHitResult trackerHitResult) { }
        public void ShowZoomRectangle(OxyRect rectangle) { }
        public void SetCursorType(CursorType cursorType) { }
    }
}
