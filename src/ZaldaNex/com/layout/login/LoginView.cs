/*
 * Builds the sign-in screen in code as a header image, a centred form with user and password
 * entries, a password-recovery link row and a sign-in button, then the inherited error label and a
 * sign-up row at the bottom. The entries are pre-filled from ModelData, and the handlers write the
 * typed values back into ModelData before acting, so the model carries the credentials between
 * views. Signing in hands them to LoginController, while the recovery and sign-up links push new
 * views through NavigationPageComponent. RefreshData shows a pending error message from ModelData
 * once and then clears it.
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
    /// <summary>
    /// Page with no side menu; all controls are created and wired in the constructor, and behaviour
    /// lives in the three click handlers plus RefreshData.
    /// </summary>
    public class LoginView : ContentPageBase
    {
        /// <summary>
        /// Kept as fields, not locals, because the handlers read the two entries after construction
        /// and the two link labels need gesture recognizers attached outside their initialisers.
        /// </summary>
        Image ImageHeader;
        ButtonRound btnSignIn;
        EntryRound txtUsuario;
        EntryRoundPassword txtPassword;
        Label lblForgotPassword;
        Label lblSignUp;
        
        public LoginView()
        {
            MenuIsVisible = false;
            HeaderTitle = L10n.Traslate("login.loginview.title");

            // Label has no click event of its own, so a tap recognizer stands in and forwards to
            // the same handler signature a button would use.
            var tapGestureRecognizerForgotPassword = new TapGestureRecognizer();
            tapGestureRecognizerForgotPassword.Tapped += (sender, e) =>
            {
                BtnForgoPassword_OnClick(sender, e);
            };
            lblForgotPassword = new Label()
            {
                Text = L10n.Traslate("login.loginview.lblrecoverypasswordlink"),
                Style = StyleApp.NormalLabelStyle,
                TextColor = StyleApp.LabelColorEnabledDark,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End

            };
            // Attached after construction because GestureRecognizers is a collection on the label
            // and cannot be filled in the object initialiser above as written.
            this.lblForgotPassword.GestureRecognizers.Add(tapGestureRecognizerForgotPassword);

            ImageHeader = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Header_ZaldaNex.Get(),
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0, 0, 0, 0),
            };

            
            // The button's width comes from a screen-derived value on App.Screen instead of a
            // fixed number, so it scales with the device.
            btnSignIn = new ButtonRound()
            {
                Text = L10n.Traslate("login.loginview.btnsignin"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10)

            };
            // ButtonRound exposes its own OnClick event, which is what triggers the sign-in flow.
            btnSignIn.OnClick += BtnSignIn_OnClick;

            var tapGestureRecognizerSignUp = new TapGestureRecognizer();
            tapGestureRecognizerSignUp.Tapped += (sender, e) =>
            {
                BtnSignUp_OnClick(sender, e);
            };
            lblSignUp = new Label()
            {
                Text = L10n.Traslate("login.signupview.btnsignup"),
                Style = StyleApp.NormalBoldTextStyle,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.End
            };
            this.lblSignUp.GestureRecognizers.Add(tapGestureRecognizerSignUp);

            // Initial text comes from ModelData, so values saved by an earlier handler, such as
            // after a failed login or a trip to the recovery view, reappear when this view is
            // built again.
            txtUsuario = new EntryRound()
            {
                Text = ModelData.UserName,
                Style = StyleApp.EntryRoundStyle,
                Margin = new Thickness(20, 0, 20, 10),
            };
            txtPassword= new EntryRoundPassword()
            {
                Text = ModelData.Password,
                Style = StyleApp.EntryRoundPasswordStyle,
                Margin = new Thickness(20, 0, 20, 10),
            };
            
            // Despite its name, this row ends up in the bottom stack of the page, holding a prompt
            // label followed by the tappable sign-up label.
            var elementosLeft = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0,20),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Style = StyleApp.NormalTextLightStyle,
                        Text = L10n.Traslate("login.signupview.lblnotmember"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.End,
                        HorizontalOptions = LayoutOptions.End

                    },
                    lblSignUp

                }
            };
            // This row is placed inside the form between the password entry and the sign-in
            // button: prompt text, the tappable recovery link, then a trailing label.
            var elementosRigth = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Style = StyleApp.NormalLabelStyle,
                        Text = L10n.Traslate("login.loginview.lblrecoverypassword"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.End,
                        HorizontalOptions = LayoutOptions.End

                    },
                    lblForgotPassword,
                    new Label()
                    {
                        Style = StyleApp.NormalLabelStyle,
                        Text = L10n.Traslate("?"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start
                    }

                }
            };

            // First page child: the header image on top, then the vertical form stack, both set to
            // StartAndExpand so they sit at the top.
            this.Children.Add(new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5,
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
                       Orientation = StackOrientation.Vertical,

                       Children =
                       {
                           new Label() {
                               Style = StyleApp.NormalLabelStyle,
                               Text = L10n.Traslate("login.loginview.lblemail"),
                               HorizontalTextAlignment = TextAlignment.Center,
                               HorizontalOptions = LayoutOptions.FillAndExpand
                           },
                           txtUsuario,
                           new Label() {
                               Style = StyleApp.NormalLabelStyle,
                               Text = L10n.Traslate("login.loginview.lblpassword"),
                               HorizontalTextAlignment = TextAlignment.Center,
                               HorizontalOptions = LayoutOptions.FillAndExpand
                           },
                           txtPassword,
                           elementosRigth,
                           btnSignIn,
                        }
                   },                   
                }
            });

            // The inherited error label goes between the form and the sign-up row; RefreshData
            // fills and shows it.
            this.Children.Add(LblError);
            // EndAndExpand pushes the sign-up row to the bottom of the page, below any free space.
            this.Children.Add(new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    elementosLeft
                }
            });


        }

        /// <summary>
        /// Runs the base refresh first, then checks ModelData for a pending error message.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();

            if (!string.IsNullOrEmpty(ModelData.MensajeError))
            {
                // The label change is marshalled to the UI thread because RefreshData may be
                // called from elsewhere, and the message is cleared inside the same callback so a
                // message is shown only once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblError.Text = ModelData.MensajeError;
                    LblError.IsVisible = true;
                    ModelData.MensajeError = "";
                });
            }
        }

        void BtnSignIn_OnClick(object sender, EventArgs e)
        {
            // The busy indicator is shown here but not hidden in this class; whatever reacts to
            // the login result has to dismiss it.
            NavigationPageComponent.Instance.ShowHourglass();
            // Both values are stored in ModelData first, so they survive a rebuild of this view
            // and are the exact values passed to the controller.
            ModelData.UserName = txtUsuario.Text;
            ModelData.Password= txtPassword.Text;
            LoginController.Instance.Login(ModelData.UserName, ModelData.Password, false);
        }
       

        void BtnForgoPassword_OnClick(object sender, EventArgs e)
        {
            // Only the user name is copied into ModelData before leaving; the password entry is
            // not saved on this path.
            ModelData.UserName = txtUsuario.Text;
            NavigationPageComponent.Instance.GotoNextPage(new RecoverPasswordView(), true,true);
        }

        void BtnSignUp_OnClick(object sender, EventArgs e)
        {
            // Unlike the other two handlers, nothing is copied into ModelData before moving to the
            // sign-up view.
            NavigationPageComponent.Instance.GotoNextPage(new SignUpView(), true,true);
        }

    }
}
