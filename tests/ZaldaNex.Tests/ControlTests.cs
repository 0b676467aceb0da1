using System.Globalization;
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using ZaldaNex.com.component;
using ZaldaNex.com.dto;
using ZaldaNex.com.style;
using static ZaldaNex.Tests.BluetoothTests;
using static ZaldaNex.Tests.PhoneFixture;
using Xunit;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The app's own controls: what they draw, how they take a value and a touch.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// The view painted once on a bitmap of that many pixels, as the platform paints it.
        /// </summary>
        internal static SKBitmap Paint(SKCanvasView view, int width, int height)
        {
            SKBitmap bitmap = new SKBitmap(width, height);
            using (SKSurface surface = SKSurface.Create(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes))
            {
                typeof(SKCanvasView).GetMethod("OnPaintSurface", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new SKPaintSurfaceEventArgs(surface, bitmap.Info) });
            }
            return bitmap;
        }

        [Fact]
        public void Values_set_through_their_bindable_property_are_shown()
        {
            CircleProgress circle = new CircleProgress { AnimateChange = false };
            circle.SetValue(CircleProgress.PorcentajeProperty, 0.5f);
            // Half the ring, counterclockwise from the top, passes its leftmost point.
            Assert.Equal(Color.Purple.ToSKColor(), Paint(circle, 100, 100).GetPixel(9, 50));

            EntryRound entry = new EntryRound();
            entry.SetValue(EntryRound.IsErrorProperty, true);
            Assert.Equal(Color.FromHex("#990000").ToSKColor(), Paint((SKCanvasView)entry.Children[0], 100, 50).GetPixel(50, 25));

            PuffDevice device = new PuffDevice();
            // The device's labels are set on the main thread, which the phone runs.
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                device.SetValue(PuffDevice.EquipoProperty, new IOT_EquipoDto { Nombre = "Salon", IdentificacionProducto = 3 });
                Until(() => ((Label)device.Children[2]).Text == "SALON", "the name is not shown");
            });
        }

        [Fact]
        public void Circle_progress_draws_disabled_and_centres_its_lines()
        {
            CircleProgress circle = new CircleProgress { IsEnabled = false };
            Assert.Equal(Color.FromHex("#aaaaaa").ToSKColor(), Paint(circle, 100, 100).GetPixel(50, 9));

            // Two lines of about 35 px at density 3: the second ends at the middle.
            circle = new CircleProgress { Text = "A\nB", BarDownColor = new ColorState(Color.Transparent), Typeface = MediaApp.Fonts.HelveticaNeueLight.FontTypeFace() };
            SKBitmap bitmap = Paint(circle, 200, 200);
            Assert.DoesNotContain(Enumerable.Range(0, 200 * 80), i => bitmap.GetPixel(i % 200, 120 + i / 200).Alpha > 0);
        }

        [Fact]
        public void Schedule_grid_swipes_again_in_a_later_gesture()
        {
            GrillaMultiProgramacion grid = new GrillaMultiProgramacion();
            int swipes = 0;
            grid.OnSwapLeft += (s, e) => swipes++;
            for (int i = 0; i < 2; i++)
            {
                grid.SendTouch(SKTouchAction.Pressed, new SKPoint(300, 50));
                grid.SendTouch(SKTouchAction.Moved, new SKPoint(100, 50));
                grid.SendTouch(SKTouchAction.Released, new SKPoint(100, 50));
            }
            Assert.Equal(2, swipes);
        }

        [Fact]
        public void Schedule_grid_shows_the_scheduled_hour_in_week_and_day_mode()
        {
            bool[,] hours = new bool[7, 24];
            hours[0, 10] = true;
            // Cells of 100 x 20 px: Monday 10:00 is the second day column, row 12 of the week and
            // row 11 of Monday's day.
            GrillaMultiProgramacion grid = new GrillaMultiProgramacion { GridData = hours };
            Assert.Equal(grid.CellColor.ToSKColor(), Paint(grid, 803, 543).GetPixel(251, 251));
            grid = new GrillaMultiProgramacion { GridData = hours, GridType = TypeGrid.DAY, IndexDay = 1 };
            Assert.Equal(grid.CellColor.ToSKColor(), Paint(grid, 803, 523).GetPixel(400, 231));
        }

        [Fact]
        public void Back_shows_the_menu_icon_of_the_page_it_returns_to()
        {
            string mail = User("clave1");
            With(phone =>
            {
                LogIn(phone, mail, "clave1");
                Wait(phone, "IconMenu");
                Do(phone, "tap IconMenu");
                Wait(phone, "Log out");
                Do(phone, "tap Log out");
                Wait(phone, "=== Sign in ===");
                // Back would first close the menu, which is still going away.
                Until(() => !phone.Screen.Contains("Log out"), "the menu stays");
                Do(phone, "back");
                Wait(phone, "=== Pair ===");
                Wait(phone, "IconMenu");
            });
        }

        [Fact]
        public void Uuid_converter_converts_the_edited_value_back()
        {
            Guid id = Guid.NewGuid();
            Assert.Equal(id, new ConvertUUID().ConvertBack(id.ToString(), typeof(Guid), null, CultureInfo.InvariantCulture));
        }
    }
}
