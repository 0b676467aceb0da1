/*
 * Shows and edits one weekday of a device's on/off schedule as a grid, with arrows and swipes that
 * move to the neighbouring day and footer buttons that send the schedule, restore a default, or
 * open the week page. Cell taps toggle slots directly in the controller's shared GridData, and the
 * same array is what Confirm sends. Changing day pushes a new page built for the adjacent index
 * rather than updating this one. Device actions disable the buttons, run on a background task,
 * then refresh from the controller and re-enable the buttons only while Bluetooth stays connected.
 */
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using static ZaldaNex.com.style.MediaApp.Fonts;
using ZaldaNex.gq.localize;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.device.bluetooth
{
    public class DeviceProgramacionDayView : ContentPageBase
    {
        /// <summary>
        /// Schedule grid for the current day; kept as a field so RefreshData and the cell-toggle
        /// handler can replace its data after creation.
        /// </summary>
        GrillaMultiProgramacion g;
        ButtonRound btnWeekView;
        ButtonRound btnDefault;
        ButtonRound btnConfirm;
        /// <summary>
        /// Day shown by this page, 0 to 6, used to index Days; a negative constructor argument
        /// becomes 0 in CreateView.
        /// </summary>
        int Index;
        bool OnSwap;
        /// <summary>
        /// Localized full day names, seven entries, indexed by Index and also handed to the grid.
        /// </summary>
        string[] Days = new string[] {   L10n.Traslate("dia_semana_full_0"), 
                                                    L10n.Traslate("dia_semana_full_1"), 
                                                    L10n.Traslate("dia_semana_full_2"), 
                                                    L10n.Traslate("dia_semana_full_3"), 
                                                    L10n.Traslate("dia_semana_full_4"), 
                                                    L10n.Traslate("dia_semana_full_5"), 
                                                    L10n.Traslate("dia_semana_full_6") };

        /// <summary>
        /// The three footer buttons share one style and a third-of-screen width; the default index
        /// of -1 ends up showing day 0 once CreateView clamps it.
        /// </summary>
        public DeviceProgramacionDayView(int index = -1)
        {
            HeaderTitle = L10n.Traslate("device.bluetooth.deviceprogramacionview.title");
            FooterIsVisible = true;

            btnWeekView = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btnweekview"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
            btnWeekView.OnClick += BtnWeekView_OnClick;
            btnDefault = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btndefault"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
            btnDefault.OnClick += BtnDefault_OnClick;
            btnConfirm = new ButtonRound { VerticalOptions = LayoutOptions.Center, Text = L10n.Traslate("device.bluetooth.deviceprogramacionview.btnconfirm"), Style = global::ZaldaNex.com.style.StyleApp.ButtonRoundStyle, HorizontalOptions = LayoutOptions.Center, WidthRequest = App.Screen.ScreenWidthCol_3 };
            btnConfirm.OnClick += BtnConfirm_OnClick;

            Index = index;
            CreateView();
        }

        void CreateView()
        {
            // Clamps negatives, for example the -1 from the parameterless call, to 0 so that
            // Days[Index] below is a valid lookup.
            Index = Index < 0 ? 0 : Index;

            // The grid is configured for a single day through GridType DAY and IndexDay, using the
            // same Days array and a colour taken from ModelData.
            g = new GrillaMultiProgramacion
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 945,
                CellColor = ModelData.GetFragranceColor(),
                GridType = TypeGrid.DAY,
                Days = Days,
                IndexDay = Index
            };

            g.OnClick += G_OnClick;


            Children.Add(g);

            var labelHeader = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Days[Index],
                Style = global::ZaldaNex.com.style.StyleApp.HeaderLabelStyle,
                FontFamily = HelveticaNeueLight.FontName(),
                FontSize = App.Screen.GetFontSize(45),
                Margin = 0
            };


            // At the last day the arrow switches to its _D icon: with Index 6, 6 + 1 is not less
            // than 7, so Icon_Next_D is used. The tap still reaches Grid_OnSwapLeft, whose own
            // bound check then does nothing.
            var btnNext = new Image { Margin = new Thickness(0, 0, 10, 0), VerticalOptions = LayoutOptions.Center, HeightRequest = 25, MinimumHeightRequest = 25, Aspect = Aspect.AspectFit, Source = Index + 1 < Days.Length ? style.MediaApp.Images.Icon_Next.Get() : style.MediaApp.Images.Icon_Next_D.Get() };
            var tgrNext = new TapGestureRecognizer();
            tgrNext.Tapped += (s, e) => { Grid_OnSwapLeft(s, e); };
            btnNext.GestureRecognizers.Add(tgrNext);

            // Same rule for the previous arrow: at Index 0 it uses Icon_Prev_D, and
            // Grid_OnSwapRight ignores the tap.
            var btnPrev = new Image { Margin = new Thickness(10, 0, 0, 0), VerticalOptions = LayoutOptions.Center, HeightRequest = 25, MinimumHeightRequest = 25, Aspect = Aspect.AspectFit, Source = Index > 0 ? style.MediaApp.Images.Icon_Prev.Get() : style.MediaApp.Images.Icon_Prev_D.Get() };
            var tgrPrev = new TapGestureRecognizer();
            tgrPrev.Tapped += (s, e) => { Grid_OnSwapRight(s, e); };
            btnPrev.GestureRecognizers.Add(tgrPrev);

            Spacing = 0;
            Children.Add(
                new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        new StackLayout { Spacing = 0, Padding = new Thickness(0,5), Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Children = {
                            btnPrev,
                            labelHeader,
                            btnNext
                        } },
                        new ScrollView{ HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Content = g },

                    }
                }
            );

            // Swipes on the grid reuse the arrow handlers, so a left swipe moves to the next day
            // and a right swipe to the previous one.
            g.OnSwapLeft += Grid_OnSwapLeft;
            g.OnSwapRight += Grid_OnSwapRight;
            labelHeader.Text = Days[Index];

            NavigationPageComponent.Instance.HideHourglass();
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
                    btnWeekView,
                    btnDefault,
                    btnConfirm,
                }
            };
        }

        public override Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 0);
        }

        /// <summary>
        /// Asks the controller to load the schedule each time the page appears; the grid itself is
        /// updated through RefreshData, which reads the controller's GridData.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            BluetoothControlPanelController.Instance.CargarScheduleGridData();
        }

        /// <summary>
        /// Marshals the assignment to the main thread because it is also called from the background
        /// tasks started by Confirm and Default; any exception is reported to App Center Crashes
        /// instead of being thrown.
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
        /// Re-enables each button only if Bluetooth is still connected, so a link lost during the
        /// operation leaves them disabled; the hourglass is hidden in every case.
        /// </summary>
        private void HabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                btnDefault.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                btnWeekView.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
            });
            NavigationPageComponent.Instance.HideHourglass();
        }

        /// <summary>
        /// Shows the hourglass first and queues the disabling on the main thread, so the buttons
        /// cannot start a second operation while one is running.
        /// </summary>
        private void DesHabilitarBotones()
        {
            NavigationPageComponent.Instance.ShowHourglass();
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = false;
                btnDefault.IsEnabled = false;
                btnWeekView.IsEnabled = false;
            });
        }

        /// <summary>
        /// Moves forward by pushing a new page for Index + 1 with animation; at Index 6 nothing
        /// happens. Only the index bound is checked here, not the Bluetooth connection.
        /// </summary>
        private void Grid_OnSwapLeft(object sender, EventArgs e)
        {
            OnSwap = true;
            if (Index + 1 < 7)
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionDayView(Index + 1), animation: true);
            }

        }
        /// <summary>
        /// Moves back by navigating to a new page for Index - 1 through GotoPrevPage; at Index 0
        /// nothing happens.
        /// </summary>
        private void Grid_OnSwapRight(object sender, EventArgs e)
        {
            OnSwap = true;
            if (Index - 1 >= 0)
            {
                NavigationPageComponent.Instance.GotoPrevPage(new DeviceProgramacionDayView(Index - 1));
            }
        }


        /// <summary>
        /// Toggles one slot in the controller's shared grid: the row is the cell's day and the
        /// column is its hour divided by HOUR. Nothing is sent to the device until Confirm; the
        /// grid is then given the updated array.
        /// </summary>
        private void G_OnClick(CellInfo cell)
        {
            BluetoothControlPanelController.Instance.GridData[cell.Day, cell.Hour / BluetoothControlPanelController.HOUR] = !BluetoothControlPanelController.Instance.GridData[cell.Day, cell.Hour / BluetoothControlPanelController.HOUR];
            g.GridData = BluetoothControlPanelController.Instance.GridData;
        }

        /// <summary>
        /// When connected, sends the whole GridData on a background task and the click returns at
        /// once. RefreshData runs only when the send reports success, while HabilitarBotones runs
        /// afterwards either way. When disconnected, a dialog is shown and its result is ignored.
        /// </summary>
        private void BtnConfirm_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                DesHabilitarBotones();
                Task.Factory.StartNew(async () =>
                {
                    if(await BluetoothControlPanelController.Instance.SendScheduleInterval(BluetoothControlPanelController.Instance.GridData, true))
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

        private void BtnDefault_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                DesHabilitarBotones();
                Task.Factory.StartNew(async () =>
                {
                    // Passes a shifted day index: Index - 1, with Index 0 wrapping to 6, so for
                    // example Index 3 sends 2 and Index 0 sends 6.
                    if (await BluetoothControlPanelController.Instance.SetDefaultSchedule(Index == 0 ? 6 : Index - 1)){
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
        /// Opens the week schedule page only when Bluetooth is connected; otherwise shows the same
        /// dialog as the other buttons.
        /// </summary>
        private void BtnWeekView_OnClick(object sender, EventArgs e)
        {
            if (BluetoothControlPanelController.Instance.BluetoothIsConnected())
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionView(), animation: true);
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r => { });
            }
        }
    }
}
