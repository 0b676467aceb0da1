/*
 * Draws an hourly schedule grid on a SkiaSharp canvas: either seven day columns by 24 hour rows
 * (WEEK), or a single column for the day chosen by IndexDay (DAY). Cells that GridData marks true
 * are filled. OnPaintSurface recomputes the layout fields on every paint, and OnTouch reads them
 * back, so each tap is mapped to a day and hour using the geometry of the most recent paint. A
 * press followed by a horizontal drag raises at most one swipe event per gesture, and a release
 * inside the hour area raises OnClick with a CellInfo. GridData row 6 is shown in the first day
 * column and rows 0 to 5 in the columns after it; touch maps columns back to rows the same way.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using static ZaldaNex.com.layout.App;
using static ZaldaNex.com.style.MediaApp;

namespace ZaldaNex.com.component
{
    /// <summary>
    /// A canvas view with two layouts chosen by GridType, sharing one set of layout fields between
    /// painting and touch handling.
    /// </summary>
    public class GrillaMultiProgramacion : SKCanvasView
    {
        #region Events
        /// <summary>
        /// Receives the day row and hour value computed from a tap inside the hour area.
        /// </summary>
        public delegate void EventGrillaProgramacion(CellInfo cell);
        public event EventGrillaProgramacion OnClick;
        #endregion Events

        #region Properties
        /// <summary>
        /// Selects the layout. It defaults to WEEK, and the constructor, OnTouch and OnPaintSurface
        /// all branch on it.
        /// </summary>
        public static readonly BindableProperty GridTypeProperty =
            BindableProperty.Create("GridType", typeof(TypeGrid), typeof(GrillaMultiProgramacion), TypeGrid.WEEK);

        public Color CellColor
        {
            get
            {
                return (Color)GetValue(CellColorProperty);
            }
            set
            {
                SetValue(CellColorProperty, value);
                InvalidateSurface();
            }
        }

        /// <summary>
        /// Day header labels. Days[i] is drawn over column i + 1, and Days.Length also bounds the
        /// GridData rows that are painted.
        /// </summary>
        public static readonly BindableProperty DaysProperty =
            BindableProperty.Create("Days", typeof(string[]), typeof(GrillaMultiProgramacion),
                new string[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" });

        public static readonly BindableProperty CellColorProperty =
            BindableProperty.Create("CellColor", typeof(Color), typeof(GrillaMultiProgramacion), Color.FromHex("602974"));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(ColorState), typeof(GrillaMultiProgramacion), new ColorState(Color.Black));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(float), typeof(GrillaMultiProgramacion), Screen.GetFontSizeF(16));

        /// <summary>
        /// Indexed as [day row, hour]. Painting reads rows 0 to Days.Length - 1 and hours 0 to 23,
        /// so both dimensions must be at least that large. A null value skips only the fill step.
        /// </summary>
        public static readonly BindableProperty GridDataProperty =
            BindableProperty.Create("GridData", typeof(bool[,]), typeof(GrillaMultiProgramacion));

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

        public bool[,] GridData
        {
            get
            {
                return (bool[,])GetValue(GridDataProperty);
            }
            set
            {
                SetValue(GridDataProperty, value);
                InvalidateSurface();
            }
        }

        public TypeGrid GridType
        {
            get
            {
                return (TypeGrid)GetValue(GridTypeProperty);
            }
            set
            {
                SetValue(GridTypeProperty, value);
                InvalidateSurface();
            }
        }

        public string[] Days
        {
            get
            {
                return (string[])GetValue(DaysProperty);
            }
            set
            {
                SetValue(DaysProperty, value);
                InvalidateSurface();
            }
        }

        /// <summary>
        /// Used only in the DAY layout. The value 0 selects GridData row 6 and any other value n
        /// selects row n - 1, both when painting and when building the clicked CellInfo.
        /// </summary>
        public static readonly BindableProperty IndexDayProperty =
            BindableProperty.Create("IndexDay", typeof(int), typeof(GrillaMultiProgramacion), 0);

        public int IndexDay
        {
            get
            {
                return (int)GetValue(IndexDayProperty);
            }
            set
            {
                SetValue(IndexDayProperty, value);
            }
        }
        #endregion Properties

        #region Variables

        /// <summary>
        /// The layout values are rewritten on every paint and read by OnTouch for hit testing.
        /// SecondDays is 12 * 60 * 60 = 43200, so SecondDays / 24 is 1800 per row.
        /// </summary>
        private float cw = 0, ch = 0, cx = 0, cy = 0, SecondDays = 60 * 60 * 12, cellHeigth = 0, cellWidth = 0,
            StrokeWidth = 1, gridHeight = 0;
        /// <summary>
        /// Colors for the AM and PM band outlines and labels. StrokeColor is used for the border,
        /// the grid lines and the day and hour text.
        /// </summary>
        private Color StrokeColor = Color.FromHex("808184"),
            AMPMColor = Color.FromHex("C4C6C8"),
            AMColor = Color.FromHex("FFFFFF"),
            AMCellColor = Color.FromHex("FFFFFF"),
            PMColor = Color.FromHex("4C4E50"),
            PMCellColor = Color.FromHex("E5E6E7");
        private SKPoint startPosition;
        /// <summary>
        /// Bold face for the AM/PM labels and light face for the day names and hour numbers.
        /// </summary>
        private SKTypeface AMPMTypeface = Fonts.HelveticaNeueBold.FontTypeFace();
        private SKTypeface CellTypeface = Fonts.HelveticaNeueLight.FontTypeFace();
        /// <summary>
        /// Set after the first swipe of a gesture and cleared on the next press.
        /// </summary>
        private bool swap = false;

        #endregion Variables

        #region Constructors
        public GrillaMultiProgramacion()
        {
            // Without this, SkiaSharp does not deliver touches to OnTouch, so neither swipes nor
            // clicks are raised.
            EnableTouchEvents = true;
            BackgroundColor = Color.Transparent;
            // The canvas works in device pixels, which is why the stroke width, text sizes and
            // swipe distance are scaled by or divided by Screen.Density.
            IgnorePixelScaling = false;

            if (GridType == TypeGrid.DAY)
            {
                OnSwapLeft += Grid_OnSwapLeft;
                OnSwapRight += Grid_OnSwapRight;
            }
        }
        #endregion Constructors

        public event EventHandler OnSwapLeft;

        private void Grid_OnSwapRight(object sender, EventArgs e)
        {
            OnSwapRight?.Invoke(sender, e);
        }

        private void Grid_OnSwapLeft(object sender, EventArgs e)
        {
            OnSwapLeft?.Invoke(sender, e);
        }

        public event EventHandler OnSwapRight;

        #region Events Canvas
        /// <summary>
        /// Press, move and release form one gesture. Pressed records the start point, Moved may
        /// raise a swipe, and Released hit-tests the point against the last painted layout. Touches
        /// are ignored when the view is disabled.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            base.OnTouch(e);

            if (IsEnabled)
            {
                switch (e.ActionType)
                {
                    case SKTouchAction.Entered:
                    case SKTouchAction.Exited:
                    case SKTouchAction.Cancelled:
                        break;
                    case SKTouchAction.Pressed:
                        startPosition = e.Location;
                        swap = false;
                        break;
                    case SKTouchAction.Moved:
                        // Only the horizontal distance counts, converted to density-independent
                        // units. With density 3, a drag of 90 pixels gives 30, which is past the
                        // threshold of 20.
                        var offset = Math.Abs(startPosition.X / Screen.Density - e.Location.X / Screen.Density);

                        // The swap flag, cleared on each press, limits a gesture to a single
                        // swipe event. Resetting startPosition makes any later distance measure
                        // from this point.
                        if (!swap && offset > 20)
                        {
                            swap = true;
                            // A finger moving toward smaller X raises OnSwapLeft. Equal or larger
                            // X raises OnSwapRight.
                            if (startPosition.X > e.Location.X)
                            {
                                OnSwapLeft?.Invoke(this, EventArgs.Empty);
                            }
                            else
                            {
                                OnSwapRight?.Invoke(this, EventArgs.Empty);
                            }

                            startPosition = e.Location;
                        }
                        break;
                    case SKTouchAction.Released:
                        // Before the first paint, cx, cw and cellHeigth are all zero, so neither
                        // hit test passes and no click is raised.
                        if (GridType == TypeGrid.WEEK)
                        {
                            // The bounds exclude the hour-label column (column 0) and anything
                            // right of the grid.
                            if (e.Location.X > cx + cellWidth && e.Location.X < cx + cw)
                            {
                                // Rows 0 and 1 (the AM band and the day names) and the final PM
                                // row are excluded, leaving the 24 hour rows.
                                if (e.Location.Y > cy + (cellHeigth * 2) && e.Location.Y < cy + ch - cellHeigth)
                                {
                                    // For example, with cellWidth 100 and cx 0.5, a tap at X 250
                                    // gives floor(2.495) = 2, minus 1 = 1, which is the second day
                                    // column.
                                    var day = Convert.ToInt32(Math.Floor((e.Location.X - cx) / cellWidth)) - 1;
                                    // The distance below the hour area, in rows, is scaled by 1800
                                    // and rounded by Convert.ToInt32. A tap 2.5 rows into the area
                                    // gives 2.5 * 1800 = 4500.
                                    var hour = Convert.ToInt32(((e.Location.Y - (cy + (cellHeigth * 2))) / cellHeigth) * (SecondDays / 24));

                                    // This is the inverse of the painting map: column offset 0
                                    // becomes row 6 and offset k becomes k - 1, so the click
                                    // reports the same GridData row drawn in that column.
                                    CellInfo _cell = new CellInfo()
                                    {
                                        Day = day == 0 ? 6 : day - 1,
                                        Hour = hour
                                    };

                                    OnClick?.Invoke(_cell);
                                }
                            }
                        }

                        else if (GridType == TypeGrid.DAY)
                        {
                            // The DAY layout has no day-name row, so the hour area begins one row
                            // below the top. The day comes from IndexDay rather than from the X
                            // position.
                            if (e.Location.X > cx + cellWidth)
                            {
                                if (e.Location.Y > cy + cellHeigth && e.Location.Y < cy + ch - cellHeigth)
                                {
                                    var _day = IndexDay;
                                    // cellHeigth here still holds ch / 26 from the last DAY paint,
                                    // so rows line up with what was drawn.
                                    var hour = Convert.ToInt32(((e.Location.Y - (cy + cellHeigth)) / cellHeigth) * (SecondDays / 24));
                                    CellInfo _cell = new CellInfo()
                                    {
                                        Day = _day == 0 ? 6 : _day - 1,
                                        Hour = hour
                                    };

                                    OnClick?.Invoke(_cell);
                                }
                            }
                        }
                        break;
                }
            }
            // Marking every touch handled, even when disabled, keeps the view receiving the Moved
            // and Released events of the gesture.
            e.Handled = true;
        }

        /// <summary>
        /// Any bindable property change triggers a repaint, including TextColor, FontSize and
        /// IndexDay, whose setters do not call InvalidateSurface themselves.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            InvalidateSurface();
        }

        /// <summary>
        /// The drawing order is band outlines, AM/PM labels, filled data cells, then border, grid
        /// lines and text, so the lines are drawn on top of the fills.
        /// </summary>
        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            base.OnPaintSurface(e);

            var info = e.Info;
            var canvas = e.Surface.Canvas;

            // The drawable area is shrunk by one stroke width and offset by half a stroke, so
            // outer strokes centered on the edge stay inside the canvas.
            var strokeWidth = StrokeWidth * Screen.Density;
            cw = info.Width - (strokeWidth);
            ch = info.Height - (strokeWidth);
            cx = strokeWidth * .5f;
            cy = strokeWidth * .5f;

            // The WEEK layout uses 27 rows: AM band, day names, 12 AM hours, 12 PM hours, PM band.
            // It uses 8 columns: hour labels plus seven days.
            cellHeigth = ch / 27;
            cellWidth = cw / 8;
            gridHeight = cellHeigth * 24;
            canvas.Clear();

            // These bands use Stroke style, so they appear only as colored outlines, not filled
            // areas.
            if (GridType == TypeGrid.WEEK)
            {
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy, cw, cellHeigth), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMCellColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + (cellHeigth *2), cw, cellHeigth * 12), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = PMColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + ch - cellHeigth, cw, cellHeigth), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = PMCellColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + (cellHeigth * 14), cw, cellHeigth * 12), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMPMColor.ToSKColor(),
                    TextSize =  FontSize * Screen.Density,   
                    Typeface = AMPMTypeface
                })
                {
                    SKRect bounds;
                    bounds = new SKRect();
                    paint.MeasureText("AM", ref bounds);
                    // Text is drawn from its baseline, so subtracting the measured bounds' MidX
                    // and MidY centers "AM" in the first cell of the top row and "PM" in the
                    // bottom row.
                    var cxm = (cellWidth / 2) - bounds.MidX;
                    var cym = cy + cellHeigth - ((cellHeigth / 2) + bounds.MidY);
                    canvas.DrawText("AM", cxm, cym, paint);
                    cym = cy + ch - ((cellHeigth / 2) + bounds.MidY);
                    canvas.DrawText("PM", cxm, cym, paint);
                }

                if (GridData != null)
                {
                    using (var paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true,
                        Color = CellColor.ToSKColor(),
                    })
                    {
                        // Hour h is drawn in row h + 2, directly below the day-name row. Data row
                        // d is drawn in column 1 when d is 6, and in column d + 2 otherwise.
                        for (var d = 0; d < Days.Length; d++)
                        {
                            for (var h = 0; h < 24; h++)
                            {
                                if (GridData[d, h])
                                {
                                    var day = d == 6 ? 0 : d + 1;
                                    float tmpY = cy + (cellHeigth * 2) + (h * cellHeigth);
                                    canvas.DrawRect(SKRect.Create(cx + (cellWidth * (day + 1)), tmpY, cellWidth, cellHeigth), paint);
                                }
                            }
                        }
                    }
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = StrokeColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    // The border and every grid line use this paint, which is why the text paint
                    // is nested inside it.
                    canvas.DrawRect(SKRect.Create(cx, cy, cw, ch), paint);

                    using (var paintText = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        Color = StrokeColor.ToSKColor(),
                        TextSize = (FontSize - 2) * Screen.Density,
                        Typeface = CellTypeface
                    })
                    {
                        SKRect bounds;
                        bounds = new SKRect();
                        paintText.MeasureText(Days[0], ref bounds);

                        // The horizontal offset comes from Days[0] only, so every day name is
                        // shifted by the first name's measured midpoint.
                        var cxm = (cellWidth / 2) - bounds.MidX;
                        var cym = cy + (cellHeigth * 2) - ((cellHeigth / 2) + bounds.MidY);

                        for (var i = 1; i <= Days.Length; i++)
                        {
                            canvas.DrawText(Days[i - 1], (cellWidth * i) + cxm, cym, paintText);
                            // Vertical lines are drawn at the left edge of each day column, from
                            // the day-name row down to the top of the PM band.
                            canvas.DrawLine(new SKPoint(cx + (cellWidth * i), cy + cellHeigth), new SKPoint(cx + (cellWidth * i), cy + ch - cellHeigth), paint);
                        }

                        paintText.MeasureText("00", ref bounds);
                        cxm = (cellWidth / 2) - bounds.MidX;
                        // cym + cellHeigth * i centers a label in row i - 1.
                        cym = cy - ((cellHeigth / 2) + bounds.MidY);

                        // Labels start at i = 3. Row 2 shows 12, rows 3 to 13 show 01 to 11, row
                        // 14 shows 12 again, and row 25 shows 11. A horizontal line is drawn at
                        // every row boundary from 1 to 26.
                        for (var i = 1; i < 27; i++)
                        {
                            var index = i - 3 > 12 ? (i - 3) - 12 : i - 3;
                            if (i > 2)
                                canvas.DrawText((index == 0 ? 12 : index).ToString("00"), cxm, cym + (cellHeigth * i), paintText);
                            canvas.DrawLine(new SKPoint(cx, cy + (cellHeigth * i)), new SKPoint(cx + cw, cy + (cellHeigth * i)), paint);
                        }
                    }
                }
            }
            else
            {
                // The DAY layout has 26 rows: AM band, 12 AM hours, 12 PM hours, PM band.
                // cellWidth stays cw / 8, and column 0 holds the hour labels.
                cellHeigth = ch / 26;
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy, cw, cellHeigth), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMCellColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + (cellHeigth), cw, cellHeigth * 12), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = PMColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + ch - (cellHeigth), cw, cellHeigth), paint);
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = PMCellColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy + (cellHeigth * 13), cw, cellHeigth * 12), paint);
                }

                // The AM and PM labels are drawn at a size derived from FontSize and centered
                // across the full width instead of the label column.
                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = AMPMColor.ToSKColor(),
                    TextSize = (FontSize - 6) * Screen.Density * 2,
                    Typeface = AMPMTypeface
                })
                {
                    SKRect bounds;
                    bounds = new SKRect();
                    paint.MeasureText("AM", ref bounds);
                    var cxm = (cw / 2) - bounds.MidX;
                    var cym = cy + cellHeigth - ((cellHeigth / 2) + bounds.MidY);
                    canvas.DrawText("AM", cxm, cym, paint);
                    cym = cy + ch - ((cellHeigth / 2) + bounds.MidY);
                    canvas.DrawText("PM", cxm, cym, paint);
                }


                if (GridData != null)
                {
                    using (var paint = new SKPaint
                    {
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true,
                        Color = CellColor.ToSKColor(),
                    })
                    {

                        for (var h = 0; h < 24; h++)
                        {
                            
                            // The same IndexDay-to-row rule as the click handler. For example,
                            // IndexDay 1 reads GridData row 0.
                            var currentDay = IndexDay == 0 ? 6 : IndexDay - 1;

                            if (GridData[currentDay, h])
                            {
                                float tmpY = cy + (cellHeigth) + (h * cellHeigth);
                                // Filled cells start after the label column, and hour h occupies
                                // row h + 1.
                                canvas.DrawRect(SKRect.Create(cx + (cellWidth), tmpY, cw, cellHeigth), paint);
                            }
                        }

                    }
                }

                using (var paint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    IsAntialias = true,
                    Color = StrokeColor.ToSKColor(),
                    StrokeWidth = strokeWidth
                })
                {
                    canvas.DrawRect(SKRect.Create(cx, cy, cw, ch), paint);

                    using (var paintText = new SKPaint
                    {
                        Style = SKPaintStyle.Stroke,
                        IsAntialias = true,
                        Color = StrokeColor.ToSKColor(),
                        TextSize = (FontSize + 6) * Screen.Density,
                        Typeface = CellTypeface
                    })
                    {
                        SKRect bounds;
                        bounds = new SKRect();
                        paintText.MeasureText(Days[0], ref bounds);

                        var cxm = (cellWidth / 2) - bounds.MidX;
                        var cym = cy + (cellHeigth * 2) - ((cellHeigth / 2) + bounds.MidY);

                        canvas.DrawLine(new SKPoint(cx + (cellWidth), cy + cellHeigth), new SKPoint(cx + (cellWidth), cy + ch - cellHeigth), paint);

                        paintText.MeasureText("00", ref bounds);
                        cxm = (cellWidth / 2) - bounds.MidX;
                        cym = cy - ((cellHeigth / 2) + bounds.MidY);

                        // Labels start at i = 2. Row 1 shows 12, row 13 shows 12 again, and row 24
                        // shows 11. A line is drawn at each row boundary from 1 to 25.
                        for (var i = 1; i < 26; i++)
                        {
                            var index = i - 2 > 12 ? (i - 2) - 12 : i - 2;
                            if (i > 1)
                                canvas.DrawText((index == 0 ? 12 : index).ToString("00"), cxm, cym + (cellHeigth * i), paintText);
                            canvas.DrawLine(new SKPoint(cx, cy + (cellHeigth * i)), new SKPoint(cw, cy + (cellHeigth * i)), paint);
                        }
                    }
                }
            }
        }
        #endregion Events Canvas
    }
}
