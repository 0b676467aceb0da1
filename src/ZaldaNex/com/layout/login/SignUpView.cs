/*
 * Builds a sign-up page with a header image, an email field, two password fields, a sign-up
 * button, a link back to the login page and a link to the terms and conditions. When the sign-up
 * button is pressed, the input is checked on the device. Valid input is packed into a
 * GQ_UsuarioDto and passed to LoginController.Instance.SignUp. Invalid input instead outlines each
 * failing field in red. RefreshData shows any error text left in the shared ModelData.MensajeError
 * in the inherited LblError label, then clears it.
 */
namespace ZaldaNex.com.layout.login
{
    using System;
    using Xamarin.Forms;
    using ZaldaNex.com.component;
    using ZaldaNex.com.controller;
    using ZaldaNex.com.dto;
    using ZaldaNex.com.style;
    using ZaldaNex.com.utils;
    using ZaldaNex.gq.localize;
    using ZaldaNex.com.model;

    /// <summary>
    /// Pantalla de creacion de usuarios
    /// </summary>
    /// <seealso cref="ZaldaNex.com.component.ContentPageBase" />
    public class SignUpView : ContentPageBase
    {
        /// <summary>
        /// The image header
        /// </summary>
        private Image ImageHeader;

        /// <summary>
        /// The BTN sign up
        /// </summary>
        private ButtonRound btnSignUp;

        /// <summary>
        /// The LBL sign in
        /// </summary>
        private Label lblSignIn;

        /// <summary>
        /// The TXT email
        /// </summary>
        private EntryRound txtEmail;

        /// <summary>
        /// The TXT password
        /// </summary>
        private EntryRound txtPassword;

        /// <summary>
        /// The TXT password verify
        /// </summary>
        private EntryRound txtPasswordVerify;

        public SignUpView()
        {
            // The page hides the menu and sets a translated title, and all visible texts come from
            // L10n keys under login.signupview.
            this.MenuIsVisible = false;
            this.HeaderTitle = L10n.Traslate("login.signupview.title");
            this.ImageHeader = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = style.MediaApp.Images.Header_ZaldaNex.Get(),
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0, 0, 0, 0),
            };

            this.btnSignUp = new ButtonRound
            {
                Text = L10n.Traslate("login.signupview.btnsignup"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
            };
            // The round button raises its own OnClick event, which is wired straight to the
            // validation and submit handler below.
            this.btnSignUp.OnClick += BtnSignUp_OnClick;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The tap handler only forwards to BtnSignIn_OnClick, so tapping the sign-in label
            // behaves like a button that opens LoginView.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                this.BtnSignIn_OnClick(s, e);
            };
            this.lblSignIn = new Label
            {
                Text = L10n.Traslate("login.signupview.btnsignin"),
                Style = StyleApp.NormalBoldTextStyle,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End,
            };
            this.lblSignIn.GestureRecognizers.Add(tapGestureRecognizer);

            // The terms text is built from two spans, a plain lead-in and a bold link part. The
            // gesture recognizer is attached to the whole label, so a tap on either span opens the
            // terms page.
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span
            {
                Text = L10n.Traslate("login.signupview.lbltc")
            });
            formattedString.Spans.Add(new Span
            {
                Text = L10n.Traslate("login.signupview.btnlbltc"),
                FontAttributes = FontAttributes.Bold,
            });
            var lblusetc = new Label
            {
                Style = StyleApp.NormalLabelStyleLigth,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0),
                FormattedText = formattedString
            };
            var tapGestureRecognizertc = new TapGestureRecognizer();
            tapGestureRecognizertc.Tapped += (s, e) =>
			{
				// A new TermsAndConditionsView is created on every tap rather than reused.
				NavigationPageComponent.Instance.GotoNextPage(new TermsAndConditionsView(), true, true);
			};
            lblusetc.GestureRecognizers.Add(tapGestureRecognizertc);
            
            // Both password entries set IsPassword so their text is masked. The email entry uses
            // the same style and margins but does not mask its text.
            this.txtEmail = new EntryRound
            {
                Style = StyleApp.EntryRoundStyle,
                Margin = new Thickness(20, 0, 20, 10)
            };
            this.txtPassword = new EntryRound
            {
                IsPassword = true,
                Style = StyleApp.EntryRoundStyle,
                Margin = new Thickness(20, 0, 20, 10)
            };
            this.txtPasswordVerify = new EntryRound
            {
                IsPassword = true,
                Style = StyleApp.EntryRoundStyle,
                Margin = new Thickness(20, 0, 20, 10)
            };
            // This horizontal row pairs the static already-a-member label with the tappable
            // sign-in label, so the two read as one line.
            var stackBtn = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 20),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
               {
                  new Label { Text = L10n.Traslate("login.signupview.lblalreadymember"), VerticalTextAlignment = TextAlignment.Center, Style = StyleApp.NormalTextStyle, HorizontalTextAlignment = TextAlignment.End, HorizontalOptions = LayoutOptions.End },
                  this.lblSignIn,
               },
            };

            // Only the header and form are inside the ScrollView. The error label, sign-in row and
            // terms label are added after it as separate children of the page, below the scrolled
            // content.
            this.Children.Add(new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Spacing = 2,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        this.ImageHeader,
                        new Label { Text = L10n.Traslate("login.signupview.lblemail"),HorizontalTextAlignment = TextAlignment.Center, Style = StyleApp.NormalLabelStyle, HorizontalOptions = LayoutOptions.FillAndExpand },
                        this.txtEmail,
                        new Label { Text = L10n.Traslate("login.signupview.lblpassword"), HorizontalTextAlignment = TextAlignment.Center, Style = StyleApp.NormalLabelStyle , HorizontalOptions = LayoutOptions.FillAndExpand },
                        this.txtPassword,
                        new Label { Text = L10n.Traslate("login.signupview.lblconfirmpasssword"), HorizontalTextAlignment = TextAlignment.Center, Style = StyleApp.NormalLabelStyle , HorizontalOptions = LayoutOptions.FillAndExpand },
                        this.txtPasswordVerify,
                        this.btnSignUp,
                        
                    },
               },
            });
            // LblError is inherited from ContentPageBase. It is placed here so that RefreshData
            // can fill it and make it visible.
            this.Children.Add(this.LblError);
            this.Children.Add(stackBtn);
            this.Children.Add(lblusetc);
        }

        /// <summary>
        /// Refreshes the data.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();

            // ModelData.MensajeError acts as a one-shot message. It is copied to LblError and then
            // set to an empty string, so a later refresh does not show it again.
            if (!string.IsNullOrEmpty(ModelData.MensajeError))
            {
                // The label update and the clearing of the message are both marshalled to the UI
                // thread, because RefreshData may be called from elsewhere.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.LblError.Text = ModelData.MensajeError;
                    this.LblError.IsVisible = true;
                    ModelData.MensajeError = "";
                });
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnSignIn control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnSignIn_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new LoginView(), true, true);
        }

        /// <summary>
        /// Handles the Click event of the BtnSignUp control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnSignUp_OnClick(object sender, EventArgs e)
        {
            // The hourglass is shown before validation. On the valid path the method returns right
            // after SignUp, so the HideHourglass call at the end runs only when validation fails.
            NavigationPageComponent.Instance.ShowHourglass();

            // All five conditions must hold. The email must be non-empty and pass
            // Utils.IsValidEmail, both passwords must be non-empty, and the two passwords must be
            // equal as ordinal strings. For example, "Abc" and "abc" differ and fail the check.
            if (!string.IsNullOrEmpty(this.txtEmail.Text) && Utils.IsValidEmail(this.txtEmail.Text) && !string.IsNullOrEmpty(this.txtPassword.Text) && !string.IsNullOrEmpty(this.txtPasswordVerify.Text) && this.txtPassword.Text == this.txtPasswordVerify.Text)
            {
                // The email is used both as EMail and as NombreUsuario. First and last name are
                // sent empty, and both password copies are included.
                var guMail = new GQ_UsuarioDto
                {
                    Apellido = string.Empty,
                    EMail = this.txtEmail.Text,
                    Nombre = string.Empty,
                    NombreUsuario = this.txtEmail.Text,
                    Password = this.txtPassword.Text,
                    PasswordChequed = this.txtPasswordVerify.Text,
            };

                LoginController.Instance.SignUp(guMail);
                return;
            }
            else
            {
                // This calls the base class refresh directly, not the override above, so the
                // MensajeError handling in this class is skipped on the failure path.
                base.RefreshData();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Every field is first reset to a white, zero-width outline, so a field fixed
                    // since the last attempt loses its red border before the checks below run.
                    this.txtEmail.StrokeColor = new ColorState(Color.White);
                    this.txtEmail.StrokeWidth = 0;
                    this.txtPassword.StrokeColor = new ColorState(Color.White);
                    this.txtPassword.StrokeWidth = 0;
                    this.txtPasswordVerify.StrokeColor = new ColorState(Color.White);
                    this.txtPasswordVerify.StrokeWidth = 0;

                    // The email is flagged when it is empty or rejected by Utils.IsValidEmail,
                    // which is the same pair of conditions used in the combined check above.
                    if (string.IsNullOrEmpty(this.txtEmail.Text) || !Utils.IsValidEmail(this.txtEmail.Text))
                    {
                        this.txtEmail.StrokeColor = new ColorState(StyleApp.ColorRed);
                        this.txtEmail.StrokeWidth = 2;
                    }

                    // The first password is flagged only when it is empty. A mismatch is shown on
                    // the confirmation field instead.
                    if (string.IsNullOrEmpty(this.txtPassword.Text))
                    {
                        this.txtPassword.StrokeColor = new ColorState(StyleApp.ColorRed);
                        this.txtPassword.StrokeWidth = 2;
                    }

                    if (string.IsNullOrEmpty(this.txtPasswordVerify.Text) || this.txtPassword.Text != this.txtPasswordVerify.Text)
                    {
                        this.txtPasswordVerify.StrokeColor = new ColorState(StyleApp.ColorRed);
                        this.txtPasswordVerify.StrokeWidth = 2;
                    }
                });
            }

            // This is reached only after the failure branch has queued its outline updates, which
            // may run on the UI thread after the hourglass is hidden.
            NavigationPageComponent.Instance.HideHourglass();
        }
    }
}
