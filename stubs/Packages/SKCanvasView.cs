// Stand-in for SkiaSharp.Views.Forms: a canvas view that paints on the main thread into a raster
// SKSurface of Width*PixelDensity x Height*PixelDensity pixels, and touches delivered by the phone
// through SendTouch (locations in pixels).
using System;
using System.Threading;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        /// <summary>
        /// Pixels per device-independent unit: the display density the platform would give.
        /// </summary>
        public static float PixelDensity { get; set; } = 1;

        int pendiente;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }
        public bool IgnorePixelScaling { get; set; }

        /// <summary>
        /// Asks for a repaint on the main thread, from any thread; requests pending at once paint
        /// once. Without Forms.Init there is no platform and nothing paints.
        /// </summary>
        public void InvalidateSurface()
        {
            if (Interlocked.Exchange(ref pendiente, 1) == 1)
            {
                return;
            }
            try
            {
                Device.BeginInvokeOnMainThread(Pintar);
            }
            catch (InvalidOperationException)
            {
                pendiente = 0;
            }
        }

        void Pintar()
        {
            pendiente = 0;
            float densidad = PixelDensity;
            SKImageInfo info = new SKImageInfo((int)(Width * densidad), (int)(Height * densidad));
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            using (SKSurface surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        /// <summary>
        /// A new size repaints, as the platform view does when laid out.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>
        /// The phone's way to touch the view (one finger, id 0). Does nothing unless
        /// EnableTouchEvents; returns whether the view handled the touch.
        /// </summary>
        public bool SendTouch(SKTouchAction action, SKPoint location)
        {
            if (!EnableTouchEvents)
            {
                return false;
            }
            SKTouchEventArgs e = new SKTouchEventArgs(action, location);
            OnTouch(e);
            return e.Handled;
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected virtual void OnTouch(SKTouchEventArgs e)
        {
            Touch?.Invoke(this, e);
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Cancelled,
        Exited
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction type, SKPoint location)
        {
            ActionType = type;
            Location = location;
        }

        public SKTouchAction ActionType { get; }
        public SKPoint Location { get; }
        public bool Handled { get; set; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
