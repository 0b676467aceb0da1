/*
 * Shows and edits a single day of the Wi-Fi device's weekly on/off schedule as a page of its own.
 * Each day is a separate page instance, so moving between days pushes or pops a new
 * DeviceProgramacionDayView built for the neighbouring index. Both the arrows and the grid swipes
 * lead to that navigation. Cell taps toggle slots in the controller singleton's shared GridData
 * and redraw from it. Confirm disables the footer, sends that same GridData from a background
 * task, refreshes on success and then re-enables the buttons according to the current connection
 * state.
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
    public class DeviceProgramacionDayView : ContentPageBase
    {
        private GrillaMultiProgramacion g;
        private ButtonRound btnWeekView;
        private ButtonRound btnDefault;
        private ButtonRound btnConfirm;
        /// <summary>
        /// Zero-based position in Days of the day on display. The constructor stores the raw
        /// argument and CreateView turns any negative value, including the default -1, into 0. The
        /// navigation handlers only pass values from 0 to 6.
        /// </summary>
        private int Index;
        private bool OnSwap;
        /// <summary>
        /// Seven localized full day names, looked up for each page instance. Index picks the
        /// heading text, and the grid receives the whole array.
        /// </summary>
        private string[] Days = {
            L10n.Traslate("dia_semana_full_0"),
            L10n.Traslate("dia_semana_full_1"),
            L10n.Traslate("dia_semana_full_2"),
            L10n.Traslate("dia_semana_full_3"),
            L10n.Traslate("dia_semana_full_4"),
            L10n.Traslate("dia_semana_full_5"),
            L10n.Traslate("dia_semana_full_6")
        };

        /// <summary>
        /// The footer buttons are created and wired before CreateView runs. They are kept in fields
        /// so that CreateFooter and the enable/disable helpers can reach them later.
        /// </summary>
        public DeviceProgramacionDayView(int index = -1)
        {
            HeaderTitle = L10n.Traslate("device.wifi.deviceprogramacionview.title");
            FooterIsVisible = true;

            btnWeekView = new ButtonRound
            {
                VerticalOptions = LayoutOptions.Center,
                Text = L10n.Traslate("device.wifi.deviceprogramacionview.btnweekview"),
                Style = StyleApp.ButtonRoundStyle,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = App.Screen.ScreenWidthCol_3
            };
            btnWeekView.OnClick += BtnWeekView_OnClick;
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

            Index = index;

            CreateView();
        }

        void CreateView()
        {
            Index = Index < 0 ? 0 : Index;
            // GridType.DAY together with IndexDay makes the grid draw one day. The fixed 810
            // height sits inside the ScrollView built below, which scrolls whenever that height
            // exceeds the space the page gives it.
            g = new GrillaMultiProgramacion
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 810,
                CellColor = ModelData.GetFragranceColor(),
                GridType = TypeGrid.DAY,
                Days = Days,
                IndexDay = Index
            };

            g.OnClick += G_OnClick;

            Children.Add(g);

            Label txtDay = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Days[Index],
                Style = StyleApp.HeaderLabelStyle,
                Margin = 0

            };

            // The next-day arrow shows the _D icon on the last day: for Index 6, 6 + 1 is not less
            // than 7. A tap there still reaches the handler, whose own bound check then does
            // nothing.
            Image imgRight = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                Aspect = Aspect.AspectFit,
                Source = Index + 1 < Days.Length ? MediaApp.Images.Icon_Next.Get() : MediaApp.Images.Icon_Next_D.Get()
            };
            TapGestureRecognizer tapRight = new TapGestureRecognizer();
            // Tapping the right arrow reuses the swipe-left handler, because swiping left is what
            // advances to the next day.
            tapRight.Tapped += (s, e) => Grid_OnSwapLeft(s, e);
            imgRight.GestureRecognizers.Add(tapRight);

            // The previous-day arrow shows its _D icon only at Index 0, matching the lower bound
            // that Grid_OnSwapRight checks.
            Image imgLeft = new Image()
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                MinimumHeightRequest = 40,

                Aspect = Aspect.AspectFit,
                Source = Index > 0 ? MediaApp.Images.Icon_Prev.Get() : MediaApp.Images.Icon_Prev_D.Get()
            };
            TapGestureRecognizer tapLeft = new TapGestureRecognizer();
            tapLeft.Tapped += (s, e) => Grid_OnSwapRight(s, e);
            imgLeft.GestureRecognizers.Add(tapLeft);

            // contenedor
            Spacing = 0;
            Children.Add(new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new StackLayout
                    {
                        Spacing = 0,
                        Padding = new Thickness(0, 5),
                        Margin = new Thickness(0),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            imgLeft,
                            txtDay,
                            imgRight
                        }
                    },
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = g
                    }
                }
            });

            // Swipes on the grid go to the same two handlers as the arrow taps, so both gestures
            // share one bounds check.
            g.OnSwapLeft += Grid_OnSwapLeft;
            g.OnSwapRight += Grid_OnSwapRight;

            txtDay.Text = Days[Index];

            // The hourglass is hidden only after the whole layout has been built.
            NavigationPageComponent.Instance.HideHourglass();
        }
        /// <summary>
        /// The three footer buttons are laid out in one centred row, spaced one screen column
        /// apart.
        /// </summary>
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
                Children = { btnWeekView, btnDefault, btnConfirm }
            };
        }
        public override Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 0);
        }

        /// <summary>
        /// Asks the controller to load the schedule every time the page appears, including when a
        /// day page is popped back into view.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            WiFiControlPanelController.Instance.CargarScheduleGridData();
        }

        /// <summary>
        /// Hands the controller's current GridData to the grid on the main thread. Any exception
        /// from that assignment is reported to App Center Crashes instead of being rethrown.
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
        /// The buttons come back on only while Wi-Fi is connected, and the connection is queried
        /// separately for each button. This lets a lost link during a send leave the footer
        /// disabled.
        /// </summary>
        void HabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
                btnDefault.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
                btnWeekView.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
            });
        }

        void DesHabilitarBotones()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                btnConfirm.IsEnabled = false;
                btnDefault.IsEnabled = false;
                btnWeekView.IsEnabled = false;
            });
        }
        /// <summary>
        /// Advances one day by pushing a new page. For example, Index 3 opens a page for 4. At
        /// Index 6, 6 + 1 &lt; 7 fails and nothing happens.
        /// </summary>
        void Grid_OnSwapLeft(object sender, EventArgs e)
        {
            OnSwap = true;
            if (Index + 1 < 7)
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionDayView(Index + 1), true, true);
            }
        }

        /// <summary>
        /// Goes back one day through GotoPrevPage. At Index 0 the check 0 - 1 &gt;= 0 fails and the
        /// call is skipped.
        /// </summary>
        void Grid_OnSwapRight(object sender, EventArgs e)
        {
            OnSwap = true;
            if (Index - 1 >= 0)
                NavigationPageComponent.Instance.GotoPrevPage(new DeviceProgramacionDayView(Index - 1));
        }

        /// <summary>
        /// Flips one boolean slot of the shared GridData. The column index is the integer quotient
        /// of cell.Hour by HOUR, so every Hour value with the same quotient lands in the same slot.
        /// Assigning the array to g.GridData again makes the grid redraw with the change.
        /// </summary>
        void G_OnClick(CellInfo cell)
        {
            WiFiControlPanelController.Instance.GridData[cell.Day, cell.Hour / WiFiControlPanelController.HOUR] = !WiFiControlPanelController.Instance.GridData[cell.Day, cell.Hour / WiFiControlPanelController.HOUR];

            g.GridData = WiFiControlPanelController.Instance.GridData;
        }

        /// <summary>
        /// When connected, the buttons are disabled for the duration of the send. When not
        /// connected, only the ShowDialog4F dialog appears and its result is ignored.
        /// </summary>
        void BtnConfirm_OnClick(object sender, EventArgs e)
        {
            if (WiFiControlPanelController.Instance.WiFiIsConnected())
            {
                DesHabilitarBotones();
                // The async lambda runs on the thread pool, and its continuation after the await
                // may also run off the UI thread. That is why RefreshData and HabilitarBotones
                // both marshal their work to the main thread.
                Task.Factory.StartNew(async () =>
                {
                    bool res = await WiFiControlPanelController.Instance.SendScheduleInterval(WiFiControlPanelController.Instance.GridData);
                    if (res)
                        RefreshData();
                    // Runs whether the send succeeded or not, so a failed send leaves the edited
                    // grid in place with the buttons usable again.
                    HabilitarBotones();
                });
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r =>
                {
                });
            }
        }

        /// <summary>
        /// Without a connection, this shows the same dialog as the other footer buttons.
        /// </summary>
        void BtnDefault_OnClick(object sender, EventArgs e)
        {
            if (!WiFiControlPanelController.Instance.WiFiIsConnected())
            {
                NavigationPageComponent.Instance.ShowDialog4F(r =>
                {
                });
            }
        }

        /// <summary>
        /// Opens the whole-week page only when connected; otherwise it shows the connection dialog.
        /// </summary>
        void BtnWeekView_OnClick(object sender, EventArgs e)
        {
            if (WiFiControlPanelController.Instance.WiFiIsConnected())
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionView(), true, true);
            }
            else
            {
                NavigationPageComponent.Instance.ShowDialog4F(r =>
                {
                });
            }
        }
    }
}
