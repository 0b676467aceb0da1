/*
 * Draws a footer button on a SkiaSharp canvas: a rounded fill, one of four embedded icons chosen
 * by ButtonType, and centred text, each coloured by looking up the current state in a ColorState.
 * Touch events move a private state string between up, down, tap and disable, and each change
 * invalidates the surface so OnPaintSurface repaints with the matching colours. A release inside
 * the view raises OnRelease, shows the tap colours and raises OnClick, and a delayed callback then
 * returns the button to up. A release outside raises OnCancel. OnPropertyChanged keeps the disable
 * state in step with IsEnabled and repaints on every property change.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZaldaNex.gq.localize;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using ZaldaNex.com.style;
using System.IO;
using ZaldaNex.com.layout;

namespace ZaldaNex.com.component
{
    public class ButtonFooter : SKCanvasView
    {
        #region EVENTS

        /// <summary>
        /// These strings are the values the state field takes, and they are also the keys passed to
        /// Get on ButtonColor, StrokeColor and TextColor when painting.
        /// </summary>
        public const string STATE_UP = "up";
        public const string STATE_DOWN = "down";
        public const string STATE_DISABLE = "disable";
        public const string STATE_TAP = "tap";

        /// <summary>
        /// ButtonType selects the icon drawn in OnPaintSurface; the default, ADVANCE_SETUP, draws
        /// the advance-setup icon.
        /// </summary>
        public static readonly BindableProperty ButtonTypeProperty = BindableProperty.Create(propertyName: "ButtonType", returnType: typeof(TipoBotonFooter), declaringType: typeof(ButtonFooter), defaultValue: TipoBotonFooter.ADVANCE_SETUP);

        /// <summary>
        /// OnPress fires on touch down, OnRelease and then OnClick on a release inside the bounds,
        /// and OnCancel on a release outside; a Cancelled touch raises none of them.
        /// </summary>
        public event EventHandler OnClick;
        public event EventHandler OnPress;
        public event EventHandler OnRelease;
        public event EventHandler OnCancel;

        public TipoBotonFooter ButtonType
        {
            get
            {
                return (TipoBotonFooter)GetValue(ButtonTypeProperty);
            }
            set
            {
                SetValue(ButtonTypeProperty, value);
            }
        }

        /// <summary>
        /// Each default ColorState object is created once, in the static initializer, and is shared
        /// by every button that does not set its own value.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(ColorState), declaringType: typeof(ButtonFooter), defaultValue: new ColorState(Color.FromHex("#808184")));
        /// <summary>
        /// The default fill is white when up, with greys for the down, tap and disable states.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(propertyName: "ButtonColor", returnType: typeof(ColorState), declaringType: typeof(ButtonFooter), defaultValue: new ColorState()
        {
            { STATE_UP, Color.White },
            { STATE_DOWN, Color.FromHex("#666666") },
            { STATE_TAP, Color.FromHex("#333333") },
            { STATE_DISABLE, Color.FromHex("#999999") }
        });
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(propertyName: "StrokeColor", returnType: typeof(ColorState), declaringType: typeof(ButtonFooter), defaultValue: new ColorState(Color.FromHex("#999999")));
        /// <summary>
        /// StrokeWidth is in device-independent units; OnPaintSurface multiplies it by the screen
        /// density and shrinks the fill rectangle by that amount.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(propertyName: "StrokeWidth", returnType: typeof(float), declaringType: typeof(ButtonFooter), defaultValue: 2.0f);
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(ButtonFooter), defaultValue: "");
        public static readonly BindableProperty TypefaceProperty = BindableProperty.Create(propertyName: "Typeface", returnType: typeof(SKTypeface), declaringType: typeof(ButtonFooter), defaultValue: null);
        /// <summary>
        /// The FontSize default is computed once from App.Screen when the class is first
        /// initialized, and it is multiplied by density again when painting.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(propertyName: "FontSize", returnType: typeof(float), declaringType: typeof(ButtonFooter), defaultValue: App.Screen.GetFontSizeF(16));

        public ColorState ButtonColor
        {
            get
            {
                return (ColorState)GetValue(ButtonColorProperty);
            }
            set
            {
                SetValue(ButtonColorProperty, value);
            }
        }
        public ColorState StrokeColor
        {
            get
            {
                return (ColorState)GetValue(StrokeColorProperty);
            }
            set
            {
                SetValue(StrokeColorProperty, value);
            }
        }
        public float StrokeWidth
        {
            get
            {
                return (float)GetValue(StrokeWidthProperty);
            }
            set
            {
                SetValue(StrokeWidthProperty, value);
            }
        }
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        public ColorState TextColor
        {
            get
            {
                return (ColorState)GetValue(TextColorProperty);
            }
            set
            {
                SetValue(TextColorProperty, value);
            }
        }
        public SKTypeface Typeface
        {
            get
            {
                return (SKTypeface)GetValue(TypefaceProperty);
            }
            set
            {
                SetValue(TypefaceProperty, value);
            }
        }
        [TypeConverter(typeof(FontSizeConverter))]
        public float FontSize
        {
            get
            {
                return (float)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Touch events must be enabled for OnTouch to be called. With IgnorePixelScaling false the
        /// canvas works in physical pixels, which is why the sizes below are multiplied by
        /// App.Screen.Density.
        /// </summary>
        public ButtonFooter()
        {
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            IgnorePixelScaling = false;
        }

        /// <summary>
        /// Holds the current visual state as one of the STATE_ constants; it is not a bindable
        /// property, so each writer requests the repaint itself or relies on OnPropertyChanged to
        /// do it.
        /// </summary>
        string state = STATE_UP;
        private void setStateTap()
        {
            state = STATE_TAP;
            InvalidateSurface();
            // Tap is a short highlight: after 500 ms the state returns to up on the UI thread,
            // unless a press or disable has replaced it by then. OnClick fires at once and does
            // not wait for the highlight to end.
            Task.Delay(500).ContinueWith((t) => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (state == STATE_TAP) setStateUp();
                });
            });
            OnClick?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// The setState helpers only store the state and request a repaint; the events are raised
        /// by OnTouch and setStateTap.
        /// </summary>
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

        /// <summary>
        /// A disabled button swallows every touch and shows the disable colours, whatever the
        /// action.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);

            if (IsEnabled)
            {
                SKTouchAction actionType = e.ActionType;

                // Entered and Exited are ignored, so sliding off the view does not change the
                // pressed look; only the release position decides between click and cancel.
                if (actionType == SKTouchAction.Entered || actionType == SKTouchAction.Exited)
                {

                }
                else if (actionType == SKTouchAction.Pressed)
                {
                    OnPress?.Invoke(this, EventArgs.Empty);
                    setStateDown();
                }
                else if (actionType == SKTouchAction.Released)
                {
                    // Touch locations are in pixels while Width and Height are in
                    // device-independent units, hence the density factor. For example, Width 100
                    // at density 3 gives 300 px, so a release at X 310 raises OnCancel. A release
                    // exactly on an edge (0 or the limit) also counts as outside.
                    if (e.Location.X > 0 && e.Location.X < Width * App.Screen.Density && e.Location.Y > 0 && e.Location.Y < Height * App.Screen.Density)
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
                else if (actionType == SKTouchAction.Cancelled)
                {
                    setStateUp();
                }
            }
            else
            {
                setStateDisable();
            }

            // Every event is marked handled, including ignored and disabled ones; SkiaSharp needs
            // this to keep delivering the later events of a touch sequence after Pressed.
            e.Handled = true;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Any property change, including the bindable colours and text, triggers a repaint,
            // and the disabled state is kept in step with IsEnabled.
            if (!IsEnabled)
            {
                state = STATE_DISABLE;
            }
            else if (state == STATE_DISABLE)
            {
                // Re-enabling always lands on up, so a button disabled mid-press does not come
                // back looking pressed.
                state = STATE_UP;
            }
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            SKImageInfo info = e.Info;
            SKCanvas canvas = e.Surface.Canvas;

            // For example, StrokeWidth 2 at density 3 gives 6 px, so a 300x150 px surface gets a
            // 294x144 fill rectangle at the origin with 12 px corner radii.
            float strokeWithDensity = StrokeWidth * App.Screen.Density;

            float width = info.Width - strokeWithDensity;
            float height = info.Height - strokeWithDensity;

            float bton_width = 30 * App.Screen.Density;
            float bton_height = 30 * App.Screen.Density;

            canvas.Clear();
            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = ButtonColor.Get(state)
            };

            // In the tap state no fill is drawn, so only the icon and text show over the
            // transparent background.
            if (state != STATE_TAP)
            {
                canvas.DrawRoundRect(SKRect.Create(0, 0, width, height), 4 * App.Screen.Density, 4 * App.Screen.Density, paint);
            }

            // This stroke-style paint is the one passed to DrawBitmap below; its colour comes from
            // StrokeColor for the current state.
            paint = new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = StrokeColor.Get(state),
                StrokeWidth = strokeWithDensity
            };

            SKBitmap imageBase = null;
            SKBitmap resizedImage = null;

            // The icon is decoded and resized on every paint, and both bitmaps are freed once it is
            // drawn. Each one is 30 units square: at density 3 that is 90x90 px.
            switch (ButtonType)
            {
                case TipoBotonFooter.ADVANCE_SETUP:
                    using (Stream stream = MediaApp.Embedded.Load("icons.icon_advance_setup.png"))
                    {
                        using (SKManagedStream skstream = new SKManagedStream(stream))
                        {
                            imageBase = SKBitmap.Decode(skstream);
                        }
                    }
                    // The icon is forced to 30 units square in the source bitmap's own colour and
                    // alpha types, whatever its original aspect ratio.
                    resizedImage = imageBase.Resize(new SKImageInfo((int)bton_width, (int)bton_height, imageBase.ColorType, imageBase.AlphaType), SKBitmapResizeMethod.Lanczos3);
                    break;
                case TipoBotonFooter.SHOP_NOW:
                    using (Stream stream = MediaApp.Embedded.Load("icons.icon_shop.png"))
                    {
                        using (SKManagedStream skstream = new SKManagedStream(stream))
                        {
                            imageBase = SKBitmap.Decode(skstream);
                        }
                    }
                    resizedImage = imageBase.Resize(new SKImageInfo((int)bton_width, (int)bton_height, imageBase.ColorType, imageBase.AlphaType), SKBitmapResizeMethod.Lanczos3);
                    break;
                case TipoBotonFooter.CHANGE_REFILL:
                    using (Stream stream = MediaApp.Embedded.Load("icons.icon_change.png"))
                    {
                        using (SKManagedStream skstream = new SKManagedStream(stream))
                        {
                            imageBase = SKBitmap.Decode(skstream);
                        }
                    }
                    resizedImage = imageBase.Resize(new SKImageInfo((int)bton_width, (int)bton_height, imageBase.ColorType, imageBase.AlphaType), SKBitmapResizeMethod.Lanczos3);
                    break;
                case TipoBotonFooter.CONTROL_PANEL:
                    using (Stream stream = MediaApp.Embedded.Load("icons.icon_panel_control.png"))
                    {
                        using (SKManagedStream skstream = new SKManagedStream(stream))
                        {
                            imageBase = SKBitmap.Decode(skstream);
                        }
                    }
                    resizedImage = imageBase.Resize(new SKImageInfo((int)bton_width, (int)bton_height, imageBase.ColorType, imageBase.AlphaType), SKBitmapResizeMethod.Lanczos3);
                    break;
            }

            // A ButtonType not covered by the cases above leaves both bitmaps null, so no icon is
            // drawn and the Dispose calls do nothing.
            if (resizedImage != null)
            {
                // The icon is centred horizontally and its bottom edge sits on the vertical
                // centre. On a 300x180 px surface a 90 px icon is drawn at (105, 0).
                canvas.DrawBitmap(resizedImage, (info.Width / 2) - (resizedImage.Width / 2), (info.Height / 2) - (resizedImage.Height), paint);
            }
            imageBase?.Dispose();
            resizedImage?.Dispose();

            paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = TextColor.Get(state),
                TextSize = FontSize * App.Screen.Density,
                Typeface = Typeface,
                StrokeWidth = 1 * App.Screen.Density
            };

            SKRect bounds = new SKRect();
            // MeasureText fills bounds with the text's extent; only its width and height are used
            // to place the text.
            paint.MeasureText(Text, ref bounds);

            float xText = (info.Width / 2) - (bounds.Width / 2);
            // The baseline is set one text height below the centre, so the text sits under the
            // icon. On that 300x180 surface, a 48x30 px label starts at x 126 with its baseline at
            // y 120.
            float yText = (info.Height / 2) + bounds.Height;
            canvas.DrawText(Text, xText, yText, paint);
        }
    }
}
