/*
 * A vertical StackLayout that serves as a page body. It carries flags and hooks for a host to read
 * and call: visibility of the header, menu, footer and low-battery notice, a title, an error
 * label, and refresh and lifecycle methods that do nothing unless overridden. The constructor
 * creates LblError hidden but does not add it to Children.
 */
using ZaldaNex.com.style;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class ContentPageBase : StackLayout
    {
        public bool LowBatIsVisible { get; set; }

        public bool HeaderIsVisible { get; set; } = true;

        public bool MenuIsVisible { get; set; } = true;

        public string HeaderTitle { get; set; }

        public bool FooterIsVisible { get; set; }

        public Label LblError { get; set; }

        public Color WorkLayoutBackgroundColor { get; set; } = StyleApp.WorkLayoutBackgroundColor;

        public ContentPageBase()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = StyleApp.WorkLayoutBackgroundColorWhite;

            Padding = new Thickness(0);
            // MarginWorkLayout is virtual and is called from this constructor. An override
            // therefore runs before the subclass constructor body and must not depend on fields
            // that body sets.
            Margin = MarginWorkLayout();
            Orientation = StackOrientation.Vertical;

            LblError = new Label
            {
                Style = StyleApp.ErrorLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
            };
        }

        public virtual Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 20);
        }

        public virtual bool OnBackButtonPressed()
        {
            return false;
        }


        public virtual View CreateFooter()
        {
            return null;
        }

        public virtual void RefreshData()
        {
        }

        public virtual void RefreshData(object data)
        {
        }

        public virtual void OnAppearing()
        {
        }

        public virtual void OnDisappearing()
        {
        }
    }
}
