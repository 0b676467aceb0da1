/*
 * Draws a rounded, outlined button with a text field in it and an icon on the right. The button's
 * look comes from bindable properties. An SKCanvasView fills the whole layout and paints the fill,
 * the outline and the icon. An Entry sits on top and covers all but the right-hand 32 units.
 * OnPropertyChanged keeps the two in step: it copies the font and color values into the entry,
 * recomputes the state string that picks colors, and redraws the canvas. Touch events on the
 * canvas end in the OnClick event.
 */
using System;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using static ZaldaNex.com.layout.App;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkiaSharp.Extended.Iconify;

namespace ZaldaNex.com.component
{
    public class EntryRoundButton : RelativeLayout
    {


        /////////////////// 속성

        public const string STATE_ENABLE = "enable";
        public const string STATE_DISABLE = "disable";
        public const string STATE_ERROR = "error";

        public static readonly BindableProperty RoundXProperty = BindableProperty.Create("RoundX", typeof(float), typeof(EntryRoundButton), 30.0f);
        public static readonly BindableProperty RoundYProperty = BindableProperty.Create("RoundY", typeof(float), typeof(EntryRoundButton), 30.0f);
        /// <summary>
        /// This default ColorState is built once, in the static initializer. It is then shared by
        /// every button that doesn't set its own, and it holds a color for each of the three state
        /// strings.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create("ButtonColor", typeof(ColorState), typeof(EntryRoundButton), new ColorState().Add(EntryRoundButton.STATE_ENABLE, Color.White).Add(STATE_DISABLE, Color.FromHex("#999999")).Add(STATE_ERROR, Color.FromHex("#990000")));
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create("StrokeColor", typeof(ColorState), typeof(EntryRoundButton), new ColorState(Color.FromHex("#999999")));
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create("StrokeWidth", typeof(float), typeof(EntryRoundButton), 2.0f);
        public static readonly BindableProperty IsErrorProperty = BindableProperty.Create("IsError", typeof(bool), typeof(EntryRoundButton), false);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(EntryRoundButton), Color.Black);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(EntryRoundButton), FontAttributes.Bold);
        /// <summary>
        /// The default is computed once, through Screen.GetFontSize, when the static fields
        /// initialize.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(EntryRoundButton), Screen.GetFontSize(14d));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(EntryRoundButton), "");
        public static readonly BindableProperty IconNameProperty = BindableProperty.Create("IconName", typeof(string), typeof(EntryRoundButton), "fa-chevron-down");

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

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

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            // These four setters push the value into the entry at once. OnPropertyChanged also
            // copies all four on any property change, so values set by a binding, which skips the
            // CLR setter, still reach the entry.
            set { SetValue(FontSizeProperty, value); entry.FontSize = value; }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); entry.FontFamily = value; }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); entry.TextColor = value; }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); entry.FontAttributes = value; }
        }

        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            // OnPropertyChanged, which SetValue raises, picks the state (an error takes precedence
            // over the enabled or disabled state) and redraws the canvas.
            set { SetValue(IsErrorProperty, value); }
        }

        /// <summary>
        /// These pass-through properties aren't bindable. Their values live only on the inner
        /// entry.
        /// </summary>
        public TextAlignment HorizontalTextAlignment { get => entry.HorizontalTextAlignment; set => entry.HorizontalTextAlignment = value; }
        public bool IsPassword { get => entry.IsPassword; set => entry.IsPassword = value; }
        public string Placeholder { get => entry.Placeholder; set => entry.Placeholder = value; }
        public Color PlaceholderColor { get => entry.PlaceholderColor; set => entry.PlaceholderColor = value; }
        public string Text { get => entry.Text; set => entry.Text = value; }


        /////////////////// 변수

        private string state = STATE_ENABLE;
        private SKCanvasView canvasView;
        private Entry entry;

        ////////////////////////// 이벤트

        public event EventHandler OnClick;

        ////////////////////////// Constructor

        public EntryRoundButton() : base()
        {
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Center;

            entry = new Entry();
            entry.BackgroundColor = Color.Transparent;
            // The entry gets 10 units of horizontal inset and -5 vertically, which pulls it toward
            // the edges of the rounded outline.
            entry.Margin = new Thickness(10, -5);
            // These reads return the bindable defaults, because nothing has been set yet.
            entry.TextColor = TextColor;
            entry.FontAttributes = FontAttributes;
            entry.FontFamily = FontFamily;
            entry.FontSize = FontSize;
            entry.VerticalOptions = LayoutOptions.Center;
            entry.HorizontalTextAlignment = TextAlignment.Center;

            canvasView = new SKCanvasView();
            canvasView.EnableTouchEvents = true;
            canvasView.PaintSurface += CanvasView_PaintSurface;
            canvasView.Touch += CanvasView_Touch;

            // The canvas spans the parent's full size, so drawing and touches cover the whole
            // control.
            Children.Add(canvasView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
            // The entry is 32 units narrower than the parent. The right edge is left to the
            // canvas, where the icon is painted and touches reach the canvas.
            Children.Add(entry, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => { return parent.Width - 32; }), Constraint.RelativeToParent(parent => { return parent.Height; }));

            BackgroundColor = Color.Transparent;
        }


        ////////////////////////// Methods

        private void setStateDown()
        {
        }

        private void setStateUp()
        {
            // This raises OnClick whenever a touch is released on the canvas; it doesn't check
            // where the press happened.
            OnClick?.Invoke(this, EventArgs.Empty);
        }

        // Events
        private void CanvasView_Touch(object sender, SKTouchEventArgs e)
        {
            // While the control is disabled, no action is handled, but the event is still marked
            // handled below.
            if (IsEnabled)
            {
                switch (e.ActionType)
                {
                    case SKTouchAction.Entered:
                    case SKTouchAction.Moved:
                    case SKTouchAction.Cancelled:
                        break;
                    case SKTouchAction.Pressed:
                        // Width and Height are multiplied by Screen.Density to match the canvas's
                        // pixel coordinates, as the paint handler does. Only presses inside the
                        // right-hand square, one height wide, pass. For example, Width 200, Height
                        // 40 and density 2 give 400 - 80 = 320, so X must exceed 320.
                        if (e.Location.X > Width * Screen.Density - Height * Screen.Density)
                        {
                            setStateDown();
                        }
                        break;
                    case SKTouchAction.Released:
                        setStateUp();
                        break;
                }
            }


            // In SkiaSharp, setting Handled keeps the view receiving the rest of the gesture, such
            // as Released after Pressed.
            e.Handled = true;
        }



        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            // Sizes in layout units are scaled by Screen.Density into surface pixels.
            float strokeWidth = StrokeWidth * Screen.Density;
            float roundX = RoundX * Screen.Density;
            float roundY = RoundY * Screen.Density;

            // A stroke is centered on its path, so the rect is inset by half the stroke and shrunk
            // by the whole stroke so the outline stays on the surface. For example, a 400x80
            // surface with a 4 px stroke gives a rect at (2,2) sized 396x76.
            float width = info.Width - strokeWidth;
            float height = info.Height - strokeWidth;
            float x = strokeWidth / 2;
            float y = strokeWidth / 2;

            // draw background
            canvas.Clear();


            SKPaint paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = ButtonColor.Get(state)
            };

            // The fill is drawn first so the outline drawn next with the same rect sits on top of
            // it.
            canvas.DrawRoundRect(SKRect.Create(x, y, width, height), roundX, roundY, paint);


            paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = StrokeColor.Get(state),
                StrokeWidth = strokeWidth
            };

            canvas.DrawRoundRect(SKRect.Create(x, y, width, height), roundX, roundY, paint);

            // The icon is half the rect height. With height 76 it is 38 px.
            paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                Color = TextColor.ToSKColor(),
                StrokeWidth = 0.5f,
                TextSize = height * 0.5f
            };

            if (!string.IsNullOrEmpty(IconName))
            {
                // Iconify's DrawIconifiedText replaces {{name}} tokens with the glyph of a
                // registered icon font. The glyph starts one height in from the rect's right edge,
                // with its baseline at 0.65 of the height. For height 76 and x 2, that is x 322
                // and baseline 49.4.
                canvas.DrawIconifiedText("{{" + IconName + "}}", x + width - height, height - height * 0.35f, paint);
            }
            else
            {
                
                // An empty or null IconName falls back to the FontAwesome chevron-down constant.
                canvas.DrawIconifiedText(FontAwesome.IconNames.ChevronDown, x + width - height, height - height * 0.35f, paint);
            }

        }


        ////////////////////////// Events
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The base call runs first so bindings and handlers see the change before the inner
            // views are updated.
            base.OnPropertyChanged(propertyName);

            // The entry null checks matter because properties set in the constructor, such as
            // HorizontalOptions, raise this method before entry and canvasView exist.
            if ((propertyName.ToLower().Equals("isenabled") || propertyName.ToLower().Equals("iserror")) && entry != null)
            {
                // Disabling the button also disables typing in the entry.
                entry.IsEnabled = IsEnabled;
                // IsError, however it is set, picks the state; an error wins over enabling or
                // disabling.
                state = IsError ? STATE_ERROR : (IsEnabled ? STATE_ENABLE : STATE_DISABLE);
            }

            if (entry != null)
            {
                entry.TextColor = TextColor;
                entry.FontAttributes = FontAttributes;
                entry.FontFamily = FontFamily;
                entry.FontSize = FontSize;
            }

            if (canvasView!=null)
            {
                // Every property change, not just a visual one, repaints the canvas.
                canvasView.InvalidateSurface();
            }
        }
    }
}
