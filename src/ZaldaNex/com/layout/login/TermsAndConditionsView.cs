/*
 * Shows the localized terms text in a scrolling area, with a back button below it and the side
 * menu hidden. The back button does not pop the navigation stack. It opens a new sign-up page, so
 * the user always ends up on sign-up, whatever page opened this one.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.login
{
    public class TermsAndConditionsView : ContentPageBase
    {
        private ButtonRound btnBack;
        private Label lblTerms;

        public TermsAndConditionsView()
        {
            MenuIsVisible = false;

            HeaderTitle = L10n.Traslate("login.termsandconditionsview.title");

            lblTerms = new Label()
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = L10n.Traslate("login.termsandconditionsview.terms"),
                Style = StyleApp.NormalLabelStyleLigth,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            btnBack = new ButtonRound()
            {
                Text = L10n.Traslate("login.termsandconditionsview.btnback"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10)
            };
            btnBack.OnClick += BtnBack_OnClick;

            // Only the terms label scrolls. The back button is added as a separate child after the
            // ScrollView, so it stays outside the scrolled content.
            this.Children.Add(new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        lblTerms
                    }
                }
            });
            this.Children.Add(btnBack);
        }

        private void BtnBack_OnClick(object sender, EventArgs e)
        {
            // A fresh SignUpView is created, so this step does not bring back values typed into an
            // earlier sign-up page.
            NavigationPageComponent.Instance.GotoNextPage(new SignUpView());
        }
    }
}
