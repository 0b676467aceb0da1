/*
 * Draws only the shadow of a thin strip across the top of its canvas, leaving the rest
 * transparent.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class DropShadowCompenet : SKCanvasView
    {
        public DropShadowCompenet() : base()
        {
            BackgroundColor = Color.Transparent;
            PaintSurface += DropShadowCompenet_PaintSurface;
        }

        void DropShadowCompenet_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear();

            SKPaint paint = new SKPaint
            {
                IsAntialias = true
            };

            // The offset is zero, the blur is the full canvas width across and 4 px down, and
            // DrawShadowOnly leaves the 5-px rectangle itself undrawn. These values are in pixels
            // and are not scaled by density.
            paint.ImageFilter = SKImageFilter.CreateDropShadow(0, 0, info.Width, 4, Color.Black.ToSKColor(), SKDropShadowImageFilterShadowMode.DrawShadowOnly);
            canvas.DrawRect(SKRect.Create(info.Width, 5), paint);
        }
    }
}
