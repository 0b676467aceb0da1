/*
 * Builds and runs a Xamarin.Forms page that shows and controls one Bluetooth fragrance dispenser:
 * the device held in ModelData.EquipoSeleccionado, reached through the shared
 * BluetoothControlPanelController instance. The constructor lays out the header, the refill ring,
 * the spray, airflow, pause and intensity controls and the footer buttons. It then fetches the
 * current fragrance on a background task and calls SetControlPanelData. SetControlPanelData is the
 * central refresh: it works out the refill percentage from the device counters, then on the main
 * thread enables controls by connection state, restyles them, updates the airflow text through
 * SetAirflowData and may raise refill dialogs. Click handlers send commands through the controller
 * and write the new state back into ModelData, so the next refresh shows it. Two lock-guarded
 * flags stop an intensity send or a panel refresh from running twice at once, and IsBussy blocks a
 * refill change while a test spray is running.
 */
using System;
using Plugin.BluetoothLE;
using ZaldaNex.gq.localize;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.component;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using Xamarin.Forms;
using System.Threading.Tasks;
using static ZaldaNex.com.style.MediaApp;
using ZaldaNex;
using System.Collections.Generic;
using System.Threading;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.layout.device.bluetooth
{
    /// <summary>
    /// Page of Device Control Panel View.
    /// </summary>
    public class DeviceControlPanelView : ContentPageBase
    {
        /// <summary>
        /// The Is Bussy.
        /// </summary>
        private bool IsBussy = false;
        /// <summary>
        /// The BtnTestSpray.
        /// </summary>
        ButtonRound BtnTestSpray;
        /// <summary>
        /// The lblNombreDispositivo.
        /// </summary>
        Label LblNombreDispositivo;
        /// <summary>
        /// The LblStatusPuff.
        /// </summary>
        Label LblStatusPuff;
        /// <summary>
        /// The last synchronize.
        /// </summary>
        Label LblLastSync;
        /// <summary>
        /// Status line under the airflow caption. SetAirflowData and ActivateAirFlowSenseor rewrite
        /// its text and colour, and like the rest of the airflow group it is created hidden.
        /// </summary>
        Label LblStatusAirflowSensor;
        /// <summary>
        /// The TxtNombre.
        /// </summary>
        EntryRoundButton TxtNombre;
        /// <summary>
        /// The IconEdit.
        /// </summary>
        Image IconEdit;
        /// <summary>
        /// The progress.
        /// </summary>
        CircleProgress circleProgress;
        /// <summary>
        /// The AdvanceSetupButton.
        /// </summary>
        ButtonFooter AdvanceSetupButton;
        /// <summary>
        /// The ShopButton.
        /// </summary>
        ButtonFooter ShopButton;
        /// <summary>
        /// The Changebutton.
        /// </summary>
        ButtonFooter Changebutton;
        /// <summary>
        /// The BtnAirFlow.
        /// </summary>
        ButtonRoundAnimated BtnAirFlow;
        /// <summary>
        /// The BtnIntensity.
        /// </summary>
        ButtonIntensity BtnIntensity;
        /// <summary>
        /// The BtnPause.
        /// </summary>
        ButtonCircle BtnPause;
        /// <summary>
        /// The is Execute.
        /// </summary>
        private bool isExecute;
        /// <summary>
        /// The is Execute Set Control Panel Data.
        /// </summary>
        private bool isExecuteSetControlPanelData;
        /// <summary>
        /// The porcentage
        /// </summary>
        private float porcentage = 100;
        /// <summary>
        /// The is Execute Lock
        /// </summary>
        private object isExecuteLock = new object();

        /// <summary>
        /// The is Execute Set Control Panel Data Lock
        /// </summary>
        private object isExecuteSetControlPanelDataLock = new object();
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceControlPanelView" /> class.
        /// </summary>
        public DeviceControlPanelView()
        {
            // This status only sets the first colours of the ring and the test spray button: gray
            // when disconnected, the fragrance colour otherwise. SetControlPanelData reads the
            // status again and rebuilds those colours on every refresh.
            ConnectionStatus status;

            //Usar configuracion por bluetooth
            status = BluetoothControlPanelController.Instance.BluetoothGetStatusEnum();
            BluetoothControlPanelController.Instance.ValidarFirmwareVersion = true;


            // The hourglass stays up until SetControlPanelData hides it. That happens once the
            // status settles on Connected or Disconnected and no intensity send is running.
            NavigationPageComponent.Instance.ShowHourglass();

            HeaderTitle = L10n.Traslate("device.controlpanelview.title");
            WorkLayoutBackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;
            FooterIsVisible = true;
            BackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;

            // Placeholder fragrance, so FraganciaActual is not null while GetFragrance runs on the
            // background task at the end of the constructor. That task replaces it before its own
            // SetControlPanelData call.
            ModelData.FraganciaActual = new IOT_FraganciaDto() { Nombre = "Loading..." };
            // porcentage starts at 100, so the ring first draws full (Porcentaje 1.0) until a
            // refresh computes the real level. The ring takes a 0 to 1 fraction, hence the
            // division by 100.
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
                BarUpColor = new ColorState(status == ConnectionStatus.Disconnected ? StyleApp.ColorGray : ModelData.GetFragranceColor()),
                BarDownColor = new ColorState(StyleApp.ColorBarDown),
                Typeface = style.MediaApp.Fonts.HelveticaNeue.FontTypeFace(),
                Porcentaje = porcentage > 0 ? porcentage / 100f : 0f
            };
            // The three footer buttons are built here, each a quarter of the screen width, and
            // CreateFooter places these same instances in a row.
            AdvanceSetupButton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.footeradvancedsetup"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.ADVANCE_SETUP
            };
            ShopButton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.footershop"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.SHOP_NOW
            };
            Changebutton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.footerchangerefill"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.CHANGE_REFILL
            };
            // Handlers are attached once, right after the buttons exist; CreateFooter returns the
            // same objects, so no handler is attached there.
            AdvanceSetupButton.OnClick += AdvanceSetupButton_OnClick;
            ShopButton.OnClick += ShopButton_OnClick;
            Changebutton.OnClick += Changebutton_OnClick;
            // Hidden editor for renaming the device. A tap on IconEdit swaps it in for
            // LblNombreDispositivo, and GuardarNombre_OnClick swaps them back after a save.
            TxtNombre = new EntryRoundButton()
            {
                Style = StyleApp.EntryRoundIconStyle,
                HorizontalOptions = LayoutOptions.Fill,
                IconName = "fa-save",
                Text = ModelData.EquipoSeleccionado.Nombre,
                IsVisible = false
            };
            TxtNombre.OnClick += GuardarNombre_OnClick;

            LblNombreDispositivo = new Label()
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.TitleWhiteLabelStyle,
                Text = ModelData.EquipoSeleccionado.Nombre.ToUpper(),
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                IsVisible = true
            };

            // Text is the controller's status string; SetControlPanelData refreshes it and turns
            // it red while disconnected.
            LblStatusPuff = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                Text = BluetoothControlPanelController.Instance.BluetoothGetStatus()
            };
            // Fecha is the time of the last device state report; SetControlPanelData rebuilds this
            // text with the same format.
            LblLastSync = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubSubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                Text = L10n.Traslate("device.controlpanelview.lastsync") + " " + ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper()
            };

            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(2, 10, 2, 2),
                Source = Images.Icon_Puff_White.Get()
            };

            // The handler reads IconEdit when the tap fires, not when the lambda is built, so the
            // field assigned just below is set by then. The editor is refilled from the stored
            // name, trimmed and upper-cased, which drops any text left from an earlier unsaved
            // edit.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // handle the tap
                LblNombreDispositivo.IsVisible = false;
                IconEdit.IsVisible = false;
                TxtNombre.Text = ModelData.EquipoSeleccionado.Nombre.Trim().ToUpper();
                TxtNombre.IsVisible = true;
            };

            // Edit icon for the rename; SetControlPanelData disables it with the other device
            // controls while the link is down.
            IconEdit = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 32,
                WidthRequest = 32,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5, 0, 0, 0),
                Source = Images.Icon_Edit.Get(),
                GestureRecognizers = { tapGestureRecognizer },
                IsVisible = true
            };

            // Header grid, one row 70 high, with three star columns weighted by ScreenWidthCol_2,
            // ScreenWidthCol_8 and ScreenWidthCol_2: puff icon, name block, edit icon.
            Grid grid = new Grid()
            {
                HeightRequest = 70,
                MinimumHeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(App.Screen.ScreenWidthCol_8, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star)
            });
            // Spray button colours: gray for up, down and tap when the link was down at build
            // time, otherwise the fragrance colour; the disable state has its own fixed colour.
            // SetControlPanelData rebuilds both ColorStates the same way on each refresh.
            BtnTestSpray = new ButtonRound()
            {
                Style = StyleApp.ButtonRoundStyle,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0),
                Text = L10n.Traslate("device.controlpanelview.btntestspray"),
                TextColor = new ColorState()
                {
                    {
                        "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "disable",
                        StyleApp.ButtonTextColorDisable
                    }
                },
                StrokeColor = new ColorState()
                {
                    {
                        "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                        ModelData.GetFragranceColor()
                    },
                    {
                        "disable",
                        StyleApp.ButtonStrokeColorDisable
                    }
                }
            };
            BtnTestSpray.OnClick += BtnTestSpray_OnClick;

            // The airflow icon, caption, status label and BtnAirFlow are all created hidden.
            // SetAirflowData still keeps the status label text current, and the button keeps its
            // click handler.
            Image AirflowIcon = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 34,
                WidthRequest = 22,
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(5, 2),
                Source = Images.Icon_Air_Flow_Sensor.Get(),
                IsVisible = false
            };

            Label LblAirflowIcon = new Label()
            {
                Margin = new Thickness(0, 0, 0, 0),
                Text = L10n.Traslate("device.controlpanelview.airflowsensor"),
                Style = StyleApp.NormalLabelStyleDark,
                FontSize = App.Screen.GetFontSize(10.0),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
            LblStatusAirflowSensor = new Label()
            {
                Margin = new Thickness(0, 0, 0, 0),
                Text = L10n.Traslate(""),
                Style = StyleApp.NormalLabelStyle,
                FontSize = App.Screen.GetFontSize(10.0),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            // Left column of the button row. The negative spacing pulls the airflow caption block
            // and BtnAirFlow closer together vertically.
            StackLayout leftButtonContainer = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                Spacing = -2,
                Children =
                        {
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                Children =
                                {
                                    AirflowIcon,
                                    new StackLayout()
                                    {
                                        Padding = new Thickness(0),
                                        Margin = new Thickness(0),
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.Start,
                                        Orientation = StackOrientation.Vertical,
                                        Spacing = -3,
                                        Children =
                                        {
                                            LblAirflowIcon,
                                            LblStatusAirflowSensor
                                        }
                                    },
                                }
                            },
                            (BtnAirFlow = new ButtonRoundAnimated()
                            {
                                Style = StyleApp.ButtonRoundAnimatedStyle,
                                VerticalOptions = LayoutOptions.End,
                                Margin = new Thickness(0, 3, 0, 0),
                                Text = L10n.Traslate("device.controlpanelview.btnairflow"),
                                TextColor = new ColorState()
                                {
                                    {
                                        "up",
                                         StyleApp.ColorRed
                                    },
                                    {
                                        "down",
                                        StyleApp.ColorRed
                                    },
                                    {
                                        "tap",
                                        StyleApp.ColorRed
                                    },
                                    {
                                        "disable",
                                        StyleApp.ButtonTextColorDisable
                                    }
                                },
                                StrokeColor = new ColorState()
                                {
                                    {
                                        "up",
                                         StyleApp.ColorRed
                                    },
                                    {
                                        "down",
                                         StyleApp.ColorRed
                                    },
                                    {
                                        "tap",
                                         StyleApp.ColorRed
                                    },
                                    {
                                        "disable",
                                        StyleApp.ButtonTextColorDisable
                                    }
                                },
                                IsVisible = false
                            })
                        }
            };
            // BtnAirFlow is assigned inside the container initializer above, so its handler can
            // only be attached after the container is built.
            BtnAirFlow.OnClick += BtnAirFlow_OnClick;
            StackLayout rightButtonContainer = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                Children =
                        {
                            BtnTestSpray
                        }
            };
            // Column 0 gets the puff icon, column 1 the name editor, name, connection status and
            // last-sync stack, and column 2 the edit icon.
            grid.Children.Add(icon, 0, 0);
            grid.Children.Add(new StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 0.0,
                Children =
                    {
                        TxtNombre,
                        LblNombreDispositivo,
                        LblStatusPuff,
                        LblLastSync
                    }
            }, 1, 0);
            grid.Children.Add(IconEdit, 2, 0);

            // Rounded backdrop; relativePrincipal places it 70 from the top, under the body.
            FrameRound frameRound = new FrameRound();
            // Main body, top to bottom: the refill ring; the airflow and spray button row, pulled
            // up into the ring by a negative top margin of 15; the intensity caption; and the row
            // with pause and the five-step intensity selector.
            StackLayout mainFragrance = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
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
                                new Label() { HorizontalOptions = LayoutOptions.FillAndExpand },
                                rightButtonContainer
                            }
                        },
                        new Label()
                        {
                            Text = L10n.Traslate("device.wifi.devicecontrolpanelview.lblintensity"),
                            Style = StyleApp.NormalLabelStyleDark,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.End
                        },
                         new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(10, 0, 10, 10),
                                VerticalOptions = LayoutOptions.End,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                     (BtnPause = new ButtonCircle()
                                     {
                                         Style = StyleApp.ButtonCircleOffToggleStyle,
                                         HorizontalOptions = LayoutOptions.Start,
                                         WidthRequest =  40,
                                          HeightRequest = 40,
                                          VerticalOptions = LayoutOptions.Center,
                                          ButtonType =  TipoBoton.NONE,
                                          Text = L10n.Traslate("device.wifi.devicecontrolpanelview.lblpause")
                                     }),
                                      (BtnIntensity = new ButtonIntensity()
                                      {
                                          Style = StyleApp.ButtonIntensityStyle,
                                          HeightRequest = 40,
                                          HorizontalOptions = LayoutOptions.FillAndExpand,
                                          VerticalOptions = LayoutOptions.Center,
                                          Elements =
                                          new string[]{"1", "2", "3", "4", "5" }
                                      })
                                }
                            }
                    }
            };
            // Intensity segments "1" to "5" sit at indexes 0 to 4; BtnIntensity_OnClick stores
            // index plus one as Frecuency, and the refresh selects Frecuency minus one.
            BtnIntensity.OnClick += BtnIntensity_OnClick;
            BtnPause.OnClick += BtnPause_OnClick;
            RelativeLayout relativePrincipal = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The header grid is 80 high and starts at 0, the frame starts at 70, so the bottom 10
            // units of the header overlap the frame's top edge. The body starts at 80 and fills
            // the rest.
            relativePrincipal.Children.Add(frameRound, Constraint.Constant(0.0), Constraint.Constant(70.0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - 70));
            relativePrincipal.Children.Add(grid, Constraint.Constant(0.0), Constraint.Constant(0.0), Constraint.RelativeToParent(p => p.Width), Constraint.Constant(80.0));
            relativePrincipal.Children.Add(mainFragrance, Constraint.Constant(0.0), Constraint.Constant(80.0), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height - 80));
            // RaiseChild draws the body above both the frame and the header grid, which were added
            // after the frame.
            relativePrincipal.RaiseChild(mainFragrance);

            Children.Add(relativePrincipal);

            // GetFragrance runs off the main thread. SetControlPanelData posts all its control
            // changes through BeginInvokeOnMainThread, so it can be called from here. A null
            // result makes the refresh show the no-refill state and the reload prompt.
            Task.Factory.StartNew(async () =>
            {
                ModelData.FraganciaActual = await BluetoothControlPanelController.Instance.GetFragrance();
                SetControlPanelData();
            });
        }

        /// <summary>
        /// Validates the fragrance exist.
        /// </summary>
        private void ValidateFragranceExist()
        {
            // Only a missing fragrance raises the prompt. If a fragrance is loaded but the device
            // reports no FraganciaId, the ring shows the no-refill text with no dialog.
            if (ModelData.FraganciaActual == null)
            {
                ShowPopUpReloadRefill();
            }
        }

        /// <summary>
        /// Handles the OnClick event of the BtnPause control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnPause_OnClick(object sender, EventArgs e)
        {
            // Toggle true means paused: state 0 is stored and 0 is sent; otherwise 1, for running.
            // The state is written to the model before the send, so the next refresh shows it
            // without waiting for a device report.
            ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = (byte?)(BtnPause.Toggle ? 0 : 1);
            BluetoothControlPanelController.Instance.BluetoothSendActivarDispenser(BtnPause.Toggle ? (byte)0 : (byte)1);
            // A paused dispenser has no intensity, so the selection is cleared. After resuming it
            // stays at -1 until a refresh selects Frecuency minus one or the user taps a segment.
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0)
            {
                BtnIntensity.IndexSelected = -1;
            }
        }

        /// <summary>
        /// Handles the OnClick event of the BtnIntensity control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnIntensity_OnClick(object sender, EventArgs e)
        {
            // Re-entrancy guard: a tap while a send is running returns at once. Only the check and
            // the set happen under the lock; the background task below clears the flag.
            // SetControlPanelData also reads isExecute and leaves the hourglass to this task while
            // it is set.
            lock (isExecuteLock)
            {
                if (isExecute)
                {
                    return;
                }
                isExecute = true;
            }
            //Mostrar pantalla reloj
            NavigationPageComponent.Instance.ShowHourglass();
            // IndexSelected is zero-based and Frecuency is one-based. Example: the third segment,
            // index 2, stores Frecuency 3. The old value comes back if the send fails.
            byte frecuenciaAnterior = ModelData.EquipoSeleccionado.Frecuency;
            ModelData.EquipoSeleccionado.Frecuency = (byte)(BtnIntensity.IndexSelected + 1);
            // Picking an intensity while paused resumes the dispenser first. It sends 1, marks the
            // state running and releases the pause toggle, so the model, the device and the
            // buttons agree.
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0)
            {
                BluetoothControlPanelController.Instance.BluetoothSendActivarDispenser(1);
                ModelData.EquipoSeleccionado.EstadoActual.Datos.EstadoDispenser = 1;
                BtnPause.Toggle = false;
            }

            // The schedule grid is fetched, stored on the controller as GridData and sent back.
            // SendScheduleInterval's result decides whether the new intensity stays.
            Task.Factory.StartNew(async () =>
            {
                // An exception from either call leaves enviado false, so it takes the same path as
                // a refused send.
                bool enviado = false;
                try
                {
                    BluetoothControlPanelController.Instance.GridData = await BluetoothControlPanelController.Instance.GetScheduleGrid(false);
                    enviado = await BluetoothControlPanelController.Instance.SendScheduleInterval(BluetoothControlPanelController.Instance.GridData, false);
                }
                catch { }
                // The dispenser did not get the new intensity, so the old one is shown again.
                if (!enviado)
                {
                    // The model is restored on the pool thread and the control on the main thread.
                    // Example: old Frecuency 2, a tap on index 4 whose send fails puts Frecuency
                    // back to 2 and the selection back to index 1.
                    ModelData.EquipoSeleccionado.Frecuency = frecuenciaAnterior;
                    Device.BeginInvokeOnMainThread(() => BtnIntensity.IndexSelected = frecuenciaAnterior - 1);
                }
                // The flag and the hourglass are released on every outcome, success or failure.
                isExecute = false;
                NavigationPageComponent.Instance.HideHourglass();
            });
        }

        /// <summary>
        /// Footer row, left to right: advanced setup, shop, change refill. SetControlPanelData
        /// enables the first and last only while connected; ShopButton is never disabled there.
        /// </summary>
        public override View CreateFooter()
        {
            return new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    AdvanceSetupButton,
                    ShopButton,
                    Changebutton
                }
            };
        }

        /// <summary>
        /// Airflow taps use the button path of SetAirflowData, which may prompt and send the sensor
        /// command. The refresh path only updates the label and the first-time prompt.
        /// </summary>
        private void BtnAirFlow_OnClick(object sender, EventArgs e)
        {
            SetAirflowData(true);
        }

        /// <summary>
        /// Handles the OnClick event of the BtnTestSpray control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void BtnTestSpray_OnClick(object sender, EventArgs e)
        {
            // The eye warning is skipped once the user has opted out through SaveNotWarningEyes.
            // The spray steps run on the main thread because they change the button's text and
            // touch state.
            if (ModelData.NotWarningEyes)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // IsBussy blocks Changebutton_OnClick until the puff call returns. Touch is
                    // off during the send and comes back only if the call reports a connection, so
                    // after a failed puff the button stays untouchable.
                    IsBussy = true;
                    BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntesting");
                    BtnTestSpray.EnableTouchEvents = false;
                    var isconneted = await BluetoothControlPanelController.Instance.BluetoothSendPuffInmediatoAsync();
                    BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntestspray");
                    BtnTestSpray.EnableTouchEvents = isconneted;
                    IsBussy = false;
                });
            }
            else
            {
                // Dialog results: 1 sprays once and keeps the warning for next time; 2 saves the
                // opt-out and then sprays; any other result does nothing.
                NavigationPageComponent.Instance.ShowDialog(string.Empty, L10n.Traslate("dialog_message_30_warning_eyes"), string.Empty, async (result) =>
                {
                    if ((int)result == 1)
                    {
                        IsBussy = true;
                        BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntesting");
                        BtnTestSpray.EnableTouchEvents = false;
                        var isconneted = await BluetoothControlPanelController.Instance.BluetoothSendPuffInmediatoAsync();
                        BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntestspray");
                        BtnTestSpray.EnableTouchEvents = isconneted;
                        IsBussy = false;
                    }
                    if ((int)result == 2)
                    {
                        // The opt-out is saved before the puff, so it holds even if the puff
                        // fails.
                        BluetoothControlPanelController.Instance.SaveNotWarningEyes(true);
                        IsBussy = true;
                        BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntesting");
                        BtnTestSpray.EnableTouchEvents = false;
                        var isconneted = await BluetoothControlPanelController.Instance.BluetoothSendPuffInmediatoAsync();
                        BtnTestSpray.Text = L10n.Traslate("device.controlpanelview.btntestspray");
                        BtnTestSpray.EnableTouchEvents = isconneted;
                        IsBussy = false;
                    }
                }, L10n.Traslate("show_dialog_boton_30_warning_eyes_ok"), L10n.Traslate("show_dialog_boton_30_warning_eyes_dont"), MediaApp.Images.Icon_Warning.Get(), "", "");
            }
        }

        /// <summary>
        /// Handles the OnClick event of the AdvanceSetupButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void AdvanceSetupButton_OnClick(object sender, EventArgs e)
        {
            // Opens the schedule page. Unlike the refill change, it does not check IsBussy.
            NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionView(), true, true);
        }

        /// <summary>
        /// Handles the OnClick event of the ShopButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ShopButton_OnClick(object sender, EventArgs e)
        {
            // Opens the shop address through the system manager. The refresh does not disable this
            // button, so it stays usable while disconnected.
            ManagerController.SystemManager.OpenUrl("https://www.fragrance-shop.example");
        }

        /// <summary>
        /// Handles the OnClick event of the Changebutton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void Changebutton_OnClick(object sender, EventArgs e)
        {
            // Ignored while a test spray is running. Otherwise the controller's pending Commands
            // list is cleared before fragrance selection opens.
            if (!IsBussy)
            {
                BluetoothControlPanelController.Instance.Commands.Clear();
                NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), false, true);
            }

        }

        /// <summary>
        /// Handles the OnClick event of the GuardarNombre control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void GuardarNombre_OnClick(object sender, EventArgs e)
        {
            // A name shorter than two characters after trimming, blank included, gets a warning
            // dialog whose result is ignored. The editor stays open for another try.
            if (string.IsNullOrEmpty(TxtNombre.Text.Trim()) || TxtNombre.Text.Trim().Length < 2)
            {
                NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_9_edit_name_wrong"), string.Empty, string.Empty, (result) =>
                {
                    int selected = (int)result;
                }, L10n.Traslate("show_dialog_boton_settings"), string.Empty, MediaApp.Images.Icon_Warning.Get(), "", "");
            }
            else
            {
                // Sends the trimmed, upper-cased name with the device's current LocacionId and
                // UbicacionId unchanged, and asks for the Bluetooth side to be updated too. A null
                // result keeps the old model, so the refresh below shows the old name.
                IOT_EquipoDto _Equipo = await BluetoothControlPanelController.Instance.SetDeviceParams(ModelData.EquipoSeleccionado, TxtNombre.Text.Trim().ToUpper(), ModelData.EquipoSeleccionado.LocacionId, ModelData.EquipoSeleccionado.UbicacionId, actualizarBluetooth: true);
                if (_Equipo != null)
                {
                    ModelData.EquipoSeleccionado = _Equipo;
                }

                // On the main thread the editor is hidden, the label and edit icon return, and
                // SetControlPanelData redraws the name from the possibly replaced
                // EquipoSeleccionado.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblNombreDispositivo.IsVisible = true;
                    IconEdit.IsVisible = true;
                    TxtNombre.IsVisible = false;
                    SetControlPanelData();
                });
            }
        }

        /// <summary>
        /// Called when [appearing].
        /// </summary>
        public override void OnAppearing()
        {
            // StartService on the shared controller runs every time the page appears, not only on
            // first display.
            base.OnAppearing();
            BluetoothControlPanelController.Instance.StartService();
        }

        /// <summary>
        /// Refresh entry point from the base page. It runs the same guarded SetControlPanelData as
        /// the constructor's startup task, so a refresh that overlaps one already running is
        /// dropped.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();
            SetControlPanelData();
        }

        /// <summary>
        /// Sends 1 when the last reported sensor state is 0, otherwise 0; a missing state does not
        /// equal 0, so it sends 0. The button animation runs for three minutes, and the label shows
        /// the activating text until a later SetAirflowData call rewrites it.
        /// </summary>
        private void ActivateAirFlowSenseor()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                BluetoothControlPanelController.Instance.BluetoothSendActivarSensorFluejoAire((ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0) ? (byte)1 : (byte)0);
                BtnAirFlow.Start(new TimeSpan(0, 3, 0));
                LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowactivating");
            });
        }

        /// <summary>
        /// Sets the control panel data.
        /// </summary>
        private void SetControlPanelData()
        {
            //Usar configuracion por bluetooth
            ConnectionStatus status;
            // Only one refresh runs at a time. A call while the flag is set returns with nothing
            // done, so its data waits for a later refresh. The flag is cleared through the main
            // thread further down.
            lock (isExecuteSetControlPanelDataLock)
            {
                if (isExecuteSetControlPanelData)
                {
                    return;
                }
                isExecuteSetControlPanelData = true;
            }

            status = BluetoothControlPanelController.Instance.BluetoothGetStatusEnum();

            // With no selected device or with a dialog on screen, nothing is recomputed or
            // redrawn; only the flag reset and the hourglass step below run. porcentage is reset
            // to 0 first, so an exception before it is assigned leaves the refill at 0 percent.
            if (ModelData.EquipoSeleccionado != null && !NavigationPageComponent.Instance.IsShowingDialog())
            {
                porcentage = 0;
                try
                {
                    // Ticks are 100-nanosecond units, so dt is the time since the last device
                    // state report; its TotalSeconds is what GetHora receives. A state the device
                    // has not reported yet has no Hora and counts as midnight.
                    long dt = DateTime.Now.Ticks - ModelData.EquipoSeleccionado.EstadoActual.Fecha.Ticks;
                    var horaActividad = ModelData.EquipoSeleccionado.EstadoActual.Datos.Hora != null ? ModelData.EquipoSeleccionado.EstadoActual.Datos.GetHora(TimeSpan.FromTicks(dt).TotalSeconds) : TimeSpan.Zero;
                    double? dias;
                    // dias is Dia plus the part of a day in horaActividad. Example: Dia 3 and
                    // horaActividad 06:00 give 3.25. A missing Dia keeps dias null.
                    dias = ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia != null ? (double?)ModelData.EquipoSeleccionado.EstadoActual.Datos.Dia : null;
                    dias = (dias != null) ? dias + horaActividad.TotalDays : null;
                    // Folds the running day count into a 1..7 range in whole weeks. Example: dias
                    // 10.4 gives semanas = (int)(9.4 / 7) = 1, then dias = 3.4 and diaS = 3. When Dia
                    // is null, dias stays null and diaS is 0, so the refill level below is still
                    // computed.
                    var semanas = (int)((dias.GetValueOrDefault() - 1) / 7.0);
                    dias = dias - semanas * 7;
                    int diaS = (int)dias.GetValueOrDefault();
                    // Refill left, as a whole percent: (MaximoDisparos - ContadorDisparos) * 100 /
                    // MaximoDisparos, with integer division. Example: maximum 3000 and counter
                    // 2250 give 75000 / 3000 = 25. If either counter is null, restante is null and
                    // Convert.ToSingle turns it into 0. A MaximoDisparos of 0 throws on the
                    // division, and the catch leaves porcentage at 0.
                    int? dcrest = (ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos != null && ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos != null) ? (int)((ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos - ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos) * 100) : (int?)null;
                    int? maximoDisparo = ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos != null ? (int)ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos : (int?)null;
                    int? restante = dcrest != null && maximoDisparo != null ? (int?)(dcrest.GetValueOrDefault() / maximoDisparo.GetValueOrDefault()) : new int?();
                    porcentage = Convert.ToSingle(restante);
                    var date = ModelData.EquipoSeleccionado.EstadoActual?.Fecha.ToString(L10n.Traslate("format_fecha_time_short"));
                    // diaS picks the weekday key dia_semana_1 to dia_semana_7, or dia_semana_0
                    // when Dia is missing; the time uses the localized short hour pattern.
                    string tiempo = L10n.Traslate("dia_semana_" + diaS) + " - " + horaActividad.ToString(L10n.Traslate("format_hora_short"));
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.Alimentacion == 1)
                    {
                        string conectado = L10n.Traslate("layouts_device_devicecontrolpanelview_battery_conectado");
                    }
                    else
                    {
                        string desconectado = string.Format(L10n.Traslate("layouts_device_devicecontrolpanelview_battery_desconectado"),
                            ModelData.EquipoSeleccionado.BatteryPercent.ToString());
                    }
                    var dparcial = string.Format("{0} {1}",
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos.ToString(),
                        L10n.Traslate("layouts_device_devicecontrolpanelview_puffs_desc"));
                    var porcentaje = string.Format("{0}% {1}", porcentage.ToString(), L10n.Traslate("layouts_device_devicecontrolpanelview_liquid_desc"));
                }
                catch (Exception ex)
                {
                    // The error goes to App Center, and the UI update below still runs with
                    // whatever value porcentage had reached.
                    Crashes.TrackError(ex);
                }
                // All control changes run on the main thread. status is read again there, so the
                // colours match the connection at drawing time rather than at the start of the
                // refresh.
                Device.BeginInvokeOnMainThread(() =>
                {
                    status = BluetoothControlPanelController.Instance.BluetoothGetStatusEnum();


                    // Every control that talks to the device, plus the edit icon, is enabled only
                    // while BluetoothIsConnected reports true.
                    BtnAirFlow.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    BtnIntensity.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    BtnPause.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    BtnTestSpray.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    AdvanceSetupButton.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    Changebutton.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();
                    IconEdit.IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected();

                    // Redraws the name from the model, so a rename saved through
                    // GuardarNombre_OnClick appears here.
                    LblNombreDispositivo.Text = ModelData.EquipoSeleccionado.Nombre.ToUpper();
                    LblStatusPuff.Text = BluetoothControlPanelController.Instance.BluetoothGetStatus();
                    // Red marks a disconnected link; every other status is shown in gray.
                    LblStatusPuff.TextColor = BluetoothControlPanelController.Instance.BluetoothGetStatusEnum() == ConnectionStatus.Disconnected ? Color.Red : StyleApp.ColorGray;

                    LblLastSync.Text = L10n.Traslate("device.controlpanelview.lastsync") + " " + ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper();
                    // Refresh path of SetAirflowData: it sets the label and may show the
                    // first-time airflow prompt, but never sends a command.
                    SetAirflowData();
                    // The low battery flag changes only when Alimentacion is not 1; at 1 it keeps
                    // its last value. Example: at 20 percent it turns on, at 21 it turns off.
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.Alimentacion != 1)
                    {
                        NavigationPageComponent.Instance.LowBatIsVisible = ModelData.EquipoSeleccionado.BatteryPercent <= 20;
                    }
                    // Pause shows as on only for state 0. In state 1 the selection follows the
                    // one-based Frecuency, so Frecuency 3 selects index 2. Any other state, null
                    // included, clears the selection.
                    BtnPause.Toggle = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 0;
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoDispenser == 1)
                    {
                        BtnIntensity.IndexSelected = ModelData.EquipoSeleccionado.Frecuency - 1;
                    }
                    else
                    {
                        BtnIntensity.IndexSelected = -1;
                    }
                    // Colour sets are rebuilt on each refresh from the status read above: gray for
                    // up, down and tap when disconnected, with fixed disable colours in every
                    // case.
                    BtnTestSpray.StrokeColor = new ColorState()
                        {
                            {
                                "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "disable",
                                StyleApp.ButtonStrokeColorDisable
                            }
                        };
                    BtnTestSpray.TextColor = new ColorState()
                        {
                            {
                                "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "disable",
                                StyleApp.ButtonTextColorDisable
                            }
                        };
                    // For pause and intensity, only the pressed (down) colour uses the fragrance;
                    // up and tap use the app's button colours. The selected intensity segment uses
                    // the fragrance colour when up instead.
                    BtnPause.ButtonColor = new ColorState()
                        {
                            {
                                "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                  StyleApp.ButtonBackgroundColorUp
                            },
                            {
                                "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                StyleApp.ButtonBackgroundColorTap
                            },
                            {
                                "disable",
                                StyleApp.ButtonBackgroundColorDisable
                            }
                        };
                    BtnIntensity.ButtonColor = new ColorState()
                        {
                            {
                                "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                StyleApp.ButtonBackgroundColorUp
                            },
                            {
                                "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "tap", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                StyleApp.ButtonBackgroundColorTap
                            },
                            {
                                "disable", StyleApp.ButtonBackgroundColorDisable
                            }
                        };
                    BtnIntensity.ButtonColorSelected = new ColorState()
                        {
                            {
                                "up", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                ModelData.GetFragranceColor()
                            },
                            {
                                "down", status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                StyleApp.ButtonBackgroundColorDown
                            },
                            {
                                "tap",  status == ConnectionStatus.Disconnected ? StyleApp.ColorGray :
                                StyleApp.ButtonBackgroundColorTap
                            },
                            {
                                "disable",
                                StyleApp.ButtonBackgroundColorDisable
                            }
                        };
                    // The ring shows a refill only when a fragrance is loaded and the device
                    // reports a FraganciaId. Otherwise it shows the no-refill text and its
                    // Porcentaje is set to null instead of a number.
                    if (ModelData.FraganciaActual != null && ModelData.EquipoSeleccionado.EstadoActual?.Datos?.FraganciaId != null)
                    {
                        // Low-refill prompts start at 5 percent or less. At exactly 0 with a shot
                        // counter of 0, the reload prompt appears. Any other 0, including one from
                        // missing counters, and every level from 1 to 5 get the reorder prompt.
                        // Negative levels, from a counter above the maximum, also land here.
                        // Example: 4 percent gives the reorder prompt.
                        if (porcentage <= 5)
                        {
                            if (porcentage == 0)
                            {
                                if (ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos == 0)
                                {
                                    ShowPopUpReloadRefill();
                                }
                                else
                                {
                                    ShowPopUpReorderRefill();
                                }
                            }
                            else
                            {
                                ShowPopUpReorderRefill();
                            }
                        }
                        circleProgress.Text = "";
                        // Zero or negative levels draw an empty ring; 25 percent draws 0.25 of it.
                        circleProgress.Porcentaje = porcentage > 0 ? porcentage / 100f : 0f;
                        // A missing fragrance name, refill type or shot option each show as empty
                        // text rather than failing.
                        circleProgress.TextFragrance = ModelData.FraganciaActual != null && ModelData.FraganciaActual.Nombre != null ? ModelData.FraganciaActual.Nombre.ToUpper() : "";
                        circleProgress.TextDesc = ModelData.FraganciaActual != null && ModelData.FraganciaActual.TipoRefill != null ? ModelData.FraganciaActual.TipoRefill.ToUpper() : "";
                        circleProgress.TextSize = ModelData.FraganciaActual != null && ModelData.FraganciaActual.OpcionDisparo != null ? ModelData.FraganciaActual.OpcionDisparo.ToUpper() : "";
                        circleProgress.BarUpColor = new ColorState(status == ConnectionStatus.Disconnected ? StyleApp.ColorGray : ModelData.GetFragranceColor());
                    }
                    else
                    {
                        circleProgress.Text = L10n.Traslate("device.changefragrance.norefillselected");
                        circleProgress.Porcentaje = null;
                        circleProgress.TextFragrance = "";
                        circleProgress.TextDesc = "";
                        circleProgress.TextSize = "";
                        // Prompts for a refill only when no fragrance is loaded at all;
                        // ShowPopUpReloadRefill itself stays quiet while another dialog is up.
                        ValidateFragranceExist();
                    }
                });
            }

            // The flag is cleared by a main-thread post queued after the UI update above, not
            // directly on the calling thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                isExecuteSetControlPanelData = false;
            });

            // While an intensity send runs, that task owns the hourglass, so this refresh leaves
            // it alone.
            lock (isExecuteLock)
            {
                if (isExecute)
                {
                    return;
                }
            }

            status = BluetoothControlPanelController.Instance.BluetoothGetStatusEnum();
            // The hourglass goes away once the link settles as Connected or Disconnected; any
            // other status keeps it on screen or shows it again.
            if (status == ConnectionStatus.Disconnected || status == ConnectionStatus.Connected)
            {
                NavigationPageComponent.Instance.HideHourglass();
                return;
            }
            NavigationPageComponent.Instance.ShowHourglass();
        }

        /// <summary>
        /// Sets the airflow data.
        /// </summary>
        private void SetAirflowData(bool IsDesdeBoton = false)
        {


            // Refresh path: it never sends a command, only updates the label and at most shows the
            // first-time prompt. It stops at once while any dialog is showing, so it does not
            // stack prompts.
            if (!IsDesdeBoton)
            {
                //No mostrar configuracion

                if (NavigationPageComponent.Instance.IsShowingDialog() == true)
                {
                    return;
                }
                //Si no hay habilitado no mostrar acciones
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorSwitch == 0)
                {
                    // With both the sensor switch and the sensor at 0, the disconnect text is
                    // shown in red and the first-time prompt is skipped.
                    if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0)
                    {
                        LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowdisconnect").ToUpper();
                        LblStatusAirflowSensor.TextColor = StyleApp.ColorRed;
                        return;
                    }
                }

                //Verificar si es primera vez
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0 && !NavigationPageComponent.Instance.IsNotNow)
                {
                    // The first-time prompt appears on each refresh while the sensor is 0, until
                    // result 2 sets IsNotNow on the shared navigation component. Result 1 runs the
                    // button path, as if BtnAirFlow had been tapped.
                    NavigationPageComponent.Instance.ShowDialog22_Airflow((result) =>
                    {
                        if ((int)result == 1)
                        {
                            BtnAirFlow_OnClick(null, null);
                        }
                        if ((int)result == 2)
                        {
                            NavigationPageComponent.Instance.IsNotNow = true;
                        }
                    }, false);
                }

                // The label is set even while the prompt is still open. This path upper-cases the
                // text; the button path below does not.
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0)
                {
                    LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowinactive").ToUpper();
                }
                else
                {
                    LblStatusAirflowSensor.Text = L10n.Traslate("device.controlpanelview.airflowactivated").ToUpper();
                }

                LblStatusAirflowSensor.TextColor = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0 ? StyleApp.ColorRed : StyleApp.ColorGrayLigth;
                return;
            }

            //Configura
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorSwitch == 0)
            {
                //Buscar si esta activado el sensor
                if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0)
                {
                    // With the switch and the sensor both at 0, the dialog opens with its last
                    // argument true and the method returns without sending anything. Result 1 only
                    // waits two seconds; result 2 sets IsNotNow.
                    NavigationPageComponent.Instance.ShowDialog22_Airflow(async (result) =>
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

            //Si es primera vez
            if (ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0)
            {
                // Sensor at 0 with the switch not at 0, null included: result 1 sends the toggle
                // through ActivateAirFlowSenseor. This prompt does not check IsNotNow, so it
                // appears on every tap while the sensor is 0.
                NavigationPageComponent.Instance.ShowDialog22_Airflow((result) =>
                {
                    if ((int)result == 1)
                    {
                        ActivateAirFlowSenseor();
                    }
                    if ((int)result == 2)
                    {
                        NavigationPageComponent.Instance.IsNotNow = true;
                    }
                }, false);
            }

            // Set right after the dialog opens, before any answer; ActivateAirFlowSenseor later
            // overwrites it with the activating text.
            LblStatusAirflowSensor.Text = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0 ? L10n.Traslate("device.controlpanelview.airflowinactive") : L10n.Traslate("device.controlpanelview.airflowactivated");
            LblStatusAirflowSensor.TextColor = ModelData.EquipoSeleccionado.EstadoActual?.Datos?.EstadoSensorAire == 0 ? StyleApp.ColorRed : StyleApp.ColorGrayLigth;
        }

        /// <summary>
        /// Refill-change dialog, raised when the level and the shot counter are both 0 or when no
        /// fragrance is loaded. Result 1 opens FragranceAddView and result 2 opens
        /// FragranceSelectionView. It is skipped while any dialog is showing, so repeated refreshes
        /// do not stack it.
        /// </summary>
        private void ShowPopUpReloadRefill()
        {
            if (NavigationPageComponent.Instance.IsShowingDialog() == true)
            {
                return;
            }
            //AUTOCHANGE REMINDER
            NavigationPageComponent.Instance.ShowDialog(string.Empty, L10n.Traslate("dialog_message_23_notice_refill_change"), string.Empty, (result) =>
            {
                if ((int)result == 1)
                {
                    NavigationPageComponent.Instance.GotoNextPage(new FragranceAddView(false), true, true);
                }
                if ((int)result == 2)
                {
                    //Mostrar dialogo sleccion frangrancia
                    NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), true, true);
                }
            }, L10n.Traslate("show_dialog_boton_23_notice_refill_change_new"), L10n.Traslate("show_dialog_boton_23_notice_refill_change_prev"), Images.Icon_Load_Refill.Get(), "", "");
        }

        /// <summary>
        /// Reorder dialog for a low refill; the caller has already checked that FraganciaActual is
        /// not null. It appears only when the fragrance has a UsuarioFragancia whose
        /// RemindMeLaterTimeReorder is false.
        /// </summary>
        private void ShowPopUpReorderRefill()
        {
            if (NavigationPageComponent.Instance.IsShowingDialog() == true)
            {
                return;
            }
            //AUTOCHANGE REMINDER    
            if ((ModelData.FraganciaActual.UsuarioFragancia != null && !ModelData.FraganciaActual.UsuarioFragancia.RemindMeLaterTimeReorder) && !NavigationPageComponent.Instance.IsShowingDialog())
            {
                // Result 1 opens the shop address. Result 2 stores what the WiFi controller's
                // SetRemindMeLaterTimeReorder returns, and while that value is true later
                // refreshes skip this dialog. Any other result leaves the flag as it is, so the
                // dialog comes back on the next low-refill refresh.
                NavigationPageComponent.Instance.ShowDialog(string.Empty, L10n.Traslate("dialog_message_19_time_to_reorder"), string.Empty, async (result) =>
                {
                    if ((int)result == 1)
                    {
                        ManagerController.SystemManager.OpenUrl("https://www.fragrance-shop.example");
                    }

                    if ((int)result == 2)
                    {
                        ModelData.FraganciaActual.UsuarioFragancia.RemindMeLaterTimeReorder = await WiFiControlPanelController.Instance.SetRemindMeLaterTimeReorder();
                    }
                }, L10n.Traslate("show_dialog_boton_19_time_to_reorder_now"), L10n.Traslate("show_dialog_boton_19_time_to_reorder_later"), MediaApp.Images.Icon_Warning.Get(), "", "");

            }
        }
    }
}
