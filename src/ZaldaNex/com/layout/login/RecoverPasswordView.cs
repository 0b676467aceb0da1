/*
 * Builds a page where the user enters an email to ask for a password reset, with the field
 * prefilled from the shared ModelData.UserName. Pressing recover shows the hourglass, copies the
 * typed text back into ModelData.UserName and passes it to LoginController. Errors reach the page
 * through shared state: RefreshData shows ModelData.MensajeError in the inherited LblError and
 * then clears it. Cancel goes back without saving the field.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.login
{
    public class RecoverPasswordView : ContentPageBase
    {
        private Image ImageHeader;
        private ButtonRound btnRecoverPassword;
        private ButtonRound btnCancel;
        private EntryRound txtEmail;


        public RecoverPasswordView()
        {
            MenuIsVisible = false;

            HeaderTitle = L10n.Traslate("login.recoverpasswordview.title");

            ImageHeader = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Header_ZaldaNex.Get(),
                Aspect = Aspect.AspectFill
            };

            btnRecoverPassword = new ButtonRound()
            {
                Text = L10n.Traslate("login.recoverpasswordview.btnrecoverpassword"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10)
            };
            btnRecoverPassword.OnClick += BtnRecoverPassword_OnClick;


            btnCancel = new ButtonRound()
            {
                Text = L10n.Traslate("button_cancelar"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10)
            };
            btnCancel.OnClick += BtnCancel_OnClick;

            // Prefilled from the shared user name, so a value kept from an earlier screen appears
            // here already typed.
            txtEmail = new EntryRound()
            {
                Text = ModelData.UserName,
                Style = StyleApp.EntryRoundStyle,
                Margin = new Thickness(10, 0)
            };

            // LblError comes from the base page and sits between the entry and the buttons, so an
            // error appears right under the field it concerns.
            this.Children.Add(new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    ImageHeader,
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        Spacing = 2,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Children =
                        {
                            new Label
                            {
                                Text = L10n.Traslate("login.recoverpasswordview.lblemail"),
                                Style = StyleApp.NormalLabelStyle,
                                HorizontalTextAlignment = TextAlignment.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            },
                            
                            txtEmail,

                            LblError,

                            btnRecoverPassword,

                            btnCancel
                        }
                    }
                }
            });
        }

        public override void RefreshData()
        {
            base.RefreshData();

            // The check runs on the calling thread, and the label is touched only inside the
            // action posted to the main thread.
            if (!string.IsNullOrEmpty(ModelData.MensajeError))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblError.Text = ModelData.MensajeError;
                    LblError.IsVisible = true;
                    // Cleared after it is shown, so the next RefreshData finds nothing and the
                    // same message is not shown twice.
                    ModelData.MensajeError = "";
                });
            }
        }

        private void BtnRecoverPassword_OnClick(object sender, EventArgs e)
        {
            // The hourglass is shown before the request starts, and this class never hides it.
            NavigationPageComponent.Instance.ShowHourglass();

            // Written back before the call, so the shared user name matches what was sent and
            // prefills the field next time.
            ModelData.UserName = txtEmail.Text;

            // No return value is used here.
            LoginController.Instance.RecoverPassword(ModelData.UserName);
        }

        private void BtnCancel_OnClick(object sender, EventArgs e)
        {
            // Leaves without writing the field to ModelData.UserName, so any edit to the email is
            // dropped.
            NavigationPageComponent.Instance.GoBack();
        }

    }
}
