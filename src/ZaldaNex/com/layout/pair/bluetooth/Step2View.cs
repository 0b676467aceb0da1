/*
 * Second Bluetooth pairing step: shows an animated status graphic and a status text while a
 * pairing runs in the background. The constructor asks the controller to check Bluetooth. Each
 * appearance starts PairDevice on a worker task unless one is already running, which isPairing
 * tracks. Success clears the shared device list and opens device selection. Failure or an
 * exception returns to step 1 unless Cancel already did so. RefreshData turns the controller's
 * Estado into a localized status text. The hardware back button is swallowed.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.pair.bluetooth
{
    public class Step2View : ContentPageBase
    {
        private PuffStatus puffStatus;
        private Label lblStatus;
        private ButtonRound btnCancel;

        /// <summary>
        /// Set when a pairing starts and reset only on failure or an exception. After success it
        /// stays true, so a later appearance does not pair again.
        /// </summary>
        public bool isPairing { get; private set; }

        /// <summary>
        /// Set only by Cancel and never reset, so once cancelled this instance never returns to
        /// step 1 on its own.
        /// </summary>
        private bool isCancelled;

        public Step2View()
        {
            HeaderTitle = L10n.Traslate("pair.bluetooth.step2view.title");
            FooterIsVisible = false;

            puffStatus = new PuffStatus()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                HeightRequest = App.Screen.ScreenWidthCol_6
            };

            btnCancel = new ButtonRound()
            {
                Text = L10n.Traslate("pair.bluetooth.step2view.btncancel"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3 * 3
            };
            btnCancel.OnClick += BtnCancel_OnClick;

            lblStatus = new Label()
            {
                Text = "",
                Style = StyleApp.NormalLabelStyle,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            Children.Add(new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    puffStatus,
                    new Label()
                    {
                        Text = L10n.Traslate("pair.bluetooth.step2view.lblzaldanex"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Style = StyleApp.NormalBoldTextStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    lblStatus,
                    btnCancel
                }
            });

            // Runs once per page instance, before the page first appears.
            controller.BluetoothPairController.Instance.CheckBluetooth();
        }

        private void BtnCancel_OnClick(object sender, EventArgs e)
        {
            // The pairing is cancelled before leaving, so no background pairing outlives the page,
            // and its end does not go back to step 1 a second time.
            isCancelled = true;
            controller.BluetoothPairController.Instance.CancelPair();

            // A new Step1View instance is created each time rather than an earlier one being
            // reused.
            NavigationPageComponent.Instance.GotoPrevPage(new Step1View());
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                // Leaving the page resets the graphic to its not-paired state even while a pairing
                // is still running.
                puffStatus.State = "notpair";
            });
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // A pairing still running from an earlier appearance is not started again.
            bool running = isPairing;
            if (!isPairing)
            {
                isPairing = true;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                puffStatus.State = "animatepair";
            });

            // The early return comes after the animation restart, so coming back to a page with a
            // pairing still running animates again.
            if (running)
            {
                return;
            }

            // With an async lambda, StartNew finishes as soon as the lambda reaches its first
            // await. The pairing continues in the background, and the navigation below is not
            // posted to the main thread.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (await ZaldaNex.com.controller.BluetoothPairController.Instance.PairDevice())
                    {
                        // The shared device list is set to null before device selection opens, so
                        // the list held from before pairing is not kept.
                        model.ModelData.lstEquipos = null;
                        NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(-1), false, true);
                    }
                    else
                    {
                        isPairing = false;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is reported to App Center Crashes and then handled like a
                    // failed pairing.
                    Crashes.TrackError(ex);
                    isPairing = false;
                }

                // Runs after both the failure branch and the catch, so either way the user goes
                // back to step 1, unless Cancel already went there.
                if (!isPairing && !isCancelled)
                {
                    NavigationPageComponent.Instance.GotoPrevPage(new Step1View());
                }
            });
        }

        /// <summary>
        /// Thickness is a struct, so setting Bottom changes only this copy. The base margins are
        /// kept except for a bottom of zero.
        /// </summary>
        public override Thickness MarginWorkLayout()
        {
            Thickness margin;

            margin = base.MarginWorkLayout();

            margin.Bottom = 0;

            return margin;
        }

        public override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page is left only through
            // Cancel or the pairing result.
            return true;
        }

        public override void RefreshData()
        {
            base.RefreshData();

            Device.BeginInvokeOnMainThread(() =>
            {
                // Estado is converted to a byte to build the key; for example, a value of 3 gives
                // "pair.bluetooth.step2view.status.3".
                lblStatus.Text = L10n.Traslate(string.Format("pair.bluetooth.step2view.status.{0}", (byte)controller.BluetoothPairController.Instance.Estado));
            });
        }
    }
}
