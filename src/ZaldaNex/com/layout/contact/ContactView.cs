/*
 * Builds a contact page whose body is a header image above an empty label, with the page title
 * taken from a localization key.
 */
using ZaldaNex.com.component;
using ZaldaNex.com.style;
using static ZaldaNex.com.style.MediaApp;
using ZaldaNex.gq.localize;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.contact
{
    public class ContactView : ContentPageBase
    {
        private Image ImageHeader;

        public ContactView()
        {
            HeaderTitle = L10n.Traslate("contact.contactview.title");

            ImageHeader = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = Images.Header_ZaldaNex.Get(),
                Aspect = Aspect.AspectFill
            };

            // The header image is pinned to the top with Start while the label expands vertically,
            // so the label takes whatever height is left below the image.
            Children.Add(new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    ImageHeader,
                    new Label
                    {
                        Text = "",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    }
                }
            });
        }
    }
}
