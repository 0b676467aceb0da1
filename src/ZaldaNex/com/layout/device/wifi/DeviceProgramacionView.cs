/*
 * Shows the whole weekly Wi-Fi schedule grid and lets the user toggle slots, send them to the
 * device, or switch to the per-day page. Slot edits change the controller singleton's GridData in
 * place, and the grid is redrawn from it. That is the same array the day page edits and sends.
 * Sending runs in a background task: the footer is disabled first and re-enabled after the send,
 * whatever its result.
 */
using System;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.device.wifi
{
    public class DeviceProgramacionView : ContentPageBase
    {
        private GrillaMultiProgramacion g;
        private ButtonRound btnDayView;
        private ButtonRound btnDefault;
        private ButtonRound btnConfirm;

        /// <summary>
        /// Unlike the day page, the grid gets no GridType or IndexDay, so it keeps its own default
        /// layout. It fills the page, with no ScrollView around it.
        /// </summary>
        public DeviceProgramacionView()
        {
            HeaderTitle = L10n.Traslate("device.wifi.deviceprogramacionview.title");
            FooterIsVisible = true;

            btnDayView = new ButtonRound
            {
                VerticalOptions = LayoutOptions.Center,
                Text = L10n.Traslate("device.wifi.deviceprogramacionview.btndayview"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3
            };
            btnDayView.OnClick += BtnDayView_OnClick;
            btnDefault = new ButtonRound
            {
                VerticalOptions = LayoutOptions.Center,
                Text = L10n.Traslate("device.wifi.deviceprogramacionview.btndefault"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3
            };
            btnDefault.OnClick += BtnDefault_OnClick;
            btnConfirm = new ButtonRound
            {
                VerticalOptions = LayoutOptions.Center,
                Text = L10n.Traslate("device.wifi.deviceprogramacionview.btnconfirm"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3
            };
            btnConfirm.OnClick += BtnConfirm_OnClick;

            g = new GrillaMultiProgramacion
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CellColor = ModelData.GetFragranceColor()
            };
            g.OnClick += G_OnClick;

            Children.Add(g);
        }

        public override View CreateFooter()
        {
            return new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Spacing = App.Screen.ScreenWidthCol_1,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { btnDayView, btnDefault, btnConfirm }
            };
        }

        public override Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 0);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads the schedule each time the page appears, including when returning from a day
            // page.
            WiFiControlPanelController.Instance.CargarScheduleGridData();
        }
        /// <summary>
        /// Pushes the controller's GridData into the grid on the main thread, and reports any
        /// failure to App Center Crashes.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    g.GridData = WiFiControlPanelController.Instance.GridData;
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }

        /// <summary>
        /// Unlike the day page, this turns all three buttons back on without checking the Wi-Fi
        /// connection.
        /// </summary>
        void HabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = true;
                btnDefault.IsEnabled = true;
                btnDayView.IsEnabled = true;
            });
        }

        void DesHabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = false;
                btnDefault.IsEnabled = false;
                btnDayView.IsEnabled = false;
            });
        }

        /// <summary>
        /// Toggles the slot at row cell.Day and column cell.Hour / HOUR, an integer quotient, in
        /// the shared GridData. Reassigning the array then makes the grid redraw.
        /// </summary>
        void G_OnClick(CellInfo cell)
        {
            WiFiControlPanelController.Instance.GridData[cell.Day, cell.Hour / WiFiControlPanelController.HOUR] = !WiFiControlPanelController.Instance.GridData[cell.Day, cell.Hour / WiFiControlPanelController.HOUR];

            g.GridData = WiFiControlPanelController.Instance.GridData;
        }

        void BtnConfirm_OnClick(object sender, EventArgs e)
        {
            // This takes effect at once, while DesHabilitarBotones only queues its change on the
            // main thread. So a second tap before that queued work runs cannot start another send.
            btnConfirm.IsEnabled = false;

            DesHabilitarBotones();
            // Unlike the day page, the send starts without checking the connection. Buttons are
            // re-enabled on both success and failure; only success triggers RefreshData.
            Task.Factory.StartNew(async () =>
            {
                bool res = await WiFiControlPanelController.Instance.SendScheduleInterval(WiFiControlPanelController.Instance.GridData);
                if (res)
                    RefreshData();
                HabilitarBotones();
            });
        }

        void BtnDefault_OnClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Always opens the day page at index 0, the first entry of its Days array.
        /// </summary>
        void BtnDayView_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionDayView(0), true, true);
        }
    }
}
