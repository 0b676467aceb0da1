/*
 * Shows the schedule for the whole week as an editable grid, with footer buttons to send it,
 * restore a default, or switch to the single-day page. Building the page first asks the controller
 * to read the interval tables over Bluetooth; on appearing it loads GridData, and RefreshData
 * copies that shared array into the grid. Cell taps toggle slots in the controller's GridData,
 * which Confirm later sends to the device from a background task.
 */
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.device.bluetooth
{
    public class DeviceProgramacionView : ContentPageBase
    {
        /// <summary>
        /// Week grid; no GridType or IndexDay is set on it here, unlike on the day page.
        /// </summary>
        GrillaMultiProgramacion g;
        ButtonRound btnDayView;
        ButtonRound btnDefault;
        ButtonRound btnConfirm;
        public DeviceProgramacionView()
        {
            // Requested before any control exists, so the read starts as soon as the page is
            // constructed.
            BluetoothControlPanelController.Instance.BluetoothSendLeerTablasIntervalos();

            HeaderTitle = L10n.Traslate("device.bluetooth.deviceprogramacionview.title");
            FooterIsVisible = true;

            btnDayView = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btndayview"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
            btnDayView.OnClick += BtnDayView_OnClick;
            btnDefault = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btndefault"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
            btnDefault.OnClick += BtnDefault_OnClick;
            btnConfirm = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btnconfirm"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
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
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = App.Screen.ScreenWidthCol_1,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    btnDayView,
                    btnDefault,
                    btnConfirm,
                }
            };
        }

        public override Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 0);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            BluetoothControlPanelController.Instance.CargarScheduleGridData();
        }

        /// <summary>
        /// Runs the grid update on the main thread because the Confirm task calls it off the UI
        /// thread; errors are sent to App Center Crashes.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    this.g.GridData = BluetoothControlPanelController.Instance.GridData;

                }
                catch (Exception e) { Microsoft.AppCenter.Crashes.Crashes.TrackError(e); }
            });
        }



        /// <summary>
        /// This overload ignores its argument and shows the same dialog used when Bluetooth is
        /// disconnected.
        /// </summary>
        public override void RefreshData(object data)
        {
            NavigationPageComponent.Instance.ShowDialog4F(r => { });
        }

        /// <summary>
        /// Enables each button only while Bluetooth is connected; unlike the day page, this does
        /// not touch the hourglass.
        /// </summary>
        private void HabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                btnDefault.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                btnDayView.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
            });
        }

        /// <summary>
        /// Disables the buttons on the main thread without showing the hourglass.
        /// </summary>
        private void DesHabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = false;
                btnDefault.IsEnabled = false;
                btnDayView.IsEnabled = false;
            });
        }

        /// <summary>
        /// Flips one slot of the shared GridData, using the cell's day as the row and its hour
        /// divided by HOUR as the column, then hands the array back to the grid; nothing is sent
        /// until Confirm.
        /// </summary>
        private void G_OnClick(CellInfo cell)
        {
            BluetoothControlPanelController.Instance.GridData[cell.Day, cell.Hour / BluetoothControlPanelController.HOUR] = !BluetoothControlPanelController.Instance.GridData[cell.Day, cell.Hour / BluetoothControlPanelController.HOUR];
            g.GridData = BluetoothControlPanelController.Instance.GridData;
        }

        /// <summary>
        /// Sends the full grid on a background task when connected, refreshing only on success and
        /// re-enabling the buttons in either case; otherwise shows the disconnected dialog.
        /// </summary>
        private void BtnConfirm_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                DesHabilitarBotones();
                Task.Factory.StartNew(async () =>
                {
                    if (await BluetoothControlPanelController.Instance.SendScheduleInterval(BluetoothControlPanelController.Instance.GridData, true))
                    {
                        RefreshData();
                    }
                    HabilitarBotones();
                });
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r => { });
            }
        }

        /// <summary>
        /// Awaited on the UI thread with the hourglass shown around it; this version calls
        /// SetDefaultSchedule with no argument, leaves the buttons enabled and does not call
        /// RefreshData afterwards.
        /// </summary>
        private async void BtnDefault_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                NavigationPageComponent.Instance.ShowHourglass();
                await BluetoothControlPanelController.Instance.SetDefaultSchedule();
                NavigationPageComponent.Instance.HideHourglass();
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r => { });
            }
        }

        /// <summary>
        /// Opens the day page at day 0 when connected; the new page builds its own buttons and grid
        /// over the same controller data.
        /// </summary>
        private void BtnDayView_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionDayView(0), animation: true);
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r => { });
            }
        }
    }
}
