/*
 * Builds the refill setup page. Its header title comes from a localization key, and its layout is
 * one vertical stack with the app header image on top and an empty label below that expands to
 * take the remaining height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZaldaNex.com.component;
using ZaldaNex.com.style;

namespace ZaldaNex.com.layout.setup
{
    public class SetupRefillView : ContentPageBase
    {
        private Image ImageHeader;

        public SetupRefillView()
        {
            this.HeaderTitle = gq.localize.L10n.Traslate("setup.setuprefillview.title");

            // AspectFill scales the image to cover its full width, cropping it as needed, and
            // Start pins it to the top of the stack.
            this.ImageHeader = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Header_ZaldaNex.Get(),
                Aspect = Aspect.AspectFill,
            };

            // ---- Layout principal ---- //

            this.Children.Add(new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    this.ImageHeader,

                    new Label
                    {
                        Text = "",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    },
                }
            });
        }
    }
}
