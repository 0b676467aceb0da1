/*
 * Draws a rounded-rectangle button on a SkiaSharp canvas, with its fill, stroke and text colours
 * looked up per state from ColorState values. Touch events move a private state string between up,
 * down, tap and disable, and every change redraws. A release inside the bounds raises OnClick and
 * shows the tap colour for about half a second. Start runs a once-per-second timer that updates a
 * progress fraction, which the paint code draws as a fill bar and percentage only while the state
 * equals the animated key.
 */
using static ZaldaNex.com.layout.App;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class ButtonRoundAnimated : SKCanvasView
    {
        public const string STATE_UP = "up";
        public const string STATE_DOWN = "down";
        public const string STATE_DISABLE = "disable";
        public const string STATE_TAP = "tap";
        public const string STATE_ANIMATED = "animated";

        /// <summary>
        /// Key into every ColorState lookup during painting; changed only on the main thread by
        /// touch handling, property changes and the tap revert.
        /// </summary>
        private string state = STATE_UP;

        public static readonly BindableProperty RoundXProperty =
            BindableProperty.Create(nameof(RoundX), typeof(float), typeof(ButtonRoundAnimated), 30f, BindingMode.TwoWay);

        public static readonly BindableProperty RoundYProperty =
            BindableProperty.Create(nameof(RoundY), typeof(float), typeof(ButtonRoundAnimated), 30f, BindingMode.TwoWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(ColorState), typeof(ButtonRoundAnimated), new ColorState(Color.Black), BindingMode.TwoWay);

        /// <summary>
        /// Per-state fill colours; under the animated key this is the colour of the progress bar,
        /// drawn over the up colour.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(ColorState), typeof(ButtonRoundAnimated), new ColorState()
                .Add(STATE_UP, Color.White)
                .Add(STATE_DOWN, Color.FromHex("#666666"))
                .Add(STATE_TAP, Color.FromHex("#333333"))
                .Add(STATE_DISABLE, Color.FromHex("#999999"))
                .Add(STATE_ANIMATED, Color.FromHex("#999999")), BindingMode.TwoWay);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(ColorState), typeof(ButtonRoundAnimated), new ColorState(Color.FromHex("#999999")), BindingMode.TwoWay);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(ButtonRoundAnimated), 2f, BindingMode.TwoWay);


        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ButtonRoundAnimated), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty TypefaceProperty =
            BindableProperty.Create(nameof(Typeface), typeof(SKTypeface), typeof(ButtonRoundAnimated), null, BindingMode.TwoWay);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(float), typeof(ButtonRoundAnimated), Screen.GetFontSizeF(16), BindingMode.TwoWay);

        public event EventHandler OnClick;
        public event EventHandler OnPress;
        public event EventHandler OnRelease;
        public event EventHandler OnCancel;

        /// <summary>
        /// Progress fraction written by Start and read by the animated paint branch; 0 means empty
        /// and 1 or more means full.
        /// </summary>
        private double pocentaje;

        public float RoundX
        {
            get { return (float)GetValue(RoundXProperty); }
            set { SetValue(RoundXProperty, value); }
        }

        public float RoundY
        {
            get { return (float)GetValue(RoundYProperty); }
            set { SetValue(RoundYProperty, value); }
        }

        /// <summary>
        /// The redraw in this setter is not the only one, since OnPropertyChanged also invalidates,
        /// so bindings that bypass this setter still repaint.
        /// </summary>
        public ColorState ButtonColor
        {
            get { return (ColorState)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); InvalidateSurface(); }
        }

        public ColorState StrokeColor
        {
            get { return (ColorState)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); InvalidateSurface(); }
        }

        public float StrokeWidth
        {
            get { return (float)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ColorState TextColor
        {
            get { return (ColorState)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); InvalidateSurface(); }
        }

        public SKTypeface Typeface
        {
            get { return (SKTypeface)GetValue(TypefaceProperty); }
            set { SetValue(TypefaceProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public float FontSize
        {
            get { return (float)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// Touch events must be enabled or OnTouch never fires; with pixel scaling not ignored, the
        /// canvas and touch locations are in device pixels, which is why sizes are multiplied by
        /// Screen.Density.
        /// </summary>
        public ButtonRoundAnimated()
        {
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            IgnorePixelScaling = false;
        }

        /// <summary>
        /// Sets the state and schedules the revert before raising OnClick, so click handlers see
        /// the tap state and may replace it.
        /// </summary>
        private void setStateTap()
        {
            state = STATE_TAP;
            InvalidateSurface();

            // The tapped colour shows for about 500 ms. Then the button returns to up, unless a press
            // or disable has replaced the tap state by then. That revert is marshalled back to the
            // main thread before it touches state and redraws.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.Tasks.Task.Delay(500).ContinueWith(t =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        if (state == STATE_TAP) setStateUp();
                    });
                });
            });

            OnClick?.Invoke(this, EventArgs.Empty);
        }

        private void setStateDown()
        {
            state = STATE_DOWN;
            InvalidateSurface();
        }

        private void setStateUp()
        {
            state = STATE_UP;
            InvalidateSurface();
        }

        private void setStateDisable()
        {
            state = STATE_DISABLE;
            InvalidateSurface();
        }

        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);

            if (IsEnabled)
            {
                // Entering or moving leaves the state unchanged, so a finger dragged outside still
                // shows down until it is released.
                if (e.ActionType == SKTouchAction.Entered || e.ActionType == SKTouchAction.Moved)
                {

                }
                else if (e.ActionType == SKTouchAction.Pressed)
                {
                    OnPress?.Invoke(this, EventArgs.Empty);
                    setStateDown();
                }
                else if (e.ActionType == SKTouchAction.Released)
                {
                    // Release bounds are compared in pixels: with Width 100 and Density 3, X must
                    // lie strictly between 0 and 300, so a release exactly on the left or top edge
                    // counts as a cancel.
                    if (e.Location.X > 0 && e.Location.X < Width * Screen.Density && e.Location.Y > 0 && e.Location.Y < Height * Screen.Density)
                    {
                        OnRelease?.Invoke(this, EventArgs.Empty);
                        setStateTap();
                    }
                    else
                    {
                        OnCancel?.Invoke(this, EventArgs.Empty);
                        setStateUp();
                    }
                }
                else if (e.ActionType == SKTouchAction.Cancelled)
                {
                    setStateUp();
                }
            }
            else
            {
                // A disabled button raises no events; any touch only forces the disable colours.
                setStateDisable();
            }

            // Marking the touch as handled keeps SkiaSharp delivering the rest of the gesture, so
            // Released follows Pressed.
            e.Handled = true;
        }

        /// <summary>
        /// Runs for every bindable property change, IsEnabled included. Disabling forces disable,
        /// and enabling returns to up only from disable, so a down or tap state survives unrelated
        /// property changes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (!IsEnabled)
            {
                state = STATE_DISABLE;
            }
            else if (state == STATE_DISABLE)
            {
                state = STATE_UP;
            }

            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            var px_StrokeWidth = StrokeWidth * Screen.Density;
            var px_RoundX = RoundX * Screen.Density;
            var px_RoundY = RoundY * Screen.Density;
            // The rectangle is inset by half the stroke because strokes are centred on the edge.
            // With a 300 by 120 canvas, StrokeWidth 2 and Density 3, the stroke is 6 px and the
            // rectangle sits at (3,3) with size 294 by 114, so the stroke just reaches the canvas
            // borders.
            var px_Width = info.Width - px_StrokeWidth;
            var px_Height = info.Height - px_StrokeWidth;
            var px_PositionX = px_StrokeWidth / 2;
            var px_PositionY = px_StrokeWidth / 2;

            canvas.Clear();

            SKPaint paintButton = new SKPaint();

            // Animated drawing uses the up colours for background and stroke, with the animated
            // colour only for the partial fill, so the bar reads as progress over a normal button.
            if (state.Equals(STATE_ANIMATED))
            {
                paintButton = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = ButtonColor.Get(STATE_UP) };
                canvas.DrawRoundRect(SKRect.Create(px_PositionX, px_PositionY, px_Width, px_Height), px_RoundX, px_RoundY, paintButton);

                paintButton = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = ButtonColor.Get(STATE_ANIMATED) };
                // Bar width scales with the fraction: 294 px times 0.4 gives 117.6 px. The
                // fraction is not clamped, so a value above 1 draws past the right edge of the
                // button.
                canvas.DrawRoundRect(SKRect.Create(px_PositionX, px_PositionY, Convert.ToSingle(px_Width * pocentaje), px_Height), px_RoundX, px_RoundY, paintButton);

                paintButton = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, Color = StrokeColor.Get(STATE_UP), StrokeWidth = px_StrokeWidth };
                canvas.DrawRoundRect(SKRect.Create(px_PositionX, px_PositionY, px_Width, px_Height), px_RoundX, px_RoundY, paintButton);

                paintButton = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = TextColor.Get(state), TextSize = FontSize * Screen.Density, Typeface = Typeface };

                SKRect textBounds = new SKRect();
                // The label is the unrounded fraction times 100 turned into text, so it can show
                // decimals.
                paintButton.MeasureText(pocentaje * 100 + "%", ref textBounds);

                // Text bounds are measured relative to the drawing origin on the baseline, so
                // subtracting their midpoint from the canvas centre centres the glyphs in both
                // directions.
                var xTextUp = info.Width / 2 - textBounds.MidX;
                var yTextUp = info.Height / 2 - textBounds.MidY;

                canvas.DrawText(pocentaje * 100 + "%", xTextUp, yTextUp, paintButton);
            }
            else
            {
                paintButton = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = ButtonColor.Get(state) };
                canvas.DrawRoundRect(SKRect.Create(px_PositionX, px_PositionY, px_Width, px_Height), px_RoundX, px_RoundY, paintButton);

                paintButton = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, Color = StrokeColor.Get(state), StrokeWidth = px_StrokeWidth };
                canvas.DrawRoundRect(SKRect.Create(px_PositionX, px_PositionY, px_Width, px_Height), px_RoundX, px_RoundY, paintButton);

                paintButton = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = TextColor.Get(state), TextSize = FontSize * Screen.Density, Typeface = Typeface, StrokeWidth = 1 * Screen.Density };

                SKRect textBounds = new SKRect();
                // Measuring the actual Text keeps it centred whatever its length or font size.
                paintButton.MeasureText(Text, ref textBounds);

                var xText = info.Width / 2 - textBounds.MidX;
                var yText = info.Height / 2 - textBounds.MidY;

                canvas.DrawText(Text, xText, yText, paintButton);
            }
        }

        /// <summary>
        /// Start does not change the state, so the progress only appears if the state equals the
        /// animated key. Each call starts its own loop, and all loops write the same fraction.
        /// </summary>
        public void Start(TimeSpan tiempo)
        {
            // The timer runs on the main thread, where each await resumes, so every sample writes
            // the progress and requests a redraw there.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                var startHour = DateTime.Now;
                pocentaje = 0;

                // The fraction is sampled once a second and checked only after each sample, so a
                // 2.5 s duration yields 0.4, 0.8 and then about 1.2, ending the loop. A zero
                // duration divides to infinity and stops after the first sample.
                while (pocentaje < 1)
                {
                    await System.Threading.Tasks.Task.Delay(1000);
                    // Subtracting the two tick spans gives the elapsed seconds since startHour;
                    // wall-clock time is used, so delays in the loop do not skew the fraction.
                    pocentaje = TimeSpan.FromTicks((DateTime.Now).Ticks).Subtract(TimeSpan.FromTicks(startHour.Ticks)).TotalSeconds / tiempo.TotalSeconds;
                    InvalidateSurface();
                }
            });
        }
    }

}
