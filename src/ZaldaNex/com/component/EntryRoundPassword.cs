/*
 * A password field drawn in two layers: a SkiaSharp canvas paints a rounded box with an eye icon
 * at its right end, and an Entry laid over it holds the text. Pressing the canvas inside the icon
 * square unmasks the text, and releasing or cancelling masks it again. The private state string
 * (enable, disable or error) picks the fill and stroke colours from ColorState maps.
 * OnPropertyChanged recomputes that state when IsEnabled or IsError changes. On every property
 * change it also copies the text styling onto the entry and asks the canvas to redraw.
 */
using SkiaSharp.Extended.Iconify;
using SkiaSharp.Views.Forms;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class EntryRoundPassword : RelativeLayout
    {
        
        /// <summary>
        /// These strings are the keys passed to ColorState.Get when painting, and the default
        /// ButtonColor maps all three of them.
        /// </summary>
        public const string STATE_ENABLE = "enable";
        public const string STATE_DISABLE = "disable";
        public const string STATE_ERROR = "error";

        public static readonly BindableProperty RoundXProperty = BindableProperty.Create("RoundX", typeof(float), typeof(EntryRoundPassword), 30f);
        public float RoundX { set { SetValue(RoundXProperty, value); } get { return (float)GetValue(RoundXProperty); } }

        public static readonly BindableProperty RoundYProperty = BindableProperty.Create("RoundY", typeof(float), typeof(EntryRoundPassword), 30f);
        public float RoundY { set { SetValue(RoundYProperty, value); } get { return (float)GetValue(RoundYProperty); } }

        /// <summary>
        /// The default ColorState object is built once, when the property is registered, so every
        /// control that keeps the default reads that same instance.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(ColorState), typeof(EntryRoundPassword), CreateDefaultButtonColor());
        public ColorState ButtonColor { set { SetValue(ButtonColorProperty, value); } get { return (ColorState)GetValue(ButtonColorProperty); } }

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(ColorState), typeof(EntryRoundPassword), new ColorState(Color.FromHex("#999999")));
        public ColorState StrokeColor { set { SetValue(StrokeColorProperty, value); } get { return (ColorState)GetValue(StrokeColorProperty); } }

        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(EntryRoundPassword), 2f);
        public float StrokeWidth { set { SetValue(StrokeWidthProperty, value); } get { return (float)GetValue(StrokeWidthProperty); } }

        public static readonly BindableProperty IsErrorProperty = BindableProperty.Create("IsError", typeof(bool), typeof(EntryRoundPassword), false);
        /// <summary>
        /// OnPropertyChanged refreshes the state whenever IsError changes, through this property or
        /// SetValue; error wins over the enabled flag, and clearing it falls back to enable or
        /// disable.
        /// </summary>
        public bool IsError { set { SetValue(IsErrorProperty, value); } get { return (bool)GetValue(IsErrorProperty); } }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(EntryRoundPassword), Color.Black);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(EntryRoundPassword), FontAttributes.None);

        /// <summary>
        /// This static initializer runs once for the type, so the default size is computed a single
        /// time, not per control.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(EntryRoundPassword), ZaldaNex.com.layout.App.Screen.GetFontSize(14));
        [Xamarin.Forms.TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { set { SetValue(FontSizeProperty, value); entry.FontSize = value; } get { return (double)GetValue(FontSizeProperty); } }

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(EntryRoundPassword), "");
        public string FontFamily { set { SetValue(FontFamilyProperty, value); entry.FontFamily = value; } get { return (string)GetValue(FontFamilyProperty); } }


        public Color TextColor { set { SetValue(TextColorProperty, value); entry.TextColor  = value; } get { return (Color)GetValue(TextColorProperty); } }
        public FontAttributes FontAttributes { set { SetValue(FontAttributesProperty, value); entry.FontAttributes  = value; } get { return (FontAttributes)GetValue(FontAttributesProperty); } }

        /// <summary>
        /// These five properties have no bindable backing; they only read and write the inner
        /// entry, so they cannot be bound or styled as bindable properties.
        /// </summary>
        public Xamarin.Forms.TextAlignment HorizontalTextAlignment { set { entry.HorizontalTextAlignment = value; } get { return entry.HorizontalTextAlignment; } }
        public bool IsPassword { set { entry.IsPassword = value; } get { return entry.IsPassword; } }
        public string Placeholder { set { entry.Placeholder = value; } get { return entry.Placeholder; } }
        public Color PlaceholderColor { set { entry.PlaceholderColor = value; } get { return entry.PlaceholderColor; } }
        public string Text { set { entry.Text = value; } get { return entry.Text; } }


        /// <summary>
        /// Only OnPropertyChanged changes this value; painting reads it to choose colours.
        /// </summary>
        string state = STATE_ENABLE;

        /// <summary>
        /// Both fields stay null until the constructor creates them, which is why OnPropertyChanged
        /// checks them before use.
        /// </summary>
        Entry entry;
        SkiaSharp.Views.Forms.SKCanvasView canvasView;

        private static ColorState CreateDefaultButtonColor()
        {
            ColorState colors = new ColorState();
            colors.Add(STATE_ENABLE, Color.White);
            colors.Add(STATE_DISABLE, Color.FromHex("#999999"));
            colors.Add(STATE_ERROR, Color.FromHex("#990000"));
            return colors;
        }

        public EntryRoundPassword()
        {


            // Each of these assignments raises OnPropertyChanged while entry and canvasView are
            // still null.
            this.HorizontalOptions = LayoutOptions.Start;
            this.VerticalOptions = LayoutOptions.Center;


            entry = new Entry();
            entry.BackgroundColor = Color.Transparent;
                // The horizontal inset is 10 and the vertical margin is -5, so the entry reaches 5
                // units past the layout's top and bottom.
                entry.Margin = new Thickness(10,-5);

            // The CLR setters have not run yet, so the entry takes the bindable defaults here.
            entry.TextColor = TextColor;
            entry.FontAttributes = FontAttributes;
            entry.FontFamily = FontFamily;
            entry.FontSize = FontSize;

            entry.VerticalOptions = LayoutOptions.Center;
            entry.IsPassword = true;



            canvasView = new SkiaSharp.Views.Forms.SKCanvasView();
            // The canvas raises Touch only while this is enabled.
            canvasView.EnableTouchEvents = true;
            canvasView.PaintSurface += CanvasView_PaintSurface;
            canvasView.Touch += CanvasView_Touch;



            // The canvas fills the whole layout and is added first, so the entry added next sits
            // above it.
            this.Children.Add(canvasView,

                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) => {
                    return parent.Height;
                })
            );

            this.Children.Add(entry,

                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => {
                    // The entry is 32 units narrower than the layout, which leaves the right end,
                    // where the icon is drawn, uncovered by the entry.
                    return parent.Width - (16 * 2);
                }),
                Constraint.RelativeToParent((parent) => {
                    return parent.Height;
                })
            );

            this.BackgroundColor = Color.Transparent;

        }

        private void setStateDown()
        {
            // The entry is changed on the main thread, and each toggle of IsPassword re-copies the
            // current text styling onto it.
            Device.BeginInvokeOnMainThread(() =>
            {
                    entry.IsPassword = false;
                entry.TextColor = TextColor;
                entry.FontAttributes = FontAttributes;
                entry.FontFamily = FontFamily;
                entry.FontSize = FontSize;

            });
        }

        private void setStateUp()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                    entry.IsPassword = true;
                entry.TextColor = TextColor;
                entry.FontAttributes = FontAttributes;
                entry.FontFamily = FontFamily;
                entry.FontSize = FontSize;

            });
        }

            /// <summary>
            /// Only a press inside the icon square shows the text; the other actions leave the
            /// entry as it is.
            /// </summary>
            private void CanvasView_Touch(object sender, SkiaSharp.Views.Forms.SKTouchEventArgs e)
        {
            // While the control is disabled, touches change nothing but are still marked handled
            // below.
            if (IsEnabled)
            {
                switch (e.ActionType)
                {
                    case SkiaSharp.Views.Forms.SKTouchAction.Entered:
                        break;
                    case SkiaSharp.Views.Forms.SKTouchAction.Pressed:
                        // Touch locations are in pixels, so Width and Height are scaled by
                        // Density. For example, with Width 200, Height 40 and Density 2 the
                        // threshold is 400 - 80 = 320 px, so only presses in the rightmost 80 px
                        // square reveal the text.
                        if (e.Location.X > Width* layout.App.Screen.Density - Height * layout.App.Screen.Density)
                            setStateDown();
                        break;
                    case SkiaSharp.Views.Forms.SKTouchAction.Exited:
                        break;
                    case SkiaSharp.Views.Forms.SKTouchAction.Cancelled:
                        setStateUp();
                        break;
                    // Any release or cancel re-masks the text, even one that began outside the icon
                    // region, so the password never stays visible once the finger lifts.
                    case SkiaSharp.Views.Forms.SKTouchAction.Released:
                        setStateUp();
                        break;
                    case SkiaSharp.Views.Forms.SKTouchAction.Moved:
                        break;
                    default:
                        break;
                }
            }
            // Marking every event handled keeps the canvas receiving the rest of the gesture,
            // including the Released or Cancelled that masks the text again.
            e.Handled = true;
        }

        private void CanvasView_PaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs e)
        {
            SkiaSharp.SKImageInfo info = e.Info;
            SkiaSharp.SKCanvas canvas = e.Surface.Canvas;

            // The sizes are given in layout units and scaled to pixels, because info reports the
            // surface size in pixels.
            float strokeWidth = StrokeWidth * layout.App.Screen.Density;

            // Arredondamento X Y
            float roundX = RoundX * layout.App.Screen.Density;
            float roundY = RoundY * layout.App.Screen.Density;

            // Tamanho
            float width = info.Width - strokeWidth;
            // Shrinking the box by one stroke width keeps half the stroke on each side inside the
            // surface. For example, a 400x80 px surface with a 4 px stroke gives a 396x76 box
            // drawn from (2,2).
            float height = info.Height - strokeWidth;

            // Ponto de Origem
            float posX = strokeWidth / 2;
            float posY = strokeWidth / 2;

            // Clearing removes the previous frame, since the state colours may have changed.
            canvas.Clear();


            SkiaSharp.SKPaint paint;


            paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Fill,
                IsAntialias = true,
                Color = ButtonColor.Get(state)
            };
            // The fill is drawn first and the outline drawn second over the same rectangle, so the
            // border sits on top.
            canvas.DrawRoundRect(SkiaSharp.SKRect.Create(posX, posY, width, height), roundX, roundY, paint);

            paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = StrokeColor.Get(state),
                StrokeWidth = strokeWidth
            };
            canvas.DrawRoundRect(SkiaSharp.SKRect.Create(posX, posY, width, height), roundX, roundY, paint);




            // The icon size is three quarters of the box height; for a 76 px box that is 57 px.
            paint = new SkiaSharp.SKPaint
            {
                Style = SkiaSharp.SKPaintStyle.StrokeAndFill,
                IsAntialias = true,
                Color = TextColor.ToSKColor(),
                StrokeWidth = strokeWidth,
                TextSize = height * 0.75f
            };
            // The icon starts one box-height from the right edge, the same square the touch test
            // uses. The baseline sits at three quarters of the height, 57 px for a 76 px box. The
            // braced template is resolved to a glyph by the Iconify extension.
            canvas.DrawIconifiedText("{{fa-eye}}", posX + width - height, height - height * 0.25f, paint);



        }

        /// <summary>
        /// This runs for every property change, including those raised during construction before
        /// the child views exist.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);


            // The property name is compared without regard to case.
            if ((propertyName.ToLower().Equals("isenabled") || propertyName.ToLower().Equals("iserror")) && (entry != null))
            {
                entry.IsEnabled = IsEnabled;
                // An error state stays while IsError is true, whatever the enabled flag.
                state = IsError ? STATE_ERROR : IsEnabled ? STATE_ENABLE : STATE_DISABLE;
            }

            // Copying the styling on every change also covers values set through SetValue or
            // bindings, which skip the CLR setters that would update the entry.
            if (entry != null)
            {
                entry.TextColor = TextColor;
                entry.FontAttributes = FontAttributes;
                entry.FontFamily = FontFamily;
                entry.FontSize = FontSize;
            }




            // Redrawing after any change lets new colours, stroke sizes or a new state show at
            // once.
            if (canvasView != null)
                this.canvasView.InvalidateSurface();

        }




    }


}
