/*
 * Second Wi-Fi pairing step: the user picks a network name and enters its password, both prefilled
 * from ModelData. The constructor checks Wi-Fi, sets the status graphic to 0.5, starts a scan and
 * hides the hourglass. Tapping the SSID field opens a dialog listing the controller's scanned
 * networks. Tapping a row copies its SSID into the field, and pulling the list down scans again.
 * Continue saves both values to ModelData and opens step 3, while the hardware back button is
 * swallowed.
 */
using System;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using ZaldaNex.gq.wifi;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.pair.wifi
{
    public class Step2View : ContentPageBase
    {
        private PuffStatus puffStatus;
        private ButtonRound btnContinue;
        private EntryRoundButton txtSSID;
        private EntryRoundPassword txtPassword;

        public Step2View()
        {
            HeaderTitle = L10n.Traslate("pair.wifi.step2view.title");
            FooterIsVisible = false;

            btnContinue = new ButtonRound()
            {
                Text = L10n.Traslate("pair.wifi.step2view.btnconfirm"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3 * 3
            };
            btnContinue.OnClick += BtnContinue_OnClick;

            puffStatus = new PuffStatus()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                HeightRequest = App.Screen.ScreenWidthCol_6
            };

            // Prefilled from ModelData, so values saved by an earlier Continue reappear when a new
            // Step2View is built.
            txtSSID = new EntryRoundButton()
            {
                Text = model.ModelData.Emaprejamiento_WIFI_SSID,
                Style = StyleApp.EntryRoundButtonStyle,
                Margin = new Thickness(10, 0)
            };
            txtSSID.OnClick += TxtSSID_OnClick;

            txtPassword = new EntryRoundPassword()
            {
                Text = model.ModelData.Emaprejamiento_WIFI_PASSWORD,
                Style = StyleApp.EntryRoundPasswordStyle,
                Margin = new Thickness(10, 0),
                Placeholder = L10n.Traslate("pair.wifi.step2view.lblpassword")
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
                        Text = L10n.Traslate("pair.wifi.step2view.lblssid"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Style = StyleApp.NormalBoldTextStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    txtSSID,
                    txtPassword,
                    btnContinue
                }
            });

            controller.WifiPairController.Instance.CheckWifi();

            puffStatus.SetPorcentaje(0.5f);
            // The scan starts in the constructor, so results can already be in the controller's
            // Wifis list when the user opens the picker.
            controller.WifiPairController.Instance.ScanWifi();

            // Hides the busy indicator once the page and its controls have been built.
            NavigationPageComponent.Instance.HideHourglass();
        }

        private void TxtSSID_OnClick(object sender, EventArgs e)
        {
            ListView list;

            // A new ListView and dialog are built on every tap, and nothing is kept between
            // openings.
            list = new ListView()
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = StyleApp.TextColorEnabled,
                BackgroundColor = StyleApp.DialogBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each row shows only the SSID of its item, through a binding on that property
                    // name.
                    var label = new Label
                    {
                        Margin = new Thickness(0),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        Style = StyleApp.NormalLabelStyle,
                    };
                    label.SetBinding(Label.TextProperty, "SSID");

                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Margin = new Thickness(0),
                            Padding = new Thickness(10, 10, 10, 10),
                            Spacing = 0,
                            BackgroundColor = Color.Transparent,
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                label
                            }
                        }
                    };
                })
            };

            // The list uses the controller's Wifis collection directly. It shows entries from a
            // rescan only if that collection reports its changes.
            list.ItemsSource = controller.WifiPairController.Instance.Wifis;
            list.ItemTapped += (s, te) =>
            {
                // ItemTapped fires with the tapped row selected, so SelectedItem holds that
                // network. Every item must be a WifiItems, or the cast throws.
                txtSSID.Text = ((WifiItems)list.SelectedItem).SSID;

                // Removing all dialogs also closes this picker, which was opened as a custom
                // dialog.
                NavigationPageComponent.Instance.RemoveAllDialog();
            };
            list.Refreshing += (s, re) =>
            {
                // ScanWifi is not awaited, so the spinner is kept on for a fixed time rather than
                // until the scan ends.
                list.IsRefreshing = true;

                controller.WifiPairController.Instance.ScanWifi();

                Task.Factory.StartNew(async () =>
                {
                    // After 5000 ms the spinner is turned off, posted to the main thread where UI
                    // properties are changed.
                    await Task.Delay(5000);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        list.IsRefreshing = false;
                    });
                });
            };

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleApp.DialogBackgroundColor,
                Margin = new Thickness(20, NavigationPageComponent.Instance.HeaderLayout.Height, 20, 0),
                Opacity = 0.9,
                Children = {
                    new Label
                    {
                        Text = L10n.Traslate("pair.wifi.step2view.titlelist"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Style = StyleApp.NormalBoldTextStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    list

                }
            };

            // The layout is shown as a custom dialog, and choosing a row closes it again through
            // RemoveAllDialog.
            NavigationPageComponent.Instance.CreateCustomDialog(layout);
        }

        /// <summary>
        /// Thickness is a struct, so only this copy loses its bottom margin and the base value is
        /// unchanged.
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
            // Returning true consumes the hardware back press, so only Continue leaves this page.
            return true;
        }

        private void BtnContinue_OnClick(object sender, EventArgs e)
        {
            // Both values are stored before navigating, so a later Step2View starts with them
            // filled in.
            model.ModelData.Emaprejamiento_WIFI_SSID = txtSSID.Text;
            model.ModelData.Emaprejamiento_WIFI_PASSWORD = txtPassword.Text;

            // Neither field is checked here, so an empty SSID or password is passed on as typed.
            NavigationPageComponent.Instance.GotoNextPage(new Step3View());
        }
    }
}
