/*
 * Draws a rounded button with SkiaSharp. It tracks a touch state (up, down, tap or disable) and
 * paints the background, border and centred text in colours that ColorState lookups choose by that
 * state. OnTouch moves between the states and raises OnPress, OnRelease, OnClick and OnCancel; a
 * release inside the bounds enters tap, which later falls back to up. OnPropertyChanged keeps the
 * state in step with IsEnabled and requests a redraw on any property change. Sizes are given in
 * device-independent units and multiplied by Screen.Density, because the canvas is drawn in
 * physical pixels.
 */
using static ZaldaNex.com.layout.App;
using ZaldaNex.com.style;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class ButtonRound : SKCanvasView
    {
        /// <summary>
        /// These strings are the keys passed to ColorState.Get, so each state needs an entry in
        /// every ColorState in use.
        /// </summary>
        public const string STATE_UP = "up";
        public const string STATE_DOWN = "down";
        public const string STATE_DISABLE = "disable";
        public const string STATE_TAP = "tap";

        /// <summary>
        /// Corner radii are in device-independent units and are scaled by density only when
        /// drawing.
        /// </summary>
        public static readonly BindableProperty RoundXProperty = BindableProperty.Create("RoundX", typeof(float), typeof(ButtonRound), 30.0f, BindingMode.OneWay);
        public static readonly BindableProperty RoundYProperty = BindableProperty.Create("RoundY", typeof(float), typeof(ButtonRound), 30.0f, BindingMode.OneWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(ColorState), typeof(ButtonRound), new ColorState(Color.Black), BindingMode.OneWay);
        /// <summary>
        /// A BindableProperty default object is created once and shared by every button that does
        /// not set its own value. To change colours for one button, assign a new ColorState rather
        /// than editing the default.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(ColorState), typeof(ButtonRound), new ColorState() { { STATE_UP, Color.White }, { STATE_DOWN, Color.FromHex("#666666") }, { STATE_TAP, Color.FromHex("#333333") }, { STATE_DISABLE, Color.FromHex("#999999") } }, BindingMode.OneWay);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(ColorState), typeof(ButtonRound), new ColorState() { { STATE_UP, Color.White }, { STATE_DOWN, Color.FromHex("#666666") }, { STATE_TAP, Color.FromHex("#333333") }, { STATE_DISABLE, StyleApp.ColorDisabled } }, BindingMode.OneWay);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(ButtonRound), 2.0f, BindingMode.OneWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonRound), "", BindingMode.OneWay);
        public static readonly BindableProperty TypefaceProperty = BindableProperty.Create("Typeface", typeof(SKTypeface), typeof(ButtonRound), null, BindingMode.OneWay);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(float), typeof(ButtonRound), Screen.GetFontSizeF(16), BindingMode.OneWay);

        /// <summary>
        /// Event order on a release inside the button is OnPress at press, then OnRelease, then
        /// OnClick. A release outside raises OnCancel instead, and a cancelled touch raises nothing
        /// after OnPress.
        /// </summary>
        public event EventHandler OnClick;

        public event EventHandler OnPress;

        public event EventHandler OnRelease;

        public event EventHandler OnCancel;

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
        /// SetValue already leads to a redraw through OnPropertyChanged, so the extra
        /// InvalidateSurface in these colour setters only repeats it.
        /// </summary>
        public ColorState ButtonColor
        {
            set
            {
                SetValue(ButtonColorProperty, value);
                InvalidateSurface();
            }
            get => (ColorState)GetValue(ButtonColorProperty);
        }

        public ColorState StrokeColor
        {
            set
            {
                SetValue(StrokeColorProperty, value);
                InvalidateSurface();
            }
            get => (ColorState)GetValue(StrokeColorProperty);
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
            set
            {
                SetValue(TextColorProperty, value);
                InvalidateSurface();
            }
            get => (ColorState)GetValue(TextColorProperty);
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
        /// The current state picks the colours when painting. It is changed only by the touch
        /// handlers, the tap timer and OnPropertyChanged.
        /// </summary>
        private String state = STATE_UP;
        public ButtonRound() : base()
        {
            // Without EnableTouchEvents, OnTouch is never called and the button cannot react.
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            // With pixel scaling not ignored, the surface and touch locations are in physical
            // pixels, which is why sizes and bounds are multiplied by Screen.Density.
            IgnorePixelScaling = false;
        }

        /// <summary>
        /// Shows the tap colour for 500 ms, then returns to up on the main thread, because the
        /// delay continuation runs off the UI thread, unless a press or disable has replaced the
        /// tap state by then. OnClick fires at once, before the colour reverts.
        /// </summary>
        private void setStateTap()
        {
            state = STATE_TAP;

            InvalidateSurface();
            Task.Factory.StartNew(() =>
            {
                Task.Delay(500).ContinueWith((t) =>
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

            // A touch on a disabled button only sets the disable state and raises no events.
            if (IsEnabled)
            {
                switch (e.ActionType)
                {
                    // Entering and leaving are ignored, so a finger sliding off keeps the down
                    // colour until the release decides between click and cancel.
                    case SKTouchAction.Exited: break;
                    case SKTouchAction.Entered: break;
                    case SKTouchAction.Pressed:
                        OnPress?.Invoke(this, EventArgs.Empty);
                        setStateDown();
                        break;
                    case SKTouchAction.Released:
                        // e.Location is in pixels, so it is compared with the size times density.
                        // A release exactly on an edge, at 0 or at the full width or height,
                        // counts as outside.
                        if (e.Location.X > 0 && e.Location.X < this.Width * Screen.Density)
                        {
                            if (e.Location.Y > 0 && e.Location.Y < this.Height * Screen.Density)
                            {
                                OnRelease?.Invoke(this, EventArgs.Empty);
                                setStateTap();
                                break;
                            }
                        }

                        // A release outside the bounds is reported as a cancel and returns to up
                        // without a click.
                        OnCancel?.Invoke(this, EventArgs.Empty);
                        setStateUp();
                        break;
                    case SKTouchAction.Cancelled:
                        setStateUp();
                        break;
                }
            }
            else
            {
                setStateDisable();
            }

            // Marking the event handled lets the view keep receiving the rest of the gesture after
            // Pressed, so the Released case can run.
            e.Handled = true;
        }

        /// <summary>
        /// Runs for every bindable property change. Disabling forces the disable state, and
        /// re-enabling returns only from disable to up; a down or tap state is left as it is.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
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
            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // Example: a StrokeWidth of 2 at density 3 is 6 px. The rectangle then starts at 3 px
            // and is info.Width − 6 wide, so a stroke centred on its edge stays inside the
            // surface.
            float strokeWidth = StrokeWidth * Screen.Density;
            float rx = RoundX * Screen.Density;
            float ry = RoundY * Screen.Density;
            float w = info.Width - strokeWidth;
            float h = info.Height - strokeWidth;
            float x = (strokeWidth / 2);
            float y = (strokeWidth / 2);


            SKPaint paint;

            canvas.Clear();

            //Background
            paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = ButtonColor.Get(state),
            };
            canvas.DrawRoundRect(SKRect.Create(x, y, w, h), rx, ry, paint);
            paint.Dispose();
            //Background

            //Stroke
            paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = StrokeColor.Get(state),
                StrokeWidth = strokeWidth,
            };
            // The border uses the same rectangle as the fill and is drawn after it, so it lies on
            // top.
            canvas.DrawRoundRect(SKRect.Create(x, y, w, h), rx, ry, paint);
            paint.Dispose();
            //Stroke

            //Texto
            paint = new SKPaint()
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = TextColor.Get(state),
                TextSize = FontSize * Screen.Density,
                Typeface = Typeface,
                StrokeWidth = 1 * Screen.Density
            };
            SKRect rtext = new SKRect();
            // MeasureText returns the text bounds relative to the baseline origin, so MidY is
            // usually negative. Subtracting the midpoint centres the glyphs. For example, on a
            // 300×120 surface with MidX 50 and MidY −10, drawing at (100, 70) puts the text centre
            // at (150, 60).
            paint.MeasureText(Text, ref rtext);

            // With no WidthRequest set (Xamarin's default is −1), this triggers on the first paint
            // and sizes the button to its text plus 10 units. The change calls OnPropertyChanged
            // and paints again, but that second pass does not enter here.
            if (WidthRequest < (rtext.Width / Screen.Density))
            {
                WidthRequest = rtext.Width / Screen.Density + 10;
            }

            if (Height == 20)
            {
                HeightRequest = rtext.Height - 10;
            }
            SKPoint coord = new SKPoint(info.Width / 2 - rtext.MidX, info.Height / 2 - rtext.MidY);
            canvas.DrawText(Text, coord.X, coord.Y, paint);
            paint.Dispose();
            //Texto
        }
    }
}
