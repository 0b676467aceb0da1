/*
 * Shows the selected user's email with buttons to change the email or the password. Each button
 * swaps itself for entry fields in place. Only one editor is open at a time: opening one calls the
 * other's VerBtn helper to bring back its button. Saving checks the input, either a non-empty
 * email or two non-empty matching passwords, then calls ProfileController and closes the editor.
 * Bad input outlines the fields in red with a stroke of 2. A close button, shown while an editor
 * is open, resets both editors and hides itself. RefreshData reloads the email label from
 * ModelData.UsuarioSeleccionado.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.profile
{
	public class ProfileView : ContentPageBase
	{
		private Image ImageProfile;

		private ButtonRound btnChangeEmail;
		private ButtonRound btnChangePassword;

		private Label lblEmail;
		/// <summary>
		/// Hidden email entry with a save icon. Its OnClick is the save action.
		/// </summary>
		private EntryRoundButton TxtEmail;

		/// <summary>
		/// The new password and its confirmation. They must match before a save is sent.
		/// </summary>
		private EntryRoundPassword TxtPassword;
		private EntryRoundPassword TxtRePassword;

		private ButtonRound btnSavePassword;
		/// <summary>
		/// Hidden until an editor opens, and hidden again by cancel or by a successful save.
		/// </summary>
		private ButtonCircle btnCancel;

		public ProfileView() : base() {
            HeaderTitle = L10n.Traslate("profile.profileview.title");

			ImageProfile = new Image() {
                Margin = new Thickness(0,30,0,5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = ZaldaNex.com.style.MediaApp.Images.Icon_My_Profile.Get(),
                Aspect = Aspect.AspectFit,
                WidthRequest = App.Screen.ScreenWidthCol_3,
                HeightRequest = App.Screen.ScreenWidthCol_3
            };

			// The text is taken once here. RefreshData keeps it current afterwards.
			lblEmail = new Label() {
                Margin = new Thickness(0,5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
				Text = model.ModelData.UsuarioSeleccionado.EMail,
                Style = StyleApp.NormalTextStyle
            };

			btnChangeEmail = new ButtonRound() {
                Margin = new Thickness(0,5),
                Text = L10n.Traslate("profile.profileview.btnchangeemail"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
				WidthRequest = App.Screen.ScreenWidthCol_8
            };
            btnChangeEmail.OnClick += BtnChangeEmail_OnClick;

            TxtEmail = new EntryRoundButton() {
                Margin = new Thickness(15,7),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = App.Screen.ScreenWidthCol_10,
                IconName = "fa-save",
                Text = model.ModelData.UsuarioSeleccionado.EMail,
                Style = StyleApp.EntryRoundIconStyle,
                IsVisible = false
            };
            TxtEmail.OnClick += SaveEmail_OnClick;

            btnCancel = new ButtonCircle() {
				Margin = new Thickness(5),
				ButtonType = TipoBoton.CLOSE,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.End,
                WidthRequest = App.Screen.ScreenWidthCol_2,
				HeightRequest = App.Screen.ScreenWidthCol_2,
				StrokeWidth = 1,
				IsVisible = false
			};
			btnCancel.OnClick += BtnCancel_OnClick;

            btnChangePassword = new ButtonRound() {
                Margin = new Thickness(0,5),
                Text = L10n.Traslate("profile.profileview.btnchangepassword"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_8
            };
            btnChangePassword.OnClick += BtnChangePassword_OnClick;

            TxtPassword = new EntryRoundPassword() {
                Margin = new Thickness(15,7),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = App.Screen.ScreenWidthCol_10,
                Text = "",
                Style = StyleApp.EntryRoundPasswordStyle,
                IsVisible = false
            };

            TxtRePassword = new EntryRoundPassword() {
                Margin = new Thickness(15,7),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = App.Screen.ScreenWidthCol_10,
                Text = "",
                Style = StyleApp.EntryRoundPasswordStyle,
                IsVisible = false
            };

            btnSavePassword = new ButtonRound() {
                Margin = new Thickness(10,5),
                Text = L10n.Traslate("profile.profileview.btnsavepassword"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                IsVisible = false
            };
            btnSavePassword.OnClick += BtnSavePassword_OnClick;

			Children.Add(
				new StackLayout() {
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					Spacing = 5,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					Children = {
						ImageProfile,
						lblEmail,
						btnChangeEmail,
						TxtEmail,
						btnChangePassword,
						TxtPassword,
						TxtRePassword,
						btnSavePassword
					}
				}
			);
			// A second stack, so the close button sits at the bottom, apart from the editors.
			Children.Add(
				new StackLayout() {
					VerticalOptions = LayoutOptions.EndAndExpand,
					Children = {
						btnCancel
					}
				}
			);
		}

		/// <summary>
		/// Resets both editors, whichever one was open. It sets strokes back to white with width 0,
		/// empties the texts, brings back both change buttons and hides all fields. The email text
		/// is refilled from the model the next time the email editor opens.
		/// </summary>
		private void BtnCancel_OnClick(object sender, EventArgs e)
		{
			TxtEmail.StrokeColor = new ColorState(Color.White);
			TxtEmail.StrokeWidth = 0;
			btnChangeEmail.IsVisible = true;
			TxtEmail.Text = "";
			TxtEmail.IsVisible = false;

			TxtPassword.StrokeColor = new ColorState(Color.White);
			TxtPassword.StrokeWidth = 0;
			TxtRePassword.StrokeColor = new ColorState(Color.White);
			TxtRePassword.StrokeWidth = 0;

			TxtPassword.Text = "";
			TxtRePassword.Text = "";

			btnChangePassword.IsVisible = true;
			TxtPassword.IsVisible = false;
			TxtRePassword.IsVisible = false;
			btnSavePassword.IsVisible = false;
			btnCancel.IsVisible = false;
		}

		private void BtnSavePassword_OnClick(object sender, EventArgs e)
		{
            Device.BeginInvokeOnMainThread(() =>
			{
			    // All three checks must pass. For example, "abc" and "abc" is sent. "abc" and
			    // "abd", or any empty field, only turns both fields red. The editor closes right
			    // after the call without reading any result. VerBtnPassword(true) hides the fields
			    // but leaves their text; the next open clears it.
			    if ((!string.IsNullOrEmpty(TxtPassword.Text)) && (!string.IsNullOrEmpty(TxtRePassword.Text)) && (TxtPassword.Text.Equals(TxtRePassword.Text))) {
			        ProfileController.Instance.ChangePassword(TxtPassword.Text);
			        TxtPassword.StrokeColor = new ColorState(Color.White);
			        TxtPassword.StrokeWidth = 0;
			        TxtRePassword.StrokeColor = new ColorState(Color.White);
			        TxtRePassword.StrokeWidth = 0;
			        VerBtnPassword(true);
			        btnCancel.IsVisible = false;
			    } else {
			        TxtPassword.StrokeColor = new ColorState(StyleApp.ColorRed);
			        TxtPassword.StrokeWidth = 2;
			        TxtRePassword.StrokeColor = new ColorState(StyleApp.ColorRed);
			        TxtRePassword.StrokeWidth = 2;
			    }
			});
		}

		private void SaveEmail_OnClick(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Only emptiness is checked here. Any non-empty text is passed to ChangeEmail.
				if ((!string.IsNullOrEmpty(TxtEmail.Text))) {
			        ProfileController.Instance.ChangeEmail(TxtEmail.Text);
			        TxtEmail.StrokeColor = new ColorState(Color.White);
			        TxtEmail.StrokeWidth = 0;
			        VerBtnEmail(true);
			        btnCancel.IsVisible = false;
				} else	{
			        TxtEmail.StrokeColor = new ColorState(StyleApp.ColorRed);
			        TxtEmail.StrokeWidth = 2;
			    }
			});
		}

		private void BtnChangePassword_OnClick(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				VerBtnPassword(false);

				// Closes the email editor if it is open, so only one editor shows at a time.
				if(!btnChangeEmail.IsVisible) {
					VerBtnEmail(true);
				}

				btnCancel.IsVisible = true;
			});
		}

		private void BtnChangeEmail_OnClick(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				VerBtnEmail(false);

				if(!btnChangePassword.IsVisible) {
					VerBtnPassword(true);
				}
				TxtEmail.Text = model.ModelData.UsuarioSeleccionado.EMail;

				btnCancel.IsVisible = true;
			});
		}

		public override void RefreshData()
		{
			base.RefreshData();
			Device.BeginInvokeOnMainThread(() =>
			{
				// Guards against a call that runs before the label has been assigned.
				if (lblEmail != null)
				{
					lblEmail.Text = model.ModelData.UsuarioSeleccionado.EMail;
				}
			});
		}

		/// <summary>
		/// When ver is true, the change button shows and the entry hides. When ver is false, the
		/// entry shows empty. The stroke is not touched here, so a red outline stays until cancel
		/// or a successful save resets it.
		/// </summary>
		private void VerBtnEmail(bool ver)
		{
		    btnChangeEmail.IsVisible = ver;
		    TxtEmail.IsVisible = !ver;

		    if (!ver) {
		        TxtEmail.Text = "";
		    }
		}

		/// <summary>
		/// Same swap for the password controls: both fields and the save button are the reverse of
		/// the change button. Opening clears both fields.
		/// </summary>
		private void VerBtnPassword(bool ver)
		{
			btnChangePassword.IsVisible = ver;
			TxtPassword.IsVisible = !ver;
			TxtRePassword.IsVisible = !ver;
			btnSavePassword.IsVisible = !ver;

			if (!ver)
			{
				TxtPassword.Text = "";
				TxtRePassword.Text = "";
			}
		}
	}
}
