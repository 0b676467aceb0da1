/*
 * Paints a rounded rectangle filled with FrameColor across the whole canvas. Its corners are 10
 * units, scaled into pixels by App.Screen.Density. Any property change repaints it.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using ZaldaNex.com.layout;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ZaldaNex.com.component {
	public class FrameRound : SKCanvasView {
		public static readonly BindableProperty FrameColorProperty = BindableProperty.Create("FrameColor", typeof(Color), typeof(FrameRound), Color.White, BindingMode.OneWay);

		public Color FrameColor {
			get => (Color)GetValue(FrameColorProperty);
			set {
				SetValue(FrameColorProperty, value);
				InvalidateSurface();
			}
		}

		public FrameRound() : base() {
			// Touch is off, so the frame raises no Touch events of its own.
			this.EnableTouchEvents = false;
			this.BackgroundColor = Color.Transparent;
			this.IgnorePixelScaling = false;
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			base.OnPropertyChanged(propertyName);
			this.InvalidateSurface();
		}

		/// <summary>
		/// With the stroke width fixed at 0, the rectangle starts at the origin and spans the full
		/// pixel size in e.Info. For example, a 300x100 surface at density 2 gets a 300x100
		/// rectangle with 20-pixel corners.
		/// </summary>
		protected override void OnPaintSurface(SKPaintSurfaceEventArgs e) {
			base.OnPaintSurface(e);

			var info = e.Info;
			var surface = e.Surface;
			var canvas = surface.Canvas;

			float StrokeWidth = 0;
			float RoundX = 10 * App.Screen.Density;
			float RoundY =10  * App.Screen.Density;

			var vwButton = info.Width - StrokeWidth;
			var vhButton = info.Height - StrokeWidth;

			var vxButton = StrokeWidth / 2;
			var vyButton = StrokeWidth / 2;

			// Clearing first drops the previous frame, so the area outside the rounded corners
			// stays transparent.
			canvas.Clear();

			// Draw solid rectangle
			using (var paint = new SKPaint {
				Style = SKPaintStyle.Fill,
				IsAntialias = true,
				Color = this.FrameColor.ToSKColor(),
			})
			canvas.DrawRoundRect(SKRect.Create(vxButton, vyButton, vwButton, vhButton), RoundX, RoundY, paint);
		}
	}
}
