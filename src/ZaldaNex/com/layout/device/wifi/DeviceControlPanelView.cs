/*
 * Builds and drives the control panel page for one selected Wi-Fi dispenser. The page has a ring
 * showing the remaining refill level, an editable device name, test-spray, airflow-sensor, pause
 * and five-step intensity controls, and a footer of three navigation buttons. The constructor
 * creates and wires every control, then starts a background fetch of the current fragrance into
 * ModelData. SetControlPanelData is the main refresh path: it derives the level from the device's
 * shot counters, then on the main thread sets enablement, labels, toggles, colours and the ring,
 * and may open refill or airflow dialogs. Handlers send commands through the
 * WiFiControlPanelController singleton and write the matching state into
 * ModelData.EquipoSeleccionado, which the next refresh reads back. A refresh leaves the controls
 * untouched while another dialog is showing.
 */
using System;
using System.Threading.Tasks;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace ZaldaNex.com.layout.device.wifi
{
    /// <summary>
    /// Page built on ContentPageBase: the constructor sets the header title, work-area colour and
    /// footer visibility, and CreateFooter, OnAppearing and RefreshData override the base hooks.
    /// </summary>
    public class DeviceControlPanelView : ContentPageBase
    {
        private ButtonRound BtnTestSpray;
        private Label LblNombreDispositivo, LblStatusPuff, LblLastSync, LblStatusAirflowSensor;
        private EntryRoundButton TxtNombre;
        private Image IconEdit;
        private CircleProgress circleProgress;

        private ButtonFooter AdvanceSetupButton;
        private ButtonFooter ShopButton;
        private ButtonFooter Changebutton;

        /// <summary>
        /// Made visible by the refresh path of SetAirflowData only while EstadoSensorAire reads 0;
        /// its click runs the button path of SetAirflowData.
        /// </summary>
        private ButtonRoundAnimated BtnAirFlow;

        /// <summary>
        /// Five segments labelled 1 to 5. The selected index is Frecuency minus one, and -1 means
        /// nothing is selected, which is used while the dispenser is paused.
        /// </summary>
        private ButtonIntensity BtnIntensity;
        private ButtonCircle BtnPause;

        /// <summary>
        /// Remaining refill level in percent. It starts at 100 so the ring is drawn full before the
        /// first refresh, and SetControlPanelData overwrites it before posting the UI update that
        /// reads it.
        /// </summary>
        private float porcentage = 100;
        
        public DeviceControlPanelView()
        {
            // The hourglass stays up until SetControlPanelData, which ends with HideHourglass,
            // runs for the first time.
            NavigationPageComponent.Instance.ShowHourglass();
            HeaderTitle = L10n.Traslate("device.controlpanelview.title");
            WorkLayoutBackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;
            FooterIsVisible = true;
            this.BackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;
            
            // A non-null placeholder stands in until the fetch below returns.
            // ValidateFragranceExist reacts only to a null fragrance, so it does not open the
            // reload-refill popup in the meantime.
            ModelData.FraganciaActual = new IOT_FraganciaDto()
            {
                Nombre = "Loading..."
            };
            // Runs without being awaited, so the constructor goes on building controls. When the
            // fragrance arrives, SetControlPanelData refreshes the page with it, including the
            // fragrance colour used by the ring and buttons.
            Task.Factory.StartNew(async () =>
            {
                ModelData.FraganciaActual = await WiFiControlPanelController.Instance.GetFragrance();
                
                SetControlPanelData();

            });

            // The ring starts from the field's initial 100, which gives Porcentaje 1.0 (full); a
            // level of zero or below is drawn as 0. Its texts start empty and are filled in by
            // SetControlPanelData.
            circleProgress = new CircleProgress()
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                WidthRequest = App.Screen.ScreenWidthCol_6 + 15,
                HeightRequest = App.Screen.ScreenWidthCol_6 + 15,
                StrokeUpWidth = 18,
                StrokeDownWidth = 12,
                TextFragrance = "",
                TextDesc = "",
                TextSize = "",
                BarUpColor = new ColorState(ModelData.GetFragranceColor()),
                BarDownColor = new ColorState(StyleApp.ColorBarDown),
                Typeface = MediaApp.Fonts.HelveticaNeueLight.FontTypeFace(),
                Porcentaje = porcentage > 0 ? porcentage / 100 : 0f,
            };

            // The three footer buttons each take a quarter-screen width and are stacked vertically
            // by CreateFooter. Advanced setup and change refill are enabled only while Wi-Fi is
            // connected, as set in SetControlPanelData.
            AdvanceSetupButton = new ButtonFooter()
            {
                Text = L10n.Traslate("device.controlpanelview.footeradvancedsetup"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.ADVANCE_SETUP,
            };

            ShopButton = new ButtonFooter()
            {
                Text = L10n.Traslate("device.controlpanelview.footershop"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.SHOP_NOW,
            };

            Changebutton = new ButtonFooter()
            {
                Text = L10n.Traslate("device.controlpanelview.footerchangerefill"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.CHANGE_REFILL,
            };

            // Each footer button leads away from this page: advanced setup and change refill open
            // other pages, and shop opens a web address.
            AdvanceSetupButton.OnClick += AdvanceSetupButton_OnClick;
            ShopButton.OnClick += ShopButton_OnClick;
            Changebutton.OnClick += Changebutton_OnClick;

            // Entry for renaming the device, hidden until the edit icon is tapped. Its save icon
            // triggers GuardarNombre_OnClick, which hides it again after saving.
            TxtNombre = new EntryRoundButton()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IconName = "fa-save",
                Text = ModelData.EquipoSeleccionado.Nombre,
                Style = StyleApp.EntryRoundIconStyle,
                IsVisible = false
            };
            TxtNombre.OnClick += GuardarNombre_OnClick;

            // Device name shown in upper case. It sits in a horizontal ScrollView so a long name
            // scrolls instead of being cut, and it swaps visibility with TxtNombre during editing.
            LblNombreDispositivo = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.TitleWhiteLabelStyle,
                Text = ModelData.EquipoSeleccionado.Nombre.ToUpper(),
                Margin = new Thickness(0, 0, 0, -5),
                IsVisible = true
            };

            // The status text is read from the controller once here and read again on each
            // refresh.
            LblStatusPuff = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, -6),
                Text = WiFiControlPanelController.Instance.WiFiGetStatus(),
            };

            // Shows the time of the last device state as a 12-hour clock with an AM/PM marker,
            // then the abbreviated month, day and year, all upper-cased. SetControlPanelData
            // rebuilds the same text on each refresh.
            LblLastSync = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubSubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, -6),
                Text = $"{L10n.Traslate("device.controlpanelview.lastsync")} {ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper()}",
            };

            var IconWiFi = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(2, 10, 2, 2),
                Source = MediaApp.Images.Icon_Puff_White.Get()
            };

            // Tapping the edit icon switches the header into edit mode: the name label and icon
            // hide, and the entry shows, prefilled with the current name trimmed and upper-cased.
            // IconEdit is assigned just below, but it is only read when the tap fires, so it is
            // set by then.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                LblNombreDispositivo.IsVisible = false;
                IconEdit.IsVisible = false;

                TxtNombre.Text = ModelData.EquipoSeleccionado.Nombre.Trim().ToUpper();
                TxtNombre.IsVisible = true;
            };

            IconEdit = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 32,
                WidthRequest = 32,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5, 0, 0, 0),
                Source = MediaApp.Images.Icon_Edit.Get(),
                GestureRecognizers = { tapGestureRecognizer },
                IsVisible = true
            };

            #region controls 

            // Header grid with one full-height row and three columns whose star widths come from
            // the screen column sizes. From left to right it holds the Wi-Fi icon, the name and
            // status block, and the edit icon.
            var GridLogoPuff = new Grid
            {
                HeightRequest = 70,
                MinimumHeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            GridLogoPuff.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            GridLogoPuff.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star) });
            GridLogoPuff.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_8, GridUnitType.Star) });
            GridLogoPuff.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star) });

            // The test-spray colours follow the current fragrance colour in every state except
            // disabled. SetControlPanelData rebuilds them because the fragrance, and so its
            // colour, can change after the fetch.
            BtnTestSpray = new ButtonRound()
            {
                Text = L10n.Traslate("device.controlpanelview.btntestspray"),
                Style = StyleApp.ButtonRoundStyle,
                VerticalOptions = LayoutOptions.End,
                TextColor = new ColorState()
                    {
                        {"up",  ModelData.GetFragranceColor()},
                        {"down",  ModelData.GetFragranceColor()},
                        {"tap",  ModelData.GetFragranceColor()},
                        {"disable", StyleApp.ButtonTextColorDisable}
                    },
                StrokeColor = new ColorState()
                    {
                        {"up",  ModelData.GetFragranceColor()},
                        {"down",  ModelData.GetFragranceColor()},
                        {"tap",  ModelData.GetFragranceColor()},
                        {"disable", StyleApp.ButtonStrokeColorDisable}
                    },
                Margin = new Thickness(0),
            };
            // Spray commands go out only while the button is enabled, which SetControlPanelData
            // ties to Wi-Fi and role.
            BtnTestSpray.OnClick += BtnTestSpray_OnClick;

            #endregion controls 

            #region AirFlowSensor

            var imBtnAirFlow = new Image()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 34,
                WidthRequest = 22,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(5, 2),
                Source = MediaApp.Images.Icon_Air_Flow_Sensor.Get(),
                IsVisible = true,
            };

            var lblAirflowSensorTitle = new Label()
            {
                Margin = new Thickness(0),
                Text = L10n.Traslate("device.controlpanelview.airflowsensor"),
                Style = StyleApp.NormalLabelStyleDark,
                FontSize = App.Screen.GetFontSize(10),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Starts with the title text as a placeholder. SetAirflowData replaces it with the
            // disconnected, inactive or activated status, and ActivateAirFlowSenseor with the
            // activating text.
            LblStatusAirflowSensor = new Label()
            {
                Margin = new Thickness(0),
                Text = L10n.Traslate("device.controlpanelview.airflowsensor"),
                Style = StyleApp.NormalLabelStyle,
                FontSize = App.Screen.GetFontSize(10),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Red button that starts sensor activation; ActivateAirFlowSenseor runs its
            // three-minute animation.
            BtnAirFlow = new ButtonRoundAnimated()
            {
                Text = L10n.Traslate("device.controlpanelview.btnairflow"),
                Style = StyleApp.ButtonRoundAnimatedStyle,
                VerticalOptions = LayoutOptions.End,
                TextColor = new ColorState()
                    {
                        {"up",  StyleApp.ColorRed},
                        {"down",  StyleApp.ColorRed},
                        {"tap",  StyleApp.ColorRed},
                        {"disable", StyleApp.ButtonTextColorDisable}
                    },
                StrokeColor = new ColorState()
                    {
                        {"up",  StyleApp.ColorRed},
                        {"down",  StyleApp.ColorRed},
                        {"tap",  StyleApp.ColorRed},
                        {"disable", StyleApp.ButtonTextColorDisable}
                    },
                Margin = new Thickness(0 ,3 ,0 ,0),
            };
            BtnAirFlow.OnClick += BtnAirFlow_OnClick;
            #endregion AirFlowSensor

            #region percentaje

            // The labels 1 to 5 map to Frecuency 1 to 5 through IndexSelected plus one in
            // BtnIntensity_OnClick.
            BtnIntensity = new ButtonIntensity()
            {
                Style = StyleApp.ButtonIntensityStyle,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Elements = new string[] {"1", "2", "3", "4", "5"}
            };
            BtnIntensity.OnClick += BtnIntensity_OnClick;

            // Toggle that pauses the dispenser. Toggled means EstadoDispenser 0, as written by
            // BtnPause_OnClick and read back in SetControlPanelData.
            BtnPause = new ButtonCircle()
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Style = StyleApp.ButtonCircleOffToggleStyle,
                ButtonType = TipoBoton.NONE,
                Text = L10n.Traslate("device.wifi.devicecontrolpanelview.lblpause")
            };
            BtnPause.OnClick += BtnPause_OnClick;

            #endregion

            // First refresh, made after every control it touches exists, with the placeholder
            // fragrance still in place; the background fetch triggers another refresh when it
            // finishes.
            SetControlPanelData();

            #region Layout

            GridLogoPuff.Children.Add(IconWiFi, 0, 0);
            // Middle column: the name row (the entry or the scrolling label) sits above the status
            // and last-sync labels, with zero spacing and small negative margins to pack the three
            // lines.
            GridLogoPuff.Children.Add(new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children =
                {
                    new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            TxtNombre, 
                            new ScrollView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Orientation = ScrollOrientation.Horizontal,
                                Margin = new Thickness(0, -5),
                                Content = LblNombreDispositivo
                            }
                        }
                    },
                    LblStatusPuff, 
                    LblLastSync
                }
            }, 1, 0);

            GridLogoPuff.Children.Add(IconEdit, 2, 0);

            // Left block: the airflow icon with its title and status labels, above the airflow
            // button. Its quarter-screen width matches the right block, so the two sit evenly at
            // either side of the spacer.
            var leftButtonContainer = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                Spacing = -2,
                Children = {
                    new StackLayout() {
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 0,
                        Children = {
                            imBtnAirFlow,
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                Spacing = -3,
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    lblAirflowSensorTitle,
                                    LblStatusAirflowSensor
                                }
                            }
                        }
                    },
                    BtnAirFlow
                }
            };

            // Right block aligned to the bottom end so the test-spray button lines up with the
            // airflow button's baseline row.
            var rightButtonContainer = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                Children = {
                    BtnTestSpray
                }
            };

            // Background frame placed from 70 units down, so it runs behind the lowest 10 units of
            // the 80-unit header.
            var frameCircle = new FrameRound();

            // Main column: the ring, then the airflow and test-spray row (an empty expanding Label
            // pushes the two blocks to the edges), then the intensity caption, then the pause and
            // intensity row.
            var mainFragrance = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions  = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0), 
                Margin = new Thickness(10, 4, 10, 2),
                Spacing = 0,
                Children =
                {
                    circleProgress,
                    new StackLayout()
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(10, -15, 10, 7),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        Children =
                        {
                            leftButtonContainer, 
                            new Label()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            }, 
                            rightButtonContainer
                        }
                    },
                    new Label()
                    {
                        Style = StyleApp.NormalLabelStyleDark,
                        Text = L10n.Traslate("device.wifi.devicecontrolpanelview.lblintensity"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.End
                    },
                    new StackLayout()
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(10, 0 , 10, 10),
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            BtnPause,
                            BtnIntensity
                        }
                    }
                }
            };

            // Layers three views with absolute constraints: the frame from 70 to the bottom, the
            // 80-unit header at the top, and the main column from 80 to the bottom, each as wide
            // as the parent. For example, with a parent 600 tall the frame is 530 tall and the
            // main column 520.
            var maingrid = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            maingrid.Children.Add(frameCircle,
                Constraint.Constant(0),
                Constraint.Constant(70),
                Constraint.RelativeToParent((p) => { return p.Width; }),
                Constraint.RelativeToParent((p) => { return p.Height - 70; })
            );
            maingrid.Children.Add(GridLogoPuff,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((p) => { return p.Width; }),
                Constraint.Constant(80)
                );
            maingrid.Children.Add(mainFragrance,
                Constraint.Constant(0),
                Constraint.Constant(80),
                Constraint.RelativeToParent((p) => { return p.Width; }),
                Constraint.RelativeToParent((p) => { return p.Height - 80; })
            );

            // Puts the main column at the top of the z-order, so it draws over the frame behind
            // it.
            maingrid.RaiseChild(mainFragrance);

            this.Children.Add(maingrid);

            #endregion Layout
        }

        /// <summary>
        /// Opens the reload-refill popup only when there is no current fragrance object at all. The
        /// placeholder, or a fragrance without user data, passes silently.
        /// </summary>
        private void ValidateFragranceExist()
        {
            if (ModelData.FraganciaActual == null)
            {
                ShowPopUpReloadRefill();
            }
        }

        private void BtnPause_OnClick(object sender, EventArgs e)
        {
            // Toggle on stores and sends 0, toggle off stores and sends 1, so the stored state and
            // the command sent always match.
            ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = (byte?)(BtnPause.Toggle ? 0 : 1);
            WiFiControlPanelController.Instance.WiFiSendActivarDispenser((byte)(BtnPause.Toggle ? 0 : 1));

            // While paused, no intensity segment is shown. SetControlPanelData does the same for
            // any state other than 1.
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0)
            {
                BtnIntensity.IndexSelected = -1;
            }
        }

        private void BtnIntensity_OnClick(object sender, EventArgs e)
        {
            // The selected index is 0-based and Frecuency is 1-based. For example, button "3" is
            // index 2 and gives Frecuency 3. The old value comes back if the send fails.
            byte frecuenciaAnterior = ModelData.EquipoSeleccionado.Frecuency;
            ModelData.EquipoSeleccionado.Frecuency = (byte)(BtnIntensity.IndexSelected + 1);
            // Choosing an intensity while paused resumes the dispenser: it sends the activation
            // command, stores state 1 and clears the pause toggle. This branch sends no schedule;
            // the new Frecuency is only kept in ModelData.
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0)
            {
                WiFiControlPanelController.Instance.WiFiSendActivarDispenser(0x01);
                ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = 0x01;
                BtnPause.Toggle = false;
            }
            else
            {
                // The hourglass is hidden by the next SetControlPanelData, or by this task when the
                // send fails.
                NavigationPageComponent.Instance.ShowHourglass();
                Task.Factory.StartNew(async () =>
                {
                    bool enviado = false;
                    try
                    {
                    // The schedule grid is fetched fresh and stored on the controller before
                    // sending, and the result of SendScheduleInterval decides whether the change
                    // stands. Any exception is reported through Crashes.TrackError and counts as a
                    // failed send.
                    WiFiControlPanelController.Instance.GridData = await WiFiControlPanelController.Instance.GetScheduleGrid();
                    enviado = await WiFiControlPanelController.Instance.SendScheduleInterval(WiFiControlPanelController.Instance.GridData);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    // The dispenser did not get the new intensity, so the old one is shown again.
                    if (!enviado)
                    {
                        ModelData.EquipoSeleccionado.Frecuency = frecuenciaAnterior;
                        // Runs on the UI thread because this task runs off it. The old Frecuency
                        // maps back to its 0-based index; for example, 4 gives index 3.
                        Device.BeginInvokeOnMainThread(() => BtnIntensity.IndexSelected = frecuenciaAnterior - 1);
                        NavigationPageComponent.Instance.HideHourglass();
                    }
                });
            }
        }

        /// <summary>
        /// Footer content requested by the base page: the three footer buttons built in the
        /// constructor, stacked with no spacing.
        /// </summary>
        public override View CreateFooter()
        {
            return new StackLayout() 
            {
                Padding  = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    AdvanceSetupButton,
                    ShopButton,
                    Changebutton,
                }
            };
        }

        /// <summary>
        /// Passes true so that SetAirflowData takes its button path rather than the refresh path.
        /// </summary>
        private void BtnAirFlow_OnClick(object sender, EventArgs e)
        {
            SetAirflowData(true);
        }

        private void BtnTestSpray_OnClick(object sender, EventArgs e)
        {
            // Once NotWarningEyes is set, the spray is sent straight away with no dialog.
            if (ModelData.NotWarningEyes)
            {
                WiFiControlPanelController.Instance.WiFiSendPuffInmediato();
            }
            else
            {
                // The eye warning is shown until the user picks its second option, which stores
                // NotWarningEyes through the controller so later test sprays fire at once.
                NavigationPageComponent.Instance.ShowDialog("", L10n.Traslate("dialog_message_30_warning_eyes"), "", result =>
                   {
                       // Result 1 sprays once and keeps the warning for next time, result 2 also
                       // saves the opt-out, and any other result sends nothing.
                       if ((int) result == 1)
                       {
                           WiFiControlPanelController.Instance.WiFiSendPuffInmediato();
                       }

                       if ((int) result == 2)
                       {
                           WiFiControlPanelController.Instance.SaveNotWarningEyes(true);
                           WiFiControlPanelController.Instance.WiFiSendPuffInmediato();
                       }
                   },
                    L10n.Traslate("show_dialog_boton_30_warning_eyes_ok"), L10n.Traslate("show_dialog_boton_30_warning_eyes_dont"), MediaApp.Images.Icon_Warning.Get());
            }
        }

        private void AdvanceSetupButton_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionView(), true, true);

        }

        private void ShopButton_OnClick(object sender, EventArgs e)
        {
            // Opens the shop address through the system manager's OpenUrl; no device state is
            // touched.
            ManagerController.SystemManager.OpenUrl("https://www.fragrance-shop.example");
        }

        /// <summary>
        /// Opens fragrance selection with false, the same page the reload-refill popup opens for
        /// its second choice.
        /// </summary>
        private void Changebutton_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), true, true);
        }

        /// <summary>
        /// Saves the edited device name. A name that is empty or only spaces is refused with a
        /// warning dialog and the entry stays open. Otherwise, the trimmed, upper-cased name is
        /// sent with the device's current location and placement ids unchanged.
        /// </summary>
        private async void GuardarNombre_OnClick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(TxtNombre.Text.Trim()))
            {
                NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_9_edit_name_wrong"), "", "", result =>
                {
                }, L10n.Traslate("show_dialog_boton_settings"), "", MediaApp.Images.Icon_Warning.Get());
            }
            else
            {
                var equipo = await WiFiControlPanelController.Instance
                    .SetDeviceParams(ModelData.EquipoSeleccionado, TxtNombre.Text.Trim().ToUpper(), ModelData.EquipoSeleccionado.LocacionId, ModelData.EquipoSeleccionado.UbicacionId, true);

                // A null result keeps the current ModelData device, so the label shows the old
                // name after the refresh below.
                if (equipo != null)
                {
                    ModelData.EquipoSeleccionado = equipo;
                }

                // Marshalled to the main thread because it runs after an await. It leaves edit
                // mode even when the save returned null, then refreshes the labels from ModelData.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblNombreDispositivo.IsVisible = true;
                    IconEdit.IsVisible = true;
                    TxtNombre.IsVisible = false;
                    SetControlPanelData();
                });
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Starts the controller's service each time the page appears, after the base handling.
            WiFiControlPanelController.Instance.StartService();
        }

        /// <summary>
        /// Refresh hook from the base page: the base work runs first, then the panel is redrawn
        /// from ModelData.
        /// </summary>
        public override  void RefreshData()
        {
            base.RefreshData();
            SetControlPanelData();
        }

        /// <summary>
        /// Flips the airflow sensor. State 0 sends 0x01; any other value, including a missing
        /// state, sends 0x00. The button animates for three minutes, and the label shows the
        /// activating text until a later refresh reports the new state.
        /// </summary>
        private void ActivateAirFlowSenseor()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                WiFiControlPanelController.Instance.WiFiSendActivarSensorFluejoAire((byte)(ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0 ? 0x01 : 0x00));
                BtnAirFlow.Start(new TimeSpan(0, 3, 0));
                LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowactivating");
            });
        }

        /// <summary>
        /// Refreshes the whole panel from ModelData.EquipoSeleccionado and
        /// ModelData.FraganciaActual. It is called from the constructor, the background fetch,
        /// RefreshData and the rename handler; the level is computed in place, and every control
        /// change is posted to the main thread.
        /// </summary>
        private void SetControlPanelData()
        {
            // With no device, or with a dialog already up, nothing is computed or updated. This
            // keeps a refresh from stacking refill or airflow dialogs on top of an open one.
            if (ModelData.EquipoSeleccionado != null && !NavigationPageComponent.Instance.IsShowingDialog())
            {
                // Computed into a local before it is stored, so a failure leaves the level at 0
                // and a refresh posted by an overlapping call never reads a transient 0. Zero
                // then opens the reload-refill popup further down.
                float nivel = 0;

                #region NewData

                try
                {
                    var diffInTicks = DateTime.Now.Ticks - ModelData.EquipoSeleccionado.EstadoActual.Fecha.Ticks;
                    TimeSpan hora = ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora != null ? ModelData.EquipoSeleccionado.EstadoActual.Datos.GetHora(TimeSpan.FromTicks(diffInTicks).TotalSeconds) : TimeSpan.Zero;
                    var diaTotal = ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia + hora.TotalDays;
                    var semanas = ((int)(diaTotal.GetValueOrDefault() - 1) / 7);
                    var dia = (int)(diaTotal.GetValueOrDefault() - semanas * 7);
                    
                    // The level is the unused share of the shot capacity in percent: a maximum of
                    // 200 shots and a counter of 150 give (50 * 100) / 200 = 25.
                    nivel = Convert.ToSingle((((ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos - ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos ) * 100) / ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos));
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                #endregion NewData
                porcentage = nivel;

                // Everything below runs later on the main thread and reads porcentage and
                // ModelData as they are at that time.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The airflow, test-spray, advanced-setup and change-refill buttons follow
                    // WiFiIsConnected. A watcher-only role also blocks test spray and name
                    // editing. The shop button is not touched here.
                    BtnAirFlow.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
                    BtnTestSpray.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected() && !ModelData.RolWatcherOnly;
                    AdvanceSetupButton.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
                    Changebutton.IsEnabled = WiFiControlPanelController.Instance.WiFiIsConnected();
                    IconEdit.IsEnabled = !ModelData.RolWatcherOnly;

                    LblNombreDispositivo.Text = ModelData.EquipoSeleccionado.Nombre.ToUpper();
                    LblStatusPuff.Text = WiFiControlPanelController.Instance.WiFiGetStatus();

                    LblLastSync.Text =
                        $"{L10n.Traslate("device.controlpanelview.lastsync")} {ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper()}";

                    SetAirflowData();

                    // The low-battery indicator is updated only when Alimentacion is not 0x01,
                    // which includes a missing value; otherwise it keeps its last value. It shows
                    // at 20 percent or less.
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.Alimentacion != 0x01)
                        NavigationPageComponent.Instance.LowBatIsVisible =
                            (ModelData.EquipoSeleccionado.BatteryPercent <= 20);

                    // Pause shows as toggled only for state 0; a missing state leaves it
                    // untoggled.
                    BtnPause.Toggle = (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0);

                    // Only state 0x01 shows the stored intensity; for example, Frecuency 3 selects
                    // segment "3" at index 2. Paused, missing or other states clear the selection.
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0x01)
                    {
                        BtnIntensity.IndexSelected = ModelData.EquipoSeleccionado.Frecuency - 1;
                    }
                    else
                    {
                        BtnIntensity.IndexSelected = -1;
                    }

                    // Colours are rebuilt on each refresh so the buttons take the colour of a
                    // fragrance loaded after construction.
                    BtnTestSpray.StrokeColor = new ColorState()
                        {
                            {"up",  ModelData.GetFragranceColor()},
                            {"down",  ModelData.GetFragranceColor()},
                            {"tap",  ModelData.GetFragranceColor()},
                            {"disable", StyleApp.ButtonStrokeColorDisable}
                        };
                    BtnTestSpray.TextColor = new ColorState()
                        {
                            {"up",  ModelData.GetFragranceColor()},
                            {"down",  ModelData.GetFragranceColor()},
                            {"tap",  ModelData.GetFragranceColor()},
                            {"disable", StyleApp.ButtonTextColorDisable}
                        };
                    BtnPause.ButtonColor = new ColorState()
                        {
                            {"up",  StyleApp.ButtonBackgroundColorUp},
                            {"down",  ModelData.GetFragranceColor()},
                            {"tap",  StyleApp.ButtonBackgroundColorTap},
                            {"disable", StyleApp.ButtonBackgroundColorDisable}
                        };
                    BtnIntensity.ButtonColor = new ColorState()
                        {
                            {"up",  StyleApp.ButtonBackgroundColorUp},
                            {"down",  ModelData.GetFragranceColor()},
                            {"tap",  StyleApp.ButtonBackgroundColorTap},
                            {"disable", StyleApp.ButtonBackgroundColorDisable}
                        };
                    BtnIntensity.ButtonColorSelected = new ColorState()
                        {
                            {"up",  ModelData.GetFragranceColor()},
                            {"down",  StyleApp.ButtonBackgroundColorDown},
                            {"tap",  StyleApp.ButtonBackgroundColorTap},
                            {"disable", StyleApp.ButtonBackgroundColorDisable}
                        };

                    // Fragrance with user data: the ring shows the level, name, refill type and
                    // shot option in upper case, with an empty string for any missing text.
                    if (ModelData.FraganciaActual?.UsuarioFragancia != null)
                    {
                        // Low-level prompts: exactly 0 asks the user to load a new refill, and any
                        // other level up to 5, negative ones included, asks them to reorder. Both
                        // popups back off if a dialog is already showing.
                        if (porcentage <= 5)
                        {
                            if (porcentage == 0)
                            {
                                ShowPopUpReloadRefill();
                            }
                            else
                            {
                                ShowPopUpReorderRefill();
                            }
                        }

                        circleProgress.Text = "";
                        // The ring takes a fraction, so 25 percent becomes 0.25; zero or negative
                        // levels become 0.
                        circleProgress.Porcentaje = porcentage > 0 ? porcentage / 100 : 0f;
                        circleProgress.TextFragrance = (ModelData.FraganciaActual !=null && ModelData.FraganciaActual.Nombre != null ? ModelData.FraganciaActual.Nombre.ToUpper() : "");
                        circleProgress.TextDesc = (ModelData.FraganciaActual != null && ModelData.FraganciaActual.TipoRefill != null ?ModelData.FraganciaActual.TipoRefill.ToUpper() : "");
                        circleProgress.TextSize = (ModelData.FraganciaActual != null && ModelData.FraganciaActual.OpcionDisparo != null ? ModelData.FraganciaActual.OpcionDisparo.ToUpper() : "");
                        circleProgress.BarUpColor = new ColorState(ModelData.GetFragranceColor());
                    }
                    else
                    {
                        // Without user fragrance data, the ring shows the no-refill-selected
                        // message over the level, with the fragrance texts blank.
                        circleProgress.Text =
                           $"{L10n.Traslate("device.changefragrance.norefillselected")}";
                        circleProgress.Porcentaje = porcentage > 0 ? porcentage / 100 : 0f;
                        circleProgress.TextFragrance = "";
                        circleProgress.TextDesc = "";
                        circleProgress.TextSize = "";

                        ValidateFragranceExist();
                    }
                });
            }

            // Runs on each call, including when the guard skipped the update, so the hourglass
            // shown by the constructor or by an intensity change is cleared. It can run before the
            // posted UI block does.
            NavigationPageComponent.Instance.HideHourglass();
        }

        /// <summary>
        /// Shows the airflow sensor state and decides whether to prompt for activation.
        /// IsDesdeBoton false is the refresh path, called from SetControlPanelData's main-thread
        /// block; true is the button path from BtnAirFlow_OnClick, which skips the open-dialog
        /// check. Both read EstadoSensorSwitch and EstadoSensorAire, where 0x00 leads to the
        /// disconnected or inactive texts.
        /// </summary>
        private void SetAirflowData(bool IsDesdeBoton = false)
        {
            if (!IsDesdeBoton)
            {
                if (NavigationPageComponent.Instance.IsShowingDialog())
                {
                    return;
                }

                // Switch and sensor both at 0 give the red disconnected status and no prompt.
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorSwitch == 0x00 && ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00)
                {
                    LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowdisconnect").ToUpper();
                    LblStatusAirflowSensor.TextColor = StyleApp.ColorRed;
                }
                else
                {
                    // With the sensor at 0, the user is prompted on each refresh until they choose
                    // "not now" once. IsNotNow lives on the navigation singleton, so that choice
                    // holds for later refreshes.
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00 && !NavigationPageComponent.Instance.IsNotNow)
                    {
                        NavigationPageComponent.Instance.ShowDialog22_Airflow(result =>
                        {
                            if ((int)result == 1)
                            {
                                // If the state has not changed, the switch is non-zero here. The
                                // button path then skips its first branch and shows a second
                                // dialog, whose answer 1 calls ActivateAirFlowSenseor.
                                BtnAirFlow_OnClick(null, null);
                            }

                            if ((int)result == 2)
                            {
                                NavigationPageComponent.Instance.IsNotNow = true;
                            }

                        });
                    }

                    LblStatusAirflowSensor.Text = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00 ? L10n.Traslate("device.controlpanelview.airflowinactive").ToUpper() : L10n.Traslate("device.controlpanelview.airflowactivated").ToUpper();
                    LblStatusAirflowSensor.TextColor = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00 ? StyleApp.ColorRed : StyleApp.ColorGrayLigth;
                }

                // The activate button is visible only while the sensor reads 0; a missing state
                // hides it.
                BtnAirFlow.IsVisible = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00;
            }
            else
            {
                // Button path with both switch and sensor at 0: the dialog is shown with true as
                // an extra argument, and the method returns without touching the status label.
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorSwitch == 0x00)
                {
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00)
                    {
                        NavigationPageComponent.Instance.ShowDialog22_Airflow(async result =>
                        {
                            if ((int)result == 1)
                            {
                                await Task.Delay(2000);
                            }

                            if ((int)result == 2)
                            {
                                NavigationPageComponent.Instance.IsNotNow = true;
                            }

                        }, true);

                        return;
                    }
                }

                // Sensor at 0 with the switch non-zero or missing: answer 1 starts activation and
                // answer 2 sets the not-now flag.
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00)
                {
                    NavigationPageComponent.Instance.ShowDialog22_Airflow(result =>
                    {
                        if ((int)result == 1)
                        {
                            ActivateAirFlowSenseor();
                        }

                        if ((int)result == 2)
                        {
                            NavigationPageComponent.Instance.IsNotNow = true;
                        }

                    });
                }

                LblStatusAirflowSensor.Text = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00 ? L10n.Traslate("device.controlpanelview.airflowinactive") : L10n.Traslate("device.controlpanelview.airflowactivated");
                LblStatusAirflowSensor.TextColor = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0x00 ? StyleApp.ColorRed : StyleApp.ColorGrayLigth;
            }
        }

        /// <summary>
        /// Asks the user to load a refill: answer 1 opens the add-fragrance page and answer 2 the
        /// fragrance selection page. Nothing opens while another dialog is showing.
        /// </summary>
        private void ShowPopUpReloadRefill()
        {
            if (NavigationPageComponent.Instance.IsShowingDialog())
            {
                return;
            }

            NavigationPageComponent.Instance.ShowDialog("", L10n.Traslate("dialog_message_23_notice_refill_change"), "", result =>
            {
                if ((int) result == 1)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new FragranceAddView(false), true, true);
                }

                if ((int) result == 2)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), true, true);
                }
            }, L10n.Traslate("show_dialog_boton_23_notice_refill_change_new"), L10n.Traslate("show_dialog_boton_23_notice_refill_change_prev"), MediaApp.Images.Icon_Load_Refill.Get());
        }

        /// <summary>
        /// Reorder reminder, shown only when no dialog is open, the fragrance has user data and the
        /// user has not asked to be reminded later.
        /// </summary>
        private void ShowPopUpReorderRefill()
        {
            if (NavigationPageComponent.Instance.IsShowingDialog())
            {
                return;
            }

            // FraganciaActual must be non-null here. The only caller, SetControlPanelData, reaches
            // this method from the branch that already found its UsuarioFragancia non-null.
            if (ModelData.FraganciaActual.UsuarioFragancia != null && !ModelData.FraganciaActual.UsuarioFragancia.RemindMeLaterTimeReorder && !NavigationPageComponent.Instance.IsShowingDialog())
            {
                NavigationPageComponent.Instance.ShowDialog("", L10n.Traslate("dialog_message_19_time_to_reorder"), "", async result =>
                {
                    if ((int)result == 2)
                    {
                        // Answer 2 stores the flag value the controller returns, so a true value
                        // stops this popup on later refreshes; answer 1 only closes the dialog.
                        ModelData.FraganciaActual.UsuarioFragancia.RemindMeLaterTimeReorder = await WiFiControlPanelController.Instance.SetRemindMeLaterTimeReorder();
                    }
                }, L10n.Traslate("show_dialog_boton_19_time_to_reorder_now"), L10n.Traslate("show_dialog_boton_19_time_to_reorder_later"), MediaApp.Images.Icon_Warning.Get());
            }
        }
    }
}
