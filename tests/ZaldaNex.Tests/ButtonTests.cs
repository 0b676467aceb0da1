/*
 * Builds the app's canvas buttons and entries on the phone's main thread, lays them out, sends
 * them touches and samples painted pixels to check colours, widths and password masking. Each
 * phone test runs inside Started, and every call on a control goes through OnMain, which posts the
 * work to the main loop and blocks the test thread until it answers. At and Pixel turn fractions
 * of a control's size into pixel coordinates, so one sample point holds for any surface size.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZaldaNex.com.component;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The canvas buttons and entries, made, touched and painted on the main thread of a started
    /// phone; a canvas button is painted on a surface of 100 x 40 units at density 3.
    /// </summary>
    public class ButtonTests
    {
        /// <summary>
        /// The grey that both round buttons and the footer are expected to paint while disabled.
        /// </summary>
        static readonly SKColor Disabled = Color.FromHex("#999999").ToSKColor();

        /// <summary>
        /// The colour at (x, y), fractions of the button's size, of the button painted once.
        /// </summary>
        static SKColor At(SKCanvasView button, float x, float y)
        {
            // 300 x 120 pixels is the 100 x 40 unit button at density 3, so (0.5, 0.5) samples
            // pixel (150, 60), the centre, and (0.1, 0.5) samples (30, 60).
            return ControlTests.Paint(button, 300, 120).GetPixel((int)(300 * x), (int)(120 * y));
        }

        /// <summary>
        /// The colour at (x, y), fractions of the surface's size.
        /// </summary>
        static SKColor Pixel(SKSurface surface, SKImageInfo info, float x, float y)
        {
            // The surface is copied to a bitmap first, because pixels are read from the bitmap and
            // not from the surface.
            using (SKImage image = surface.Snapshot())
            using (SKBitmap bitmap = SKBitmap.FromImage(image))
            {
                return bitmap.GetPixel((int)(info.Width * x), (int)(info.Height * y));
            }
        }

        /// <summary>
        /// Runs the steps with a started phone, once its app has settled on the sign-up page, so
        /// that nothing of this start is left to run into the next.
        /// </summary>
        static void Started(Action steps)
        {
            With(phone =>
            {
                // Waiting for the sign-up page before the steps keeps the app's start-up work from
                // running during them.
                Wait(phone, "=== Sign up ===");
                steps();
            });
        }

        /// <summary>
        /// Runs work on the main loop and returns its value to the test thread; an exception thrown
        /// by work is stored in the task, so it comes back out on the test thread instead of being
        /// lost on the loop.
        /// </summary>
        static T OnMain<T>(Func<T> work)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            MainLoop.Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            // Without this ten-second limit, a main loop that never runs the work would block the
            // test forever on Result.
            Assert.True(done.Task.Wait(10000), "the main thread did not answer");
            return done.Task.Result;
        }

        [Fact]
        public void A_button_disabled_by_its_click_or_in_code_draws_the_disabled_colour()
        {
            Started(() =>
            {
                ButtonRound round = OnMain(() => new ButtonRound());
                ButtonRoundAnimated animated = OnMain(() => new ButtonRoundAnimated());
                // Each handler disables its own button from inside the click, which is the case
                // under test.
                round.OnClick += (s, e) => round.IsEnabled = false;
                animated.OnClick += (s, e) => animated.IsEnabled = false;
                foreach (SKCanvasView button in new SKCanvasView[] { round, animated })
                {
                    OnMain(() =>
                    {
                        button.Layout(new Rectangle(0, 0, 100, 40));
                        // (150, 60) is in pixels: the middle of the 300 x 120 pixels that 100 x 40
                        // units span at density 3.
                        button.SendTouch(SKTouchAction.Pressed, new SKPoint(150, 60));
                        // The release's return value only gives OnMain a result to hand back;
                        // press followed by release is what raises OnClick.
                        return button.SendTouch(SKTouchAction.Released, new SKPoint(150, 60));
                    });
                }
                // Leaves the buttons time to finish any redraw the click started before they are
                // sampled.
                Thread.Sleep(800);
                Assert.Equal(Disabled, OnMain(() => At(round, 0.5f, 0.5f)));
                Assert.Equal(Disabled, OnMain(() => At(animated, 0.5f, 0.5f)));

                ButtonFooter footer = OnMain(() => new ButtonFooter { IsEnabled = false });
                Assert.Equal(Disabled, OnMain(() => At(footer, 0.1f, 0.5f)));
                // The footer is enabled and repainted in one main-thread call, so the white is
                // read from the same point that was grey while it was disabled.
                Assert.Equal(SKColors.White, OnMain(() => { footer.IsEnabled = true; return At(footer, 0.1f, 0.5f); }));
            });
        }

        [Fact]
        public void A_caption_wider_than_the_button_widens_it_by_its_width_in_units()
        {
            float density = Android.App.Application.Context.Resources.DisplayMetrics.Density;
            // A width request of 20 units is narrower than the caption, so painting must raise it.
            ButtonRound round = new ButtonRound { Text = "Change the password", WidthRequest = 20 };
            ControlTests.Paint(round, 300, 120);
            // The caption is measured at FontSize times density, in pixels, then divided back to
            // units and given 10 units more; at density 3, a caption 300 pixels wide gives 100 +
            // 10 = 110.
            using (SKPaint paint = new SKPaint { TextSize = round.FontSize * density })
            {
                SKRect text = new SKRect();
                paint.MeasureText(round.Text, ref text);
                Assert.Equal(text.Width / density + 10, round.WidthRequest, 2);
            }
        }

        [Fact]
        public void Password_is_masked_again_when_the_touch_on_the_eye_is_cancelled()
        {
            Started(() =>
            {
                EntryRoundPassword password = OnMain(() => new EntryRoundPassword { Text = "secreto" });
                // The eye is the entry's first canvas child, and only the eye receives the
                // touches.
                SKCanvasView eye = password.Children.OfType<SKCanvasView>().First();
                OnMain(() =>
                {
                    password.Layout(new Rectangle(0, 0, 200, 40));
                    // The entry spans 600 x 120 pixels, so (590, 60) lies at its right edge,
                    // halfway down, where the eye is pressed.
                    return eye.SendTouch(SKTouchAction.Pressed, new SKPoint(590, 60));
                });
                // While the press lasts, the password is shown unmasked.
                Assert.False(OnMain(() => password.IsPassword));
                OnMain(() => eye.SendTouch(SKTouchAction.Cancelled, new SKPoint(590, 60)));
                Assert.True(OnMain(() => password.IsPassword));
            });
        }

        [Fact]
        public void IsError_set_through_SetValue_draws_the_error_colour()
        {
            Started(() =>
            {
                // Each control is paired with its own IsErrorProperty, so the flag is set through
                // SetValue and not through the CLR property.
                foreach ((Func<RelativeLayout> make, BindableProperty isError) in new (Func<RelativeLayout>, BindableProperty)[]
                {
                    (() => new EntryRoundButton(), EntryRoundButton.IsErrorProperty),
                    (() => new ReadRoundButton(), ReadRoundButton.IsErrorProperty),
                    (() => new EntryRoundPassword(), EntryRoundPassword.IsErrorProperty)
                })
                {
                    // TrySetResult keeps the first painted colour and ignores any later paint
                    // without throwing.
                    TaskCompletionSource<SKColor> fill = new TaskCompletionSource<SKColor>();
                    OnMain(() =>
                    {
                        RelativeLayout control = make();
                        SKCanvasView canvas = control.Children.OfType<SKCanvasView>().First();
                        // Samples 10% in from the left, halfway down the canvas.
                        canvas.PaintSurface += (s, e) => fill.TrySetResult(Pixel(e.Surface, e.Info, 0.1f, 0.5f));
                        canvas.Layout(new Rectangle(0, 0, 100, 40));
                        control.SetValue(isError, true);
                        return control;
                    });
                    Assert.True(fill.Task.Wait(10000), "no paint");
                    Assert.Equal(Color.FromHex("#990000").ToSKColor(), fill.Task.Result);
                }
            });
        }
    }
}
