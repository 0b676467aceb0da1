/*
 * Runs the Wi-Fi pairing screen, which starts one pairing attempt on a background task when the
 * page appears. On success it clears ModelData.lstEquipos and moves to DeviceSelectionView. A
 * failed or throwing attempt returns to Step2View unless the user has already cancelled. The
 * cancel button marks the page cancelled, asks the controller to cancel and goes back itself.
 * isPairing keeps a later appearance from starting a second attempt, and the hardware back button
 * is swallowed. RefreshData shows a localized status text keyed by the controller's numeric state.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.pair.wifi
{
	public class Step3View : ContentPageBase
	{
		private PuffStatus puffStatus;
		private Label lblStatus;
		private ButtonRound btnCancel;

		/// <summary>
		/// Becomes true when an attempt starts and false only when it fails or throws. It stays
		/// true after a success, so no attempt is started again on this page instance.
		/// </summary>
		public bool isPairing { get; private set; }

		/// <summary>
		/// Only ever set to true here, so once the user cancels, the background task never
		/// navigates back on its own.
		/// </summary>
		private bool isCancelled;

		public Step3View()
		{
		    HeaderTitle = L10n.Traslate("pair.wifi.step3view.title");
		    FooterIsVisible = false;

            puffStatus = new PuffStatus
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                HeightRequest = App.Screen.ScreenWidthCol_6
            };

            btnCancel = new ButtonRound() {
                Text = L10n.Traslate("pair.wifi.step3view.btncancel"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3 * 3,
            };
		    btnCancel.OnClick += BtnCancel_OnClick;

		    lblStatus = new Label() {
		        Text = "",
		        Style = StyleApp.NormalLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
		        HorizontalOptions = LayoutOptions.FillAndExpand
		    };

			Children.Add(
				new StackLayout {
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					Spacing = 5,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Children = {
						puffStatus,
					    new Label() {
							Text = L10n.Traslate("pair.wifi.step3view.lblzaldanex"),
							HorizontalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Style = StyleApp.NormalBoldTextStyle
						},
					    lblStatus,
					    btnCancel
					}
				}
			);

		    WifiPairController.Instance.CheckWifi();                        
		}

		private void BtnCancel_OnClick(object sender, EventArgs e)
		{
            // The pairing's end then does not go back to Step2View a second time.
            isCancelled = true;
            WifiPairController.Instance.CancelPair();
		    NavigationPageComponent.Instance.GotoPrevPage(new Step2View());
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			Device.BeginInvokeOnMainThread(() =>
			{
		        puffStatus.State = "notpair";
			});
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

		    // A pairing still running from an earlier appearance is not started again.
		    bool running = isPairing;
		    if (!isPairing) {
		        isPairing = true;
            }

			// The animation restarts on every appearance, even while an attempt is still running,
			// because OnDisappearing sets it back to "notpair".
			Device.BeginInvokeOnMainThread(() => {
		        puffStatus.State = "animatepair";
			});

		    if (running) {
		        return;
		    }

            System.Threading.Tasks.Task.Factory.StartNew(async () => {
                try
                {
                    if (await WifiPairController.Instance.PairDevice()) {
                        // The list is cleared before DeviceSelectionView is opened with -1.
                        ModelData.lstEquipos = null;
                        NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(-1), false, true);
                    } else {
                        isPairing = false;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is reported to App Center and then handled like a failed
                    // attempt.
                    Crashes.TrackError(ex);
                    isPairing = false;
                }
                
                // After a success isPairing is still true, so nothing happens here. After a
                // failure the task goes back to Step2View, unless BtnCancel_OnClick already did.
                if (!isPairing && !isCancelled) {
                    NavigationPageComponent.Instance.GotoPrevPage(new Step2View());
                }
            });

		}

		public override Thickness MarginWorkLayout()
		{
		    Thickness result = base.MarginWorkLayout();
		    result.Bottom = 0;
		    return result;
		}

		/// <summary>
		/// Returning true consumes the back press, so the page is left only through cancel or a
		/// finished attempt.
		/// </summary>
		public override bool OnBackButtonPressed() {
		    return true;
		}

		public override void RefreshData()
		{
		    base.RefreshData();
			Device.BeginInvokeOnMainThread(() => {
				// The state is cast to byte and put into the key. For example, a state value of 3
				// gives "pair.wifi.step3view.status.3".
				lblStatus.Text = L10n.Traslate(string.Format("pair.wifi.step3view.status.{0}", (byte)WifiPairController.Instance.Estado));
			});
		}
	}
}
