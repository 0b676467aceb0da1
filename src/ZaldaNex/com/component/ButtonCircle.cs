/*
 * Draws a circular touch button on a SkiaSharp canvas, optionally with a plus or cross glyph and a
 * text label, and turns touches into press, release, click and cancel events. OnTouch moves a
 * private state field among up, down, tap and disabled, and each move requests a redraw.
 * OnPaintSurface reads that state, swaps up and down while a toggle button is on, and picks the
 * fill, stroke and text colors from the matching ColorState entries. A tap returns to up by itself
 * after a short delay, and OnPropertyChanged keeps the disabled state in step with IsEnabled.
 * Sizes given in device-independent units are multiplied by App.Screen.Density because the canvas
 * draws in pixels.
 */
using SkiaSharp;
using Xamarin.Forms;
using System.Threading.Tasks;
using ZaldaNex.com.layout;
using SkiaSharp.Views.Forms;
using System;
using System.Runtime.CompilerServices;
using System.Linq;

namespace ZaldaNex.com.component
{
    public class ButtonCircle : SKCanvasView
    {

        /// <summary>
        /// These strings are both the values of the state field and the keys used to look up colors
        /// in each ColorState property.
        /// </summary>
        public const string STATE_UP = "up";
        public const string STATE_DOWN = "down";
        public const string STATE_DISABLE = "disable";
        public const string STATE_TAP = "tap";
        public static readonly BindableProperty ButtonTypeProperty = BindableProperty.Create("ButtonType", typeof(TipoBoton), typeof(ButtonCircle), TipoBoton.ADD);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(ColorState), typeof(ButtonCircle), new ColorState(Color.Black));
        /// <summary>
        /// This default ColorState is created once with the class, so every button left on the
        /// default fill colors shares that one instance.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(ColorState), typeof(ButtonCircle), new ColorState()
        {
            { STATE_UP, Color.White },
            { STATE_DOWN, Color.FromHex("#666666") },
            { STATE_TAP, Color.FromHex("#333333") },
            { STATE_DISABLE, Color.FromHex("#999999") }
        });
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(ColorState), typeof(ButtonCircle), new ColorState(Color.FromHex("#999999")));
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(ButtonCircle), 2f);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(ButtonCircle), "");
        public static readonly BindableProperty TypefaceProperty = BindableProperty.Create("Typeface", typeof(SKTypeface), typeof(ButtonCircle), null);
        /// <summary>
        /// The default font size is computed once, when the class is initialized.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(float), typeof(ButtonCircle), App.Screen.GetFontSizeF(16));
        public static readonly BindableProperty IsToggleProperty = BindableProperty.Create("IsToggle", typeof(bool), typeof(ButtonCircle), false);
        /// <summary>
        /// When IsToggle is true, each completed tap flips Toggle, and while Toggle is on, painting
        /// swaps the up and down colors.
        /// </summary>
        public static readonly BindableProperty ToggleProperty = BindableProperty.Create("Toggle", typeof(bool), typeof(ButtonCircle), false);

        /// <summary>
        /// OnPress fires on touch down. A release inside the bounds fires OnRelease and then
        /// OnClick, and a release outside fires OnCancel instead.
        /// </summary>
        public event EventHandler OnClick;
        public event EventHandler OnPress;
        public event EventHandler OnRelease;
        public event EventHandler OnCancel;

        public bool IsToggle {
            get { return (bool)GetValue(IsToggleProperty); }
            set { SetValue(IsToggleProperty, value); }
        }

        public bool Toggle {
            get { return (bool)GetValue(ToggleProperty); }
            set { SetValue(ToggleProperty, value); }
        }

        public TipoBoton ButtonType
        {
            get { return (TipoBoton)GetValue(ButtonTypeProperty); }
            set { SetValue(ButtonTypeProperty, value);  }
        }

        public ColorState ButtonColor
        {
            get { return (ColorState)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }

        public ColorState StrokeColor
        {
            get { return (ColorState)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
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
            set { SetValue(TextColorProperty, value); }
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
        /// Holds one of the four STATE constants and decides which colors OnPaintSurface uses.
        /// </summary>
        private string state = STATE_UP;

        public ButtonCircle() : base()
        {
            // Without EnableTouchEvents, OnTouch is never called. With IgnorePixelScaling false,
            // the canvas works in physical pixels, which is why drawing and hit testing scale by
            // density.
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            IgnorePixelScaling = false;
            
        }

        private void setStateTap() {
            state = STATE_TAP;
            InvalidateSurface();
            // The tapped look lasts about 200 ms, and then the state goes back to up on the main
            // thread, unless a press or disable has replaced the tap state within that window.
            Task.Delay(200).ContinueWith(t => {
                Device.BeginInvokeOnMainThread(() => {
                    if (state == STATE_TAP) setStateUp();
                });
            });
            // OnClick runs after the state is already tap and a redraw has been requested, so
            // handlers see the button in its tapped look.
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
                switch (e.ActionType)
                {
                    case SKTouchAction.Entered:
                    case SKTouchAction.Cancelled:
                        break;
                    case SKTouchAction.Pressed:
                        OnPress?.Invoke(this, EventArgs.Empty);
                        setStateDown();
                        break;
                    case SKTouchAction.Released:
                        // Touch locations are in pixels, while Width and Height are
                        // device-independent, hence the Density factor. For example, Width 50 at
                        // density 2 accepts X strictly between 0 and 100, so a release on the edge
                        // counts as a cancel.
                        if (e.Location.X > 0 && e.Location.X < Width * App.Screen.Density && e.Location.Y > 0 && e.Location.Y < Height * App.Screen.Density)
                        {
                            // Toggle flips before OnRelease and OnClick run, so their handlers
                            // read the new value, and setting it also triggers OnPropertyChanged
                            // and a redraw.
                            if (IsToggle) Toggle = !Toggle;
                            OnRelease?.Invoke(this, EventArgs.Empty);
                            setStateTap();
                        }
                        else
                        {
                            OnCancel?.Invoke(this, EventArgs.Empty);
                            setStateUp();
                        }
                        break;
                    case SKTouchAction.Exited:
                        // Leaving the view returns it to up without raising OnCancel.
                        setStateUp();
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When disabled, any touch switches the look to disabled, as OnPropertyChanged
                // already does when IsEnabled changes.
                setStateDisable();
            }
            // Marking the touch handled lets the view keep receiving the rest of the sequence,
            // such as Released after Pressed.
            e.Handled = true;
        }



        /// <summary>
        /// Every property change triggers a redraw, including changes to Toggle and any inherited
        /// property, and the disabled state is kept in step with IsEnabled.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Re-enabling restores up only when the state was disabled, so a down or tap look
            // already in progress is kept.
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

            // For a toggle button that is on, the up state paints with the down colors and a press
            // paints with the up colors. Tap and disable keep their own colors either way.
            var tmpState = state;
            if (IsToggle)
            {
                switch (state)
                {
                    case STATE_DISABLE:
                        break;
                    case STATE_DOWN:
                        if (Toggle) tmpState = STATE_UP;
                        break;
                    case STATE_UP:
                        if (Toggle) tmpState = STATE_DOWN;
                        break;
                    default:
                        break;
                }
            }

            // Worked example: a 100x80 pixel surface with StrokeWidth 2 at density 2 gives
            // strokeSize 4, maxWith 96 and maxHeight 76. That makes minSize 76 and radius 34, with
            // the center at (48, 38).
            var strokeSize = StrokeWidth * App.Screen.Density;
            var maxWith = (info.Width - strokeSize);
            var maxHeight = (info.Height - strokeSize);

            var minSize = Math.Min(maxWith, maxHeight);
            var radius = minSize / 2 - strokeSize;
            var centerX = maxWith / 2;
            var centerY = radius + strokeSize;

            
            canvas.Clear();
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = ButtonColor.Get(tmpState)
            };
            canvas.DrawCircle(centerX, centerY, radius, paint);
            // The stroke paint created next is also used for the glyph lines, so the plus or cross
            // takes the stroke color and width of the current state.
            paint.Dispose();
          

            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = StrokeColor.Get(tmpState),
                StrokeWidth = strokeSize,
            };
            canvas.DrawCircle(centerX, centerY, radius, paint);

            paint.StrokeWidth = strokeSize;

            // Each arm of the plus reaches 60 percent of the radius from the center. For example,
            // radius 34 gives arms of 20.4 pixels.
            var corigido = radius * 0.6f;

            switch (ButtonType)
            {
                case TipoBoton.ADD:
                    canvas.DrawLine(centerX - corigido, centerY, centerX + corigido, centerY, paint);
                    canvas.DrawLine(centerX , centerY - corigido, centerX, centerY + corigido, paint);
                    break;
                case TipoBoton.CLOSE:
                    // The cross diagonals reach half the radius each way on both axes. Any
                    // ButtonType other than ADD or CLOSE draws only the circle.
                    canvas.DrawLine(centerX - radius / 2, centerY - radius / 2, centerX + radius / 2, centerY + radius / 2, paint);
                    canvas.DrawLine(centerX - radius / 2, centerY + radius / 2, centerX + radius / 2, centerY - radius / 2, paint);
                    break;
            }
            paint.Dispose();
            

            if (!string.IsNullOrEmpty(Text))
            {
                // Text size and stroke width are converted to pixels, and the color follows the
                // same effective state as the circle.
                paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = TextColor.Get(tmpState),
                    TextSize = FontSize * App.Screen.Density,
                    Typeface = Typeface,
                    StrokeWidth = 1 * App.Screen.Density
                };

                SKRect bounds = new SKRect();
                paint.MeasureText(Text, ref bounds);

                float x, y;
                // Subtracting the measured bounds midpoint centers the text horizontally. For
                // example, a surface 100 pixels wide and a MidX of 20 give x = 30.
                x = (info.Width / 2 - bounds.MidX);
                y = 0;
                // For ADD, the text is centered vertically on the surface's midline using MidY.
                // Any other type puts the baseline at the surface height minus the text height,
                // which places the label toward the bottom.
                if (ButtonType != TipoBoton.ADD)
                {
                    y = (info.Height - bounds.Height);
                } else
                {
                    y = (info.Height / 2 - bounds.MidY);
                }

                canvas.DrawText(Text, x, y, paint);
                paint.Dispose();

            }



        }

    }
}
