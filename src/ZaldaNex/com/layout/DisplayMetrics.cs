/*
 * Converts Android pixel metrics into a density-independent screen size, picks a font scale and
 * precomputes twelve column widths. The constructor divides pixel width and height by density,
 * then calls Calculate, which sets FontDensity and the column widths from ScreenWidth. The
 * GetFontSize overloads multiply a given size by FontDensity.
 */
using Android.Util;
using System;

namespace ZaldaNex.com.layout
{
    /// <summary>
    /// This class has the same name as Android.Util.DisplayMetrics, which is why the constructor
    /// parameter is written fully qualified.
    /// </summary>
    public class DisplayMetrics
    {
        public float ScreenWidth { get; private set; }
        public float ScreenHeight { get; private set; }
        public float Density { get; private set; }
        /// <summary>
        /// Stays at 1 unless Calculate finds a small, low-density screen.
        /// </summary>
        public float FontDensity { get; private set; } = 1;


        public float ScreenWidthCol_1 { get; private set; }
        public float ScreenWidthCol_2 { get; private set; }
        public float ScreenWidthCol_3 { get; private set; }
        public float ScreenWidthCol_4 { get; private set; }
        public float ScreenWidthCol_5 { get; private set; }
        public float ScreenWidthCol_6 { get; private set; }
        public float ScreenWidthCol_7 { get; private set; }
        public float ScreenWidthCol_8 { get; private set; }
        public float ScreenWidthCol_9 { get; private set; }
        public float ScreenWidthCol_10 { get; private set; }
        public float ScreenWidthCol_11 { get; private set; }
        public float ScreenWidthCol_12 { get; private set; }

        public double GetFontSize(int fontSize)
        {
            return fontSize * this.FontDensity;
        }

        public double GetFontSize(float fontSize)
        {
            return fontSize * this.FontDensity;
        }

        public double GetFontSize(Double fontSize)
        {
            return fontSize * this.FontDensity;
        }

        public float GetFontSizeF(int fontSize)
        {
            return fontSize * this.FontDensity;
        }

        public float GetFontSizeF(float fontSize)
        {
            return fontSize * this.FontDensity;
        }

        public DisplayMetrics(Android.Util.DisplayMetrics DisplayMetrics)
        {
            // Example: 720 pixels at density 2 gives 360. A density of 0 would give float infinity
            // rather than an exception.
            this.ScreenWidth = DisplayMetrics.WidthPixels / DisplayMetrics.Density;
            this.ScreenHeight = DisplayMetrics.HeightPixels / DisplayMetrics.Density;
            this.Density = DisplayMetrics.Density;
            this.Calculate();
        }

        public void Calculate()
        {
            // Both limits must hold. A width of 360 at density 2 gets 0.75, so GetFontSize(16)
            // returns 12, while a width of 411 at density 2.625 keeps 1. Nothing sets FontDensity
            // back to 1, so a later call never raises it again.
            if (this.ScreenWidth <= 400 && this.Density <= 2)
            {
                FontDensity = 0.75f;
            }

            // This is a twelve-column grid: with a width of 360, Col_1 is 30, Col_4 is 120 and
            // Col_12 equals the full width.
            this.ScreenWidthCol_1 = this.ScreenWidth / 12;
            this.ScreenWidthCol_2 = this.ScreenWidthCol_1 * 2;
            this.ScreenWidthCol_3 = this.ScreenWidthCol_1 * 3;
            this.ScreenWidthCol_4 = this.ScreenWidthCol_1 * 4;
            this.ScreenWidthCol_5 = this.ScreenWidthCol_1 * 5;
            this.ScreenWidthCol_6 = this.ScreenWidthCol_1 * 6;
            this.ScreenWidthCol_7 = this.ScreenWidthCol_1 * 7;
            this.ScreenWidthCol_8 = this.ScreenWidthCol_1 * 8;
            this.ScreenWidthCol_9 = this.ScreenWidthCol_1 * 9;
            this.ScreenWidthCol_10 = this.ScreenWidthCol_1 * 10;
            this.ScreenWidthCol_11 = this.ScreenWidthCol_1 * 11;
            this.ScreenWidthCol_12 = this.ScreenWidthCol_1 * 12;
        }
    }
}
