/*
 * Shows a full-screen splash image with the header and footer hidden. A background task then waits
 * two seconds and hands control to SplashController.Initialize. The image and stack sizes come
 * from App.Screen, so App must have set it before this page is created.
 */
using ZaldaNex.com.component;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

using ZaldaNex.com.httpService;
using ZaldaNex.com.httpService.data;
using System.Net.Http;
using ZaldaNex.com.controller;

namespace ZaldaNex.com.layout.splash
{
    public class SplashView : ContentPageBase
    {
        private Image splashImage;

        public SplashView()
        {   
            this.HeaderIsVisible = false;
            this.FooterIsVisible = false;

            // The width request is 20 units wider than the screen, and AspectFill keeps the image
            // covering the whole area.
            this.splashImage = new Image
            {
                HeightRequest = App.Screen.ScreenHeight,
                MinimumHeightRequest = App.Screen.ScreenHeight,
                WidthRequest = App.Screen.ScreenWidth + 20,
                MinimumWidthRequest = App.Screen.ScreenWidth + 20,
                Aspect = Aspect.AspectFill,
                Source = MediaApp.Images.Image_splash.Get(),
            };

            this.Children.Add(new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HeightRequest = App.Screen.ScreenHeight,
                MinimumHeightRequest = App.Screen.ScreenHeight,
                WidthRequest = App.Screen.ScreenWidth,
                MinimumWidthRequest = App.Screen.ScreenWidth,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    this.splashImage,
                }
            });

            Task.Factory.StartNew(async () =>
            {
                // Reading ModelData runs its static constructor, which starts loading the stored
                // account while the splash delay runs.
                string Username = ModelData.UserName;

                // Holds off initialization for two seconds after the page is constructed.
                await Task.Delay(2000);

                SplashController.Instance.Initialize();
            });
        }

        public override Thickness MarginWorkLayout()
        {
            return new Thickness(0);
        }
    }
}
