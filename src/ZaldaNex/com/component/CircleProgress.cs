/*
 * Draws a circular progress ring with text in its centre, and raises a click event when a touch is
 * released inside its bounds. Porcentaje is the target value. setPorcentaje either eases the drawn
 * value _porcentaje towards it or copies it at once. Each change to a bindable property goes
 * through OnPropertyChanged, which repaints the surface. OnPaintSurface then draws a background
 * circle and an arc for _porcentaje, then one of three text layouts. Touches and IsEnabled switch
 * a state key, and the paint methods use that key to pick colours from the ColorState properties.
 */
using SkiaSharp.Views.Forms;
using SkiaSharp;
using System;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using ZaldaNex.com.layout;

namespace ZaldaNex.com.component
{
    /// <summary>
    /// Canvas view whose drawing works in raw pixels, so every size given in device-independent
    /// units is multiplied by App.Screen.Density before use.
    /// </summary>
    public class CircleProgress : SKCanvasView
    {
        /// <summary>
        /// Keys used to look up colours in each ColorState property; state always holds one of
        /// these two values.
        /// </summary>
        public const string STATE_ENABLE = "enable";
        public const string STATE_DISABLE = "disable";

        /// <summary>
        /// The two colour defaults hold one entry per state key, so Get(state) in OnPaintSurface
        /// finds a colour in either state.
        /// </summary>
        public static readonly BindableProperty BarDownColorProperty = BindableProperty.Create("BarDownColor", typeof(ColorState), typeof(CircleProgress), new ColorState() { { STATE_ENABLE, Color.FromHex("#999999") }, { STATE_DISABLE, Color.FromHex("#aaaaaa") } }, BindingMode.OneWay);
        public static readonly BindableProperty BarUpColorProperty = BindableProperty.Create("BarUpColor", typeof(ColorState), typeof(CircleProgress), new ColorState() { { STATE_ENABLE, Color.Purple }, { STATE_DISABLE, Color.FromHex("#aaaaaa") } }, BindingMode.OneWay);
        /// <summary>
        /// Widths are in device-independent units; OnPaintSurface scales them by density, and the
        /// larger of the two also shrinks the ring's radius.
        /// </summary>
        public static readonly BindableProperty StrokeDownWidthProperty = BindableProperty.Create("StrokeDownWidth", typeof(float), typeof(CircleProgress), (float)2, BindingMode.OneWay);
        public static readonly BindableProperty StrokeUpWidthProperty = BindableProperty.Create("StrokeUpWidth", typeof(float), typeof(CircleProgress), (float)6, BindingMode.OneWay);
        /// <summary>
        /// Default built from a single colour, used for the centred percentage and for Text.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(ColorState), typeof(CircleProgress), new ColorState(Color.FromHex("#FF808184")), BindingMode.OneWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(CircleProgress), "", BindingMode.OneWay);
        /// <summary>
        /// TextFragrance, TextDesc and TextSize are drawn as three stacked lines under the
        /// percentage, but only when TextFragrance is non-empty and Text is empty.
        /// </summary>
        public static readonly BindableProperty TextPercentProperty = BindableProperty.Create("TextPercent", typeof(string), typeof(CircleProgress), "", BindingMode.OneWay);
        public static readonly BindableProperty TextFragranceProperty = BindableProperty.Create("TextFragrance", typeof(string), typeof(CircleProgress), "", BindingMode.OneWay);
        public static readonly BindableProperty TextDescProperty = BindableProperty.Create("TextDesc", typeof(string), typeof(CircleProgress), "", BindingMode.OneWay);
        public static readonly BindableProperty TextSizeProperty = BindableProperty.Create("TextSize", typeof(string), typeof(CircleProgress), "", BindingMode.OneWay);
        public static readonly BindableProperty TypefaceProperty = BindableProperty.Create("Typeface", typeof(SKTypeface), typeof(CircleProgress), null, BindingMode.OneWay);

        /// <summary>
        /// The default comes from App.Screen.GetFontSizeF(16) and is evaluated once, when the
        /// static fields are initialised.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(float), typeof(CircleProgress), App.Screen.GetFontSizeF(16), BindingMode.OneWay);

        /// <summary>
        /// The changed callback forwards each new value to setPorcentaje, which decides whether the
        /// drawn value moves at once or is animated.
        /// </summary>
        public static readonly BindableProperty PorcentajeProperty = BindableProperty.Create("Porcentaje", typeof(float?), typeof(CircleProgress), null, BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => ((CircleProgress)bindable).setPorcentaje((float?)newValue));

        public ColorState BarDownColor
        {
            set { SetValue(BarDownColorProperty, value); }
            get { return (ColorState)GetValue(BarDownColorProperty); }
        }

        public ColorState BarUpColor
        {
            set { SetValue(BarUpColorProperty, value); }
            get { return (ColorState)GetValue(BarUpColorProperty); }
        }

        public float StrokeDownWidth
        {
            set { SetValue(StrokeDownWidthProperty, value); }
            get { return (float)GetValue(StrokeDownWidthProperty); }
        }

        public float StrokeUpWidth
        {
            set { SetValue(StrokeUpWidthProperty, value); }
            get { return (float)GetValue(StrokeUpWidthProperty); }
        }

        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }

        public string TextPercent
        {
            set { SetValue(TextPercentProperty, value); }
            get { return (string)GetValue(TextPercentProperty); }
        }

        public string TextFragrance
        {
            set { SetValue(TextFragranceProperty, value); }
            get { return (string)GetValue(TextFragranceProperty); }
        }

        public string TextDesc
        {
            set { SetValue(TextDescProperty, value); }
            get { return (string)GetValue(TextDescProperty); }
        }

        public string TextSize
        {
            set { SetValue(TextSizeProperty, value); }
            get { return (string)GetValue(TextSizeProperty); }
        }

        public ColorState TextColor
        {
            set { SetValue(TextColorProperty, value); }
            get { return (ColorState)GetValue(TextColorProperty); }
        }

        public SKTypeface Typeface
        {
            set { SetValue(TypefaceProperty, value); }
            get { return (SKTypeface)GetValue(TypefaceProperty); }
        }

        /// <summary>
        /// Lets XAML give the size as text, through Xamarin.Forms' FontSizeConverter.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public float FontSize
        {
            set { SetValue(FontSizeProperty, value); }
            get { return (float)GetValue(FontSizeProperty); }
        }

        /// <summary>
        /// Null hides the progress arc and the percentage, and the centre then shows Text instead;
        /// a non-null value becomes the target for _porcentaje.
        /// </summary>
        public float? Porcentaje
        {
            set
            {
                SetValue(PorcentajeProperty, value);
            }
            get { return (float?)GetValue(PorcentajeProperty); }
        }

        /// <summary>
        /// Runs on every change of Porcentaje, through this setter, a binding or SetValue.
        /// </summary>
        void setPorcentaje(float? value)
        {
            if (value != null)
            {
                // With animation on, the callback rewrites _porcentaje every 16 ms for 500 ms
                // under a cubic ease-out. The eased fraction s runs from 0 to 1. Example: going
                // from 0.2 to 0.8 gives diff 0.6, so at s = 0.5 the drawn value is 0.2 + 0.5 × 0.6
                // = 0.5.
                if (AnimateChange)
                {
                    var diff = value - _porcentaje;
                    // pStart is captured so the animation begins from whatever value is shown now,
                    // including a value part-way through an earlier run under the same animation
                    // name.
                    var pStart = _porcentaje;
                    this.Animate("AnimationChangePercent", (s) =>
                    {
                        _porcentaje = pStart + Convert.ToSingle(s) * diff.Value;
                        InvalidateSurface();
                    }, 16, 500, Easing.CubicOut);
                }
                else
                {
                    // Without animation the value is applied at once. The redraw comes from
                    // OnPropertyChanged, which the change has already triggered.
                    _porcentaje = value.Value;
                }
            }
            else
                InvalidateSurface();
        }

        /// <summary>
        /// Checked on every change of Porcentaje, so it can be switched at any time.
        /// </summary>
        public bool AnimateChange {set;get;} = true;

        /// <summary>
        /// The value actually drawn. It trails Porcentaje while an animation runs, and it keeps its
        /// last value when Porcentaje is set to null.
        /// </summary>
        public float _porcentaje;

        /// <summary>
        /// Starts enabled. OnPropertyChanged keeps it in step with IsEnabled, and OnTouch also sets
        /// it on each touch.
        /// </summary>
        string state = STATE_ENABLE;

        public CircleProgress()
        {
            // OnTouch is only called when touch events are enabled. IgnorePixelScaling = false
            // keeps the canvas in device pixels, which is what the density scaling elsewhere
            // assumes.
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            IgnorePixelScaling = false;
        }

        void setStateTap()
        {
            OnClick?.Invoke(this, EventArgs.Empty);
        }

        void setStateEnable()
        {
            state = STATE_ENABLE;
            InvalidateSurface();
        }

        void setStateDisable()
        {
            state = STATE_DISABLE;
            InvalidateSurface();
        }

        /// <summary>
        /// A disabled view switches to the disabled colours and never raises OnClick. An enabled
        /// view fires OnClick only on a release whose point lies strictly inside the view.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);

            //check if enabled
            if (!IsEnabled)
            {
                setStateDisable();
            }
            else
            {
                //set state enable
                setStateEnable();
                //map action
                switch (e.ActionType)
                {
                    case SKTouchAction.Moved:
                        break;
                    case SKTouchAction.Cancelled:
                        break;
                    case SKTouchAction.Entered:
                        break;
                    case SKTouchAction.Pressed:
                        break;
                    case SKTouchAction.Released:
                        // e.Location is in pixels while Width and Height are in device-independent
                        // units, so the bounds are scaled by density before the compare. Example:
                        // Width 100 at density 3 accepts X from just above 0 to just below 300.
                        if (e.Location.X > 0 && e.Location.X < Width * App.Screen.Density)
                        {
                            if (e.Location.Y > 0 && e.Location.Y < Height * App.Screen.Density)
                            {
                                setStateTap();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Marking every touch as handled lets the view keep receiving the later events of a
            // gesture, including the Released event that triggers the click.
            e.Handled = true;
        }


        public event EventHandler OnClick;
        /// <summary>
        /// Repaints after every property change, not only IsEnabled, so setting any bindable
        /// property redraws the ring.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                state = IsEnabled ? STATE_ENABLE : STATE_DISABLE;
            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);
            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // The largest stroke in pixels is subtracted from both sides' length so a stroke
            // centred on the circle stays inside the canvas. Example: 200×150 px with strokes 2
            // and 6 at density 2 gives part 12, so radius = min(188, 138) / 2 = 69, and the 12 px
            // stroke reaches 69 + 6 = 75, exactly half the height.
            var part = Math.Max(StrokeDownWidth, StrokeUpWidth) * App.Screen.Density;
            var width = info.Width - part;
            var height = info.Height - part;
            var centerX = info.Width / 2f;
            var centerY = info.Height / 2f;

            var radius = Math.Min(width, height) / 2f;

            canvas.Clear();

            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                Color = BarDownColor.Get(state),
                StrokeWidth = StrokeDownWidth * App.Screen.Density
            })
            {
                // Background circle, always drawn in full, with the progress arc painted over it.
                canvas.DrawCircle(centerX, centerY, radius, paint);
            }

            if (Porcentaje != null)
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = BarUpColor.Get(state),
                    StrokeWidth = StrokeUpWidth * App.Screen.Density,
                    StrokeJoin = SKStrokeJoin.Round,
                    StrokeCap = SKStrokeCap.Round,
                    StrokeMiter = StrokeUpWidth * App.Screen.Density / 2
                })
                {
                    // A value of 1 or more draws the whole ring as a circle rather than an arc.
                    if (_porcentaje >= 1)
                    {
                        canvas.DrawCircle(centerX, centerY, radius, paint);
                    }
                    else
                    {
                        var rect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);
                        using (var path = new SKPath())
                        {
                            // ArcTo with forceMoveTo true starts a new contour at the arc's start,
                            // so the earlier MoveTo to the centre leaves no line from the centre.
                            // Angle 270 is the top of the circle, and a negative sweep runs
                            // anticlockwise on screen. Example: 0.25 sweeps −90°, from the top
                            // round to the left side.
                            path.MoveTo(centerX, centerY);
                            path.ArcTo(rect, 270, -360 * _porcentaje, true);
                            canvas.Save();
                            canvas.DrawPath(path, paint);
                            canvas.Restore();
                        }
                    }
                }
            }


            // Picks one of three layouts: percentage with three caption lines, percentage alone,
            // or the lines of Text. The last one is used whenever Porcentaje is null or Text is
            // non-empty.
            if (Porcentaje != null && string.IsNullOrEmpty(Text) == true && string.IsNullOrEmpty(TextFragrance) == false)
            {

                float currentFragrranceY = 0;

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = Color.FromHex("#FF808184").ToSKColor(),
                    TextSize = (radius * 1.75f) / 3,
                    Typeface = Typeface,
                    FakeBoldText = false,
                    StrokeWidth = 1 * App.Screen.Density
                })
                {
                    var textBounds = new SKRect();
                    // Format "0" rounds to a whole percent. Example: 0.456 is drawn as "46%". The
                    // size radius × 1.75 / 3 scales the label with the ring.
                    paint.MeasureText((_porcentaje * 100).ToString("0") + "%", ref textBounds);

                    var xText = info.Width / 2 - textBounds.MidX;
                    // Centres the label vertically and then lifts it by 8 × density + 15 px to
                    // make room for the captions below.
                    var yText = info.Height / 2 - textBounds.MidY - App.Screen.Density * 8 - 15;

                    canvas.DrawText((_porcentaje * 100).ToString("0") + "%", xText, yText, paint);
                }

                // Length of the longest caption string. This branch needs TextFragrance to be
                // non-empty, so x is at least 1. Example: radius 69 and a longest caption of 10
                // characters give a size of 120.75 / 10 ≈ 12.1 for all three lines.
                float x = Math.Max(Math.Max(TextFragrance.Length,TextDesc.Length),TextSize.Length);

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    IsAntialias = true,
                    Color = BarUpColor.Get(state),
                    TextSize = (radius * 1.75f) / x,
                    Typeface = Typeface,
                    StrokeWidth = 1
                })
                {
                    var textBounds = new SKRect();
                    paint.MeasureText(TextFragrance, ref textBounds);

                    var xText = info.Width / 2 - textBounds.MidX;
                    // Baseline of the first caption: below the centre by its own height plus 6 ×
                    // density + 15 px. currentFragrranceY starts at 0, so after the addition it
                    // equals this baseline.
                    var yText = info.Height / 2 + textBounds.Height * 1 + App.Screen.Density * 6 + 15;

                    currentFragrranceY += yText;

                    canvas.DrawText(TextFragrance, xText, yText, paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    IsAntialias = true,
                    Color = BarUpColor.Get(state),
                    TextSize = (radius * 1.75f) / x,
                    Typeface = Typeface,
                    StrokeWidth = 1
                })
                {
                    var textBounds = new SKRect();
                    paint.MeasureText(TextDesc, ref textBounds);

                    var xText = info.Width / 2 - textBounds.MidX;

                    // Each later caption's baseline sits below the previous one by this line's own
                    // measured height plus 15 px.
                    currentFragrranceY += textBounds.Height + 10 + 5;

                    canvas.DrawText(TextDesc, xText, currentFragrranceY, paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.StrokeAndFill,
                    IsAntialias = true,
                    Color = BarUpColor.Get(state),
                    TextSize = (radius * 1.75f) / x,
                    Typeface = Typeface,
                    StrokeWidth = 1
                })
                {
                    var textBounds = new SKRect();
                    paint.MeasureText(TextSize, ref textBounds);

                    var xText = info.Width / 2 - textBounds.MidX;

                    currentFragrranceY += textBounds.Height + 10 + 5;

                    canvas.DrawText(TextSize, xText, currentFragrranceY, paint);
                }
            }
            else if (Porcentaje != null && string.IsNullOrEmpty(Text) == true && string.IsNullOrEmpty(TextFragrance) == true)
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = TextColor.Get(state),
                    TextSize = (radius * 1.75f) / 3,
                    FakeBoldText = false,
                    Typeface = Typeface
                })
                {
                    var textBounds = new SKRect();
                    paint.MeasureText((_porcentaje * 100).ToString("0") + "%", ref textBounds);

                    var xText = info.Width / 2 - textBounds.MidX;
                    // Subtracting the bounds' MidY from the centre places the text's visual
                    // middle, not its baseline, at the circle's centre.
                    var yText = info.Height / 2 - textBounds.MidY;

                    canvas.DrawText((_porcentaje * 100).ToString("0") + "%", xText, yText, paint);
                }
            }
            else
            {
                // Fallback layout. Text is split on newlines, and each trimmed line is centred
                // horizontally, using FontSize in device-independent units scaled to pixels.
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true,
                    Color = TextColor.Get(state),
                    TextSize = FontSize * App.Screen.Density,
                    FakeBoldText = false,
                    Typeface = Typeface
                })
                {
                    var textLines = Text.Split('\n');
                    var textBounds = new SKRect();
                    var line = 0;
                    foreach (var t in textLines)
                    {
                        paint.MeasureText(t.Trim(), ref textBounds);

                        var xText = info.Width / 2 - textBounds.MidX;
                        var yText = info.Height / 2;
                        paint.MeasureText(t.Trim(), ref textBounds);
                        // Stacks the lines around the centre, using each line's own measured
                        // height h. Example: 3 lines with h = 20 and a centre at 100 put the
                        // baselines at 70, 90 and 110.
                        canvas.DrawText(t.Trim(), xText, yText + textBounds.Height * line - textLines.Length * textBounds.Height / 2, paint);
                        line++;
                    }

                }
            }
        }
    }
}
