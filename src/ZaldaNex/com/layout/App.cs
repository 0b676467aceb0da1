/*
 * Starts the app. It stores the device metrics in the static Screen first, because SplashView
 * reads App.Screen while it is being built. It then registers the Font Awesome glyphs, sets the
 * locale and shows a navigation page whose first page is the splash.
 */
using ZaldaNex.com.component;
using ZaldaNex.com.layout.splash;
using ZaldaNex.gq.localize;
using SkiaSharp.Extended.Iconify;
using Xamarin.Forms;

namespace ZaldaNex.com.layout
{
    class App : Application
    {
        /// <summary>
        /// Every page reads this, and it is only set here, so it stays null until an App has been
        /// constructed.
        /// </summary>
        public static DisplayMetrics Screen { get; private set; }

        public const string AppName = "com.gq.zaldanex";

        public App(DisplayMetrics DisplayMetrics)
        {
            /* Carga la pantalla ajustada a los valores del equipo */
            App.Screen = DisplayMetrics;

            /* carga librerias */
            SkiaSharp.Extended.Iconify.SKTextRunLookupExtensions.AddFontAwesome(SKTextRunLookup.Instance);

            L10n.SetLocale();

            NavigationPageComponent MainNavigation = new NavigationPageComponent();
            MainNavigation.GotoNextPage(new SplashView(), false, false);

            MainPage = MainNavigation;
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
