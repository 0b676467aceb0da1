/*
 * Runs the first pairing screen: it scans for Bluetooth devices each time the page appears, and it
 * enables the connect button only when the scan ends with ScanState.OK. The constructor builds a
 * status animation, two labels and the button, then asks the controller to check Bluetooth.
 * OnAppearing calls CheckearDispositivos, which runs the scan on a background task and polls it
 * every two seconds. The IsBluetooth flag set by that scan decides whether a click looks at the
 * found devices at all. Leaving the page puts the animation back to "notpair".
 */
using System;
using System.Collections.Generic;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.layout.pair.bluetooth;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Plugin.BluetoothLE;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.pair
{
	public class Step1View : ContentPageBase
	{
		/// <summary>
		/// Reset to false at the start of each scan and set to true only when a scan ends with
		/// ScanState.OK. While it is false, the click handler does nothing but toggle the button.
		/// </summary>
		public bool IsBluetooth { get; private set; }

		private PuffStatus puffStatus;
		private ButtonRound btnContinue;

		public Step1View()
		{
		    HeaderTitle = L10n.Traslate("pair.step1view.title");
		    FooterIsVisible = false;

            puffStatus = new PuffStatus
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                HeightRequest = App.Screen.ScreenWidthCol_6
            };
            // This is the idle look. CheckearDispositivos switches it to "animatepair" while a
            // scan runs.
            puffStatus.State = "notpair";

		    btnContinue = new ButtonRound() {
				Text = L10n.Traslate("pair.step1view.btnconnect"),
				Style = StyleApp.ButtonRoundStyle,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = App.Screen.ScreenWidthCol_9,
			};
			btnContinue.OnClick += BtnContinue_OnClick;

			Children.Add (
				new StackLayout {
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					Spacing = 5,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Children = {
						puffStatus,
					    new Label() {
							Text = L10n.Traslate("pair.step1view.lblzaldanex"),
							HorizontalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Style = StyleApp.NormalBoldTextStyle
						},
						new Label() {
							Text = L10n.Traslate("pair.step1view.lblnoconectedyet"),
							HorizontalTextAlignment = TextAlignment.Center,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Style = StyleApp.NormalLabelStyleLigth
						},
					    btnContinue
					}
				}
			);

            BluetoothPairController.Instance.CheckBluetooth();
		}

		/// <summary>
		/// Branches on how many devices the controller holds. Exactly one goes straight to
		/// Step2View. More than one hides the hourglass and shows ShowDialog4L, and none shows
		/// ShowDialog4F, both with a null callback. Every branch, including IsBluetooth being
		/// false, ends by enabling the button again.
		/// </summary>
		private async void BtnContinue_OnClick(object sender, EventArgs e)
		{
		    btnContinue.IsEnabled = false;

			if (IsBluetooth) {
        	    List<IScanResult> devices = BluetoothPairController.Instance.Devices;
        	    if (devices.Count == 1) {
        	        NavigationPageComponent.Instance.GotoNextPage(new Step2View(), false, true);
        	    } else if (devices.Count > 1) {
        	        NavigationPageComponent.Instance.HideHourglass();
        	        NavigationPageComponent.Instance.ShowDialog4L(null);
        	    } else {
        	        NavigationPageComponent.Instance.HideHourglass();
        	        NavigationPageComponent.Instance.ShowDialog4F(null);
        	    }
        	}

		    btnContinue.IsEnabled = true;
		}

		public override Thickness MarginWorkLayout()
		{
		    Thickness result = base.MarginWorkLayout();
		    // Keeps the base margins but sets the bottom one to zero; the footer is hidden on this
		    // page.
		    result.Bottom = 0;
		    return result;
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			// Resets the animation on the main thread, because a background scan may still touch
			// the same control.
			Device.BeginInvokeOnMainThread(() =>
			{
		        puffStatus.State = "notpair";
			});
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			CheckearDispositivos();
		}

	     public void CheckearDispositivos()
	     {
			// Resets IsBluetooth, disables the button and starts the animation on the main thread
			// before the background scan starts. The button therefore cannot act on the result of
			// an older scan.
			Device.BeginInvokeOnMainThread(() =>
			{
		        IsBluetooth = false;
		         bool IsCancelTask = false;
		        btnContinue.IsEnabled = false;
		        puffStatus.State = "animatepair";

		        System.Threading.Tasks.Task.Factory.StartNew(async () => {
		            var taskScan = BluetoothPairController.Instance.FindDevices();
		            // Polls every 2000 ms instead of awaiting the scan, so it can see that the
		            // user has left the page. If this page is no longer
		            // NavigationPageComponent.Current, the loop stops and no result, dialog or
		            // reset follows. Nothing here cancels the scan itself.
		            while (!taskScan.IsCompleted) {
		                await System.Threading.Tasks.Task.Delay(2000);

		                if (NavigationPageComponent.Current != this) {
		                    IsCancelTask = true;
		                    break;
		                }
		            }

		            if (!IsCancelTask) {
		                // Result is read only after the loop has seen the task complete.
		                if (taskScan.Result.ScanState == BluetoothPairController.ScanState.OK) {
		                    IsBluetooth = true;
							Device.BeginInvokeOnMainThread(() => {
							    btnContinue.IsEnabled = true;
							});
		                } else {
					        // ScanState.None shows ShowDialog4F and any other non-OK state shows
					        // ShowDialog4L. Each dialog's callback runs CheckearDispositivos
					        // again, starting a fresh scan.
					        if (taskScan.Result.ScanState == BluetoothPairController.ScanState.None) {
					            NavigationPageComponent.Instance.ShowDialog4F(delegate(object r) {
					                CheckearDispositivos();
					            });
					        } else {
					            NavigationPageComponent.Instance.ShowDialog4L(delegate(object r) {
					                CheckearDispositivos();
					            });
					        }
		                }

				        // Runs for every outcome that was not abandoned. After a non-OK scan the
				        // button stays disabled, because only the OK branch enables it.
				        Device.BeginInvokeOnMainThread(() => {
					        puffStatus.State = "notpair";
					        NavigationPageComponent.Instance.HideHourglass();
						});
		            }
		        });
			});
		 }

		public override void RefreshData()
		{
		    base.RefreshData();
		}

	}
}
