/*
 * Shows and changes the fragrance loaded in the selected device, and lists the user's other
 * fragrances so one can be swapped in. The constructor builds every control from whatever
 * ModelData holds at that moment, shows the hourglass, then starts a background task that reloads
 * the current fragrance and calls SetFragranceData and SetLibrary. Those two methods fetch data
 * off the UI thread and marshal all control updates through BeginInvokeOnMainThread, and between
 * them they hide the hourglass again. Delete, rename and library taps all write results back into
 * ModelData.EquipoSeleccionado.EstadoActual.Datos and ModelData.FraganciaActual, then re-run
 * SetFragranceData so the ring and labels follow the shared model.
 */
using ZaldaNex.com.controller;
using ZaldaNex.com.layout.device.bluetooth;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.gq.localize;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.style;
using ZaldaNex.com.dto;

namespace ZaldaNex.com.layout.device
{
    /// <summary>
    /// The page is a vertical stack of two RelativeLayouts added to Children: first a
    /// header-plus-current-fragrance panel, then a scrollable two-column library grid. The footer
    /// is built separately by CreateFooter.
    /// </summary>
    public class FragranceSelectionView : ContentPageBase
    {
        /// <summary>
        /// The header and current-fragrance labels are created once in the constructor and only
        /// have their Text, TextColor or IsVisible rewritten later by SetFragranceData.
        /// </summary>
        Label LblNombreDispositivo;
        Label LblStatusPuff;
        Label LblLastSync;
        Label LblNoFragrance;
        Label LblCurrentFragranceName;
        Label LblCurrentFragranceDesc;
        Label LblCurrentFragranceSize;
        Label LblCurrentFragranceDate;

        /// <summary>
        /// Entry that takes the place of LblNombreDispositivo while the device is being renamed. It
        /// starts hidden, the IconEdit tap shows it, and GuardarNombre_OnClick hides it again.
        /// </summary>
        EntryRoundButton TxtNombre;

        /// <summary>
        /// Tapping it switches the header into rename mode. It is enabled only while the controller
        /// reports the device as connected, which SetFragranceData rechecks on every refresh.
        /// </summary>
        Image IconEdit;

        /// <summary>
        /// Ring showing how much of the refill is left. Porcentaje is a fraction from 0 to 1, or
        /// null when no fragrance is set, and in that case the ring's Text carries the "no refill
        /// selected" message instead.
        /// </summary>
        CircleProgress circleProgress;

        /// <summary>
        /// The three footer buttons are created in the constructor so CreateFooter can lay them out
        /// side by side.
        /// </summary>
        ButtonFooter AdvanceSetupButton;
        ButtonFooter ShopButton;
        ButtonFooter ControlPanelButton;

        /// <summary>
        /// Add and shop buttons always occupy row 0 of gridLibrary, and SetLibrary re-adds them
        /// after each clear.
        /// </summary>
        ButtonRound BtnShopNow;
        ButtonCircle BtnDeleteCurrentFragrance;
        ButtonCircle BtnAddFragrance;

        /// <summary>
        /// slLibrary only wraps gridLibrary so it can sit inside the ScrollView.
        /// </summary>
        StackLayout slLibrary;
        StackLayout slFragranceDataLabels;

        /// <summary>
        /// Rebuilt from scratch by SetLibrary every time the fragrance list or the current
        /// fragrance changes.
        /// </summary>
        Grid gridLibrary;       

        /// <summary>
        /// Kept as fields but only used to seed gridLibrary: one Auto row and two equal star
        /// columns.
        /// </summary>
        RowDefinitionCollection rdc;
        ColumnDefinitionCollection cdc;
        /// <summary>
        /// Remaining refill as a percentage (0–100), computed in SetFragranceData from the shot
        /// counters. It is reset to 0 before every recalculation.
        /// </summary>
        float porcentage = 0;

        /// <summary>
        /// When true, a successful fragrance change from the library moves straight on to the
        /// Bluetooth control panel instead of staying on this page.
        /// </summary>
        bool _isNew = false;
        public bool actualizarGrilla = true;
        /// <summary>
        /// Every control is built synchronously from the current ModelData, so
        /// ModelData.EquipoSeleccionado, its Nombre and EstadoActual must already be set, because
        /// they are dereferenced directly here. Fresh data arrives later through the background
        /// task at the end.
        /// </summary>
        public FragranceSelectionView(bool isNew = false)
        {
            _isNew = isNew; 

            // The hourglass stays up until SetFragranceData or SetLibrary hides it after the
            // background load.
            NavigationPageComponent.Instance.ShowHourglass();
            HeaderTitle = L10n.Traslate("device.changefragrance.title");
            WorkLayoutBackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;
            FooterIsVisible = true;
            this.BackgroundColor = StyleApp.WorkLayoutBackgroundColorDefault;

            // The enabled state is read once from the Bluetooth controller at construction and is
            // not refreshed afterwards by this page.
            this.AdvanceSetupButton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.footeradvancedsetup"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.ADVANCE_SETUP,
                IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected()
            };

            this.ShopButton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.footershop"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.SHOP_NOW
            };

            this.ControlPanelButton = new ButtonFooter()
            {
                Style = StyleApp.ButtonFooterStyle,
                Text = L10n.Traslate("device.controlpanelview.btnfootercontrolpanel"),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                ButtonType = TipoBotonFooter.CONTROL_PANEL
            };

            // The handlers navigate or open the store page. They hold no state of their own.
            AdvanceSetupButton.OnClick += AdvanceSetupButton_OnClick;
            ShopButton.OnClick += ShopButton_OnClick;
            ControlPanelButton.OnClick += ControlPanelpButton_OnClick;

            // The save icon on the entry triggers GuardarNombre_OnClick, which saves the trimmed,
            // upper-cased text.
            TxtNombre = new EntryRoundButton
            {
                Style = StyleApp.EntryRoundIconStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IconName = "fa-save",
                Text = ModelData.EquipoSeleccionado.Nombre,
                IsVisible = false
            };

            TxtNombre.OnClick += GuardarNombre_OnClick;                          

            // Upper-cased copy of the device name. It is hidden while TxtNombre is visible, so
            // only one of the two shows at a time.
            this.LblNombreDispositivo = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.TitleWhiteLabelStyle,
                Text = ModelData.EquipoSeleccionado.Nombre.ToUpper(),
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                IsVisible = true
            };

            // Initial status comes from the Bluetooth controller. SetFragranceData later replaces
            // it with FragranceSelectionController.GetStatus().
            LblStatusPuff = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                Text = BluetoothControlPanelController.Instance.BluetoothGetStatus()
            };

            // Last-sync stamp uses a 12-hour clock with AM/PM designator and abbreviated month,
            // all upper-cased. It requires EstadoActual to be non-null at construction.
            LblLastSync = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = StyleApp.SubSubTitleLabelStyle,
                Margin = new Thickness(0, 0, 0, StyleApp.GetMarginLabelPanels),
                Text = L10n.Traslate("device.controlpanelview.lastsync") + " " + ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper()
            };

            // Decorative icon placed in the first column of the header grid.
            var icon_puff = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(2, 10, 2, 2),
                Source = MediaApp.Images.Icon_Puff_White.Get()
            };
            // Tap handler for IconEdit: it hides the name label and the edit icon, and shows the
            // entry pre-filled with the current name trimmed and upper-cased, so the user edits
            // from the model value rather than from the label.
            var gest = new TapGestureRecognizer();
            gest.Tapped += (sender, e) =>
            {
                LblNombreDispositivo.IsVisible = false;
                IconEdit.IsVisible = false;

                TxtNombre.Text = ModelData.EquipoSeleccionado.Nombre.Trim().ToUpper();
                TxtNombre.IsVisible = true;
            };
            // IconEdit is created after the gesture closure that references it. That is fine
            // because the closure only runs on a tap, by which time the field is assigned.
            IconEdit = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 32,
                WidthRequest = 32,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5, 0, 0, 0),
                Source = MediaApp.Images.Icon_Edit.Get(),
            };
            IconEdit.GestureRecognizers.Add(gest);
            IconEdit.IsVisible = true;

            // Ring text is empty when a fragrance exists, so the percentage arc alone shows.
            // Otherwise it shows the localized "no refill selected" text, and the top bar takes
            // the fragrance colour from ModelData.
            circleProgress = new CircleProgress()
            {
                Margin = new Thickness(15, 10),
                WidthRequest = App.Screen.ScreenWidthCol_4,
                HeightRequest = App.Screen.ScreenWidthCol_4,
                StrokeUpWidth = 14,
                StrokeDownWidth = 8,
                Text = ModelData.FraganciaActual != null ? "" : L10n.Traslate("device.changefragrance.norefillselected"),                
                TextFragrance = "",
                TextDesc = "",
                TextSize = "",
                BarUpColor = new ColorState(ModelData.GetFragranceColor()),
                BarDownColor = new ColorState(StyleApp.ColorBarDown),
                Typeface = MediaApp.Fonts.HelveticaNeueLight.FontTypeFace()
            };

            // porcentage is still 0 at this point, so a fragrance-present ring starts empty. The
            // real value is filled in by SetFragranceData after the background load.
            if (ModelData.FraganciaActual != null)
            {
                circleProgress.Porcentaje = porcentage > 0 ? porcentage / 100 : 0;
            }
            else
            {
                circleProgress.Porcentaje = null;
            }

            // Shown only when there is no current fragrance. SetFragranceData keeps it and
            // slFragranceDataLabels mutually exclusive.
            LblNoFragrance = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StyleApp.HeaderLabelStyle,
                FontSize = App.Screen.GetFontSize(24),
                Text = L10n.Traslate("device.changefragrance.lblnorefill"),
                IsVisible = ModelData.FraganciaActual == null
            };

            // Each fragrance label is null-guarded field by field, so a missing Nombre,
            // TipoRefill, OpcionDisparo or date yields an empty label rather than an exception.
            LblCurrentFragranceName = new Label()
            {
                Margin = new Thickness(0, 1, 0, 1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StyleApp.TitleCurrentFragranceNameLabelStyle,
                Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.Nombre != null ? ModelData.FraganciaActual.Nombre.ToUpper() : "",
                IsVisible = true,
                TextColor = ModelData.GetFragranceColor()
            };

            LblCurrentFragranceDesc = new Label()
            {
                Margin = new Thickness(0, 1, 0, 1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StyleApp.TitleCurrentFragranceDescLabelStyle,
                Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.TipoRefill != null ? ModelData.FraganciaActual.TipoRefill.ToUpper() : "",
                IsVisible = true
            };

            LblCurrentFragranceSize = new Label()
            {
                Margin = new Thickness(0, 1, 0, 1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StyleApp.TitleCurrentFragranceDescLabelStyle,
                Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.OpcionDisparo != null ? ModelData.FraganciaActual.OpcionDisparo.ToUpper() : "",
                IsVisible = true
            };

            // Date of the user's fragrance record formatted day/month/two-digit year. It is empty
            // when either the record or its Fecha is absent.
            LblCurrentFragranceDate = new Label()
            {
                Margin = new Thickness(0, 1, 0, 1),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = StyleApp.TitleCurrentFragranceDescLabelStyle,
                Text = (ModelData.FraganciaActual != null && ModelData.FraganciaActual.UsuarioFragancia != null && ModelData.FraganciaActual.UsuarioFragancia.Fecha.HasValue) ? ModelData.FraganciaActual.UsuarioFragancia.Fecha.Value.ToString("dd/MM/yy") : "",
                IsVisible = true
            };

            // Delete control next to the fragrance name. It is only reachable while
            // slFragranceDataLabels is visible, which means a current fragrance exists.
            BtnDeleteCurrentFragrance = new ButtonCircle
            {
                Margin = new Thickness(0),
                ButtonType = TipoBoton.CLOSE,
                WidthRequest = (float)(App.Screen.ScreenWidthCol_1 * 0.8),
                StrokeWidth = 1,                
            };

            BtnDeleteCurrentFragrance.OnClick += BtnDeleteCurrentFragrance_OnClick;

            // Header grid fixed at 70 units high, placed in the top 80 units of
            // rlCurrentFragrance.
            Grid frameGrid = new Grid()
            {
                HeightRequest = 70,
                MinimumHeightRequest = 70,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };

            frameGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Three star columns weighted by ScreenWidthCol_2, ScreenWidthCol_8 and
            // ScreenWidthCol_2, so the columns share the width in proportion to those three
            // values.
            frameGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star) });
            frameGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_8, GridUnitType.Star) });
            frameGrid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new GridLength(App.Screen.ScreenWidthCol_2, GridUnitType.Star) });

            // Column 0 holds the icon, column 1 the name, status and last-sync stack, and column 2
            // the edit icon.
            frameGrid.Children.Add(icon_puff, 0, 0);
            frameGrid.Children.Add(new Xamarin.Forms.StackLayout()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = Xamarin.Forms.StackOrientation.Vertical,
                Spacing = 0,
                Children = {
                    new Xamarin.Forms.StackLayout()
                    {
                        // The inner horizontal row holds TxtNombre and the name label's horizontal
                        // ScrollView. Only one of them is visible at a time, and the scroll lets a
                        // long name slide instead of wrapping.
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                        Children = {
                            TxtNombre,
                            new Xamarin.Forms.ScrollView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Orientation = ScrollOrientation.Horizontal,
                                Margin = new Thickness(0,-5),
                                Content = LblNombreDispositivo
                            }
                        }
                    },
                    LblStatusPuff,
                    LblLastSync
                }

            }, 1, 0);
            frameGrid.Children.Add(IconEdit, 2, 0);

            // The negative spacing pulls the name, type, size and date lines tightly together.
            // Visibility starts from whether a current fragrance exists and is then kept by
            // SetFragranceData.
            this.slFragranceDataLabels = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 5, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_6,
                IsVisible = ModelData.FraganciaActual != null,
                Spacing = -6,
                Children = {
                    new StackLayout()
                    {
                        // The first row pairs the fragrance name, which fills the width, with the
                        // delete button pushed to the end.
                        Padding = new Thickness(0),
                        Margin = new Thickness(0,0,0,-5),
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            LblCurrentFragranceName,
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(0, 0, 10, 0),
                                HorizontalOptions = LayoutOptions.End,                                
                                Orientation = StackOrientation.Vertical,
                                Children = {
                                    BtnDeleteCurrentFragrance
                                }
                            }
                        }
                    },                    
                    LblCurrentFragranceDesc,
                    LblCurrentFragranceSize,
                    LblCurrentFragranceDate
                }
            };

            // Ring on the left, then either the fragrance details or the "no refill" label,
            // depending on which one SetFragranceData leaves visible.
            var slCurrentFragrance = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    circleProgress,
                    slFragranceDataLabels,
                    LblNoFragrance
                }
            };

            // Absolute placement: the header grid takes y 0–80, and the rounded background frame
            // and slCurrentFragrance both start at y 80 with heights of ScreenWidthCol_4 plus 25
            // and plus 30. As a result, the content runs slightly past the frame.
            var rlCurrentFragrance = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    {
                        new FrameRound()
                        {
                            Margin = new Thickness(20,0,20,0)
                        },
                        Constraint.Constant(0),
                        Constraint.Constant(80),
                        Constraint.RelativeToParent(p => p.Width),
                        Constraint.Constant(App.Screen.ScreenWidthCol_4 + 25)
                    },
                    {
                        frameGrid,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent(p => p.Width),
                        Constraint.Constant(80)
                    },
                    {
                        slCurrentFragrance,
                        Constraint.Constant(0),
                        Constraint.Constant(80),
                        Constraint.RelativeToParent(p => p.Width),
                        Constraint.Constant(App.Screen.ScreenWidthCol_4 + 30)
                    } 
                }
            };

            // The content stack is raised above the FrameRound added before it; otherwise the
            // frame could be drawn over the ring and labels.
            rlCurrentFragrance.RaiseChild(slCurrentFragrance);
            this.Children.Add(rlCurrentFragrance);

            // Add button opens FragranceAddView. Its width and height come from different column
            // sizes.
            BtnAddFragrance = new ButtonCircle
            {
                ButtonType = TipoBoton.ADD,
                Text = L10n.Traslate("device.changefragrance.btnaddnew"),
                WidthRequest = App.Screen.ScreenWidthCol_2,
                HeightRequest = App.Screen.ScreenWidthCol_3,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-20, 0),
                TextColor = new ColorState(StyleApp.ButtonTextColor),
                Typeface = MediaApp.Fonts.HelveticaNeueLight.FontTypeFace()
            };

            BtnAddFragrance.OnClick += AddFragrance_OnClick;

            // Opens the external refill store in the system browser, like the footer shop button.
            this.BtnShopNow = new ButtonRound
            {
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = App.Screen.ScreenWidthCol_4,
                Text = L10n.Traslate("device.changefragrance.btnshopnow"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-20, 0)
            };

            BtnShopNow.OnClick += BtnShopNow_OnClick;

            // Vertical wrapper whose only child is gridLibrary.
            this.slLibrary = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
            };

            // Scrollable area for the library. Its height is fixed by the constraint in the second
            // RelativeLayout below, not by its content.
            var scroll = new ScrollView
            {
                Margin = new Thickness(20, 10, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Content = slLibrary
            };

            // One Auto row definition only. SetLibrary adds children at rows 1 and beyond as the
            // list grows.
            rdc = new RowDefinitionCollection();
            rdc.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            cdc = new ColumnDefinitionCollection();
            cdc.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cdc.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Two equal columns, so library items alternate left and right.
            gridLibrary = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = rdc,
                ColumnDefinitions = cdc,
                Margin = new Thickness(10)
            };

            this.slLibrary.Children.Add(gridLibrary);

            // Lower panel: a full-size rounded frame behind a scroll whose height is the screen
            // height minus the 80-unit header, the ScreenWidthCol_4 panel, the footer height and
            // two 50-unit constants. For example, 800 − 80 − 200 − 60 − 50 − 50 = 360.
            this.Children.Add(
                new RelativeLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = StyleApp.ColorGrayLigth,
                    Children = {
                        {
                            new FrameRound()
                            {
                                Margin = new Thickness(20,10,20,0)
                            },
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent(p => p.Width),
                            Constraint.RelativeToParent(p => p.Height)
                        },
                        {
                            scroll,
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent(p => p.Width),
                            Constraint.Constant(App.Screen.ScreenHeight - 80 - App.Screen.ScreenWidthCol_4 - NavigationPageComponent.Instance.footerHeigth - 50 - 50)
                        }
                    }
                }
            );

            // Background load. It fetches the current fragrance from the controller and stores it
            // in ModelData, then both refresh methods run. Those methods marshal their own UI work
            // to the main thread, so calling them from this task is fine.
            Task.Factory.StartNew(async () =>
            {
                ModelData.FraganciaActual = await FragranceSelectionController.Instance.GetFragrance();
                SetFragranceData();
                SetLibrary();
            });
        }

        /// <summary>
        /// Zero margin lets the RelativeLayouts and their frames use the full page width.
        /// </summary>
        public override Thickness MarginWorkLayout()
        {
            return new Thickness(0);
        }

        /// <summary>
        /// Footer row of the three buttons, each requesting ScreenWidthCol_4 of width, with no
        /// spacing between them.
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
                Children = {
                    AdvanceSetupButton,
                    ShopButton,
                    ControlPanelButton
                }
            };
        }

        /// <summary>
        /// Asks for confirmation first. Only then does it call the controller to delete the current
        /// fragrance from the device, copy the returned state back into the model, reload the
        /// current fragrance and refresh the panel.
        /// </summary>
        private void BtnDeleteCurrentFragrance_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.ShowDialog("",
                                                               L10n.Traslate("dialog_message_delete_fragrance"),
                                                               "",
                                                               async (result) =>
                                                               {
                                                                   // Only result 1 proceeds. Any other dialog result
                                                                   // leaves everything as it was.
                                                                   if ((int)result == 1)
                                                                   {
                                                                       NavigationPageComponent.Instance.ShowHourglass();
                                                                       // Requires both FraganciaId and UsuarioFraganciaId
                                                                       // in the device state to have values, because .Value
                                                                       // is read directly.
                                                                       var response = await FragranceController.Instance.DeleteFragrance(ModelData.EquipoSeleccionado, ModelData.EquipoSeleccionado.EstadoActual.Datos.FraganciaId.Value, ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId.Value);
                                                                       // A refused or failed delete (null) changes nothing.
                                                                       if (response == null)
                                                                       {
                                                                           NavigationPageComponent.Instance.HideHourglass();
                                                                           return;
                                                                       }

                                                                       // Copies the device state returned after the delete
                                                                       // (ids, shot counters and maximum) into the shared
                                                                       // model, so the ring calculation in SetFragranceData
                                                                       // uses the new numbers.
                                                                       ModelData.EquipoSeleccionado.EstadoActual.Datos.FraganciaId = response.FraganciaId;
                                                                       ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId = response.UsuarioFraganciaId;
                                                                       ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos = response.ContadorDisparos.Value;
                                                                       ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparosNoRealizados = response.ContadorDisparosNoRealizados.Value;
                                                                       ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos = response.MaximoDisparos;

                                                                       // Re-reads the current fragrance, which may now be
                                                                       // null. SetFragranceData then switches the panel to
                                                                       // its "no refill" state and hides the hourglass.
                                                                       ModelData.FraganciaActual = await FragranceSelectionController.Instance.GetFragrance();

                                                                       SetFragranceData();
                                                                   }
                                                               },
                                                               L10n.Traslate("button_confirm"),
                                                               L10n.Traslate("button_cancelar"),
                                                               MediaApp.Images.Icon_Warning.Get(),
                                                               "",
                                                               ""
                                                               );
        }

        /// <summary>
        /// Opens the refill store page through the system manager. It navigates to no page inside
        /// the app.
        /// </summary>
        private void BtnShopNow_OnClick(object sender, EventArgs e)
        {
            ManagerController.SystemManager.OpenUrl("https://www.refill-store.example");
        }

        /// <summary>
        /// Pushes the add-fragrance page. The false argument is passed to FragranceAddView's
        /// constructor.
        /// </summary>
        private void AddFragrance_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new FragranceAddView(false), true, true);
        }

        /// <summary>
        /// Picks the scheduling page by product type: Bluetooth devices use this namespace's
        /// DeviceProgramacionView and Wi-Fi devices use the wifi one. Any other product value does
        /// nothing.
        /// </summary>
        private void AdvanceSetupButton_OnClick(object sender, EventArgs e)
        {
            if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceProgramacionView(), true, true);
            }
            else
            if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
            {
                NavigationPageComponent.Instance.GotoNextPage(new wifi.DeviceProgramacionView(), true, true);
            }
        }

        /// <summary>
        /// Same store page as BtnShopNow.
        /// </summary>
        private void ShopButton_OnClick(object sender, EventArgs e)
        {
            ManagerController.SystemManager.OpenUrl("https://www.refill-store.example");
        }

        /// <summary>
        /// Same product-type dispatch as the advanced-setup button, but to the control panel views,
        /// and it passes false as the first navigation flag.
        /// </summary>
        private void ControlPanelpButton_OnClick(object sender, EventArgs e)
        {
            if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
            {
                NavigationPageComponent.Instance.GotoNextPage(new DeviceControlPanelView(), false, true);
            }
            else
            if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
            {
                NavigationPageComponent.Instance.GotoNextPage(new wifi.DeviceControlPanelView(), false, true);
            }
        }

        /// <summary>
        /// Saves the edited device name. A blank or whitespace-only name only shows a warning
        /// dialog and leaves the entry open.
        /// </summary>
        private async void GuardarNombre_OnClick(object sender, EventArgs e)
        {
            // The text is trimmed first, so a name of only spaces counts as empty.
            if (string.IsNullOrEmpty(TxtNombre.Text.Trim()))
            {
                NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_9_edit_name_wrong"),
                                                           "",
                                                           "",
                                                           (result) =>
                                                           {
                                                               // The warning dialog has a single button, and its
                                                               // callback takes no action for any result.
                                                               switch ((int)result)
                                                               {
                                                                   case 1: break;
                                                               }
                                                           }, L10n.Traslate("show_dialog_boton_settings"), "", MediaApp.Images.Icon_Warning.Get(), "", "");
            }
            else
            {
                // Sends the trimmed, upper-cased name together with the device's current location
                // and position ids, so only the name changes.
                IOT_EquipoDto equipoDto = await FragranceSelectionController.Instance.SetDeviceParams(ModelData.EquipoSeleccionado, TxtNombre.Text.Trim().ToUpper(), ModelData.EquipoSeleccionado.LocacionId, ModelData.EquipoSeleccionado.UbicacionId, true);

                // On a null response the model keeps the old device object, and the label refresh
                // below then shows the old name.
                if (equipoDto != null)
                {
                    ModelData.EquipoSeleccionado = equipoDto;
                }

                // Returns to display mode on the main thread. SetFragranceData rewrites the label
                // from ModelData, so the label shows whatever the model ended up holding.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    LblNombreDispositivo.IsVisible = true;
                    IconEdit.IsVisible = true;

                    TxtNombre.IsVisible = false;

                    SetFragranceData();
                });
            }
        }

        /// <summary>
        /// Runs the base refresh, then re-reads the model into the header and current-fragrance
        /// panel. The library is not touched.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();
            SetFragranceData();
        }

        /// <summary>
        /// Reloads the user's fragrances off the UI thread, then rebuilds gridLibrary on the main
        /// thread. Row 0 holds the add and shop buttons, and every fragrance except the one now
        /// loaded in the device fills rows from 1 down, two per row.
        /// </summary>
        public void SetLibrary()
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The user id is converted to long for the controller call, and the result
                    // replaces ModelData.MisFragancias for every other reader.
                    ModelData.MisFragancias = await FragranceSelectionController.Instance.GetMyFragrances(Convert.ToInt64(ModelData.UsuarioSeleccionado.Id));
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // Clearing first means repeated calls, such as the one after a
                            // fragrance change, never duplicate items.
                            gridLibrary.Children.Clear();

                            gridLibrary.Children.Add(this.BtnAddFragrance, 0, 0);

                            gridLibrary.Children.Add(this.BtnShopNow, 1, 0);

                            // With a null or empty list, only the two buttons remain and the
                            // hourglass is hidden.
                            if (ModelData.MisFragancias != null && ModelData.MisFragancias.Count > 0)
                            {
                                // Placement starts at row 1 because row 0 belongs to the buttons.
                                int row = 1, col = 0;

                                foreach (var fraganciaItem in ModelData.MisFragancias)
                                {
                                    // The fragrance currently in the device is left out, so the
                                    // list only offers fragrances to switch to. Skipped items do
                                    // not advance row or col.
                                    if (fraganciaItem.UsuarioFragancia.Id != ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId)
                                    {
                                        // A new recognizer per item. Because gest is declared
                                        // inside the loop, each command closure sees its own
                                        // recognizer and parameter.
                                        var gest = new TapGestureRecognizer();

                                        gest.Command = new Command(() =>
                                        {
                                            NavigationPageComponent.Instance.ShowHourglass();

                                            // The fragrance is read from CommandParameter at tap
                                            // time; it is set a few lines below, after the command
                                            // is built.
                                            IOT_FraganciaDto fragancia = (IOT_FraganciaDto)gest.CommandParameter;
                                            if (fragancia != null)
                                            {
                                                Task.Factory.StartNew(async () =>
                                                {
                                                    try
                                                    {
                                                        // Changing fragrance goes through the controller
                                                        // with both the fragrance id and the user-fragrance
                                                        // id; a null result leaves the local state untouched
                                                        // and only hides the hourglass.
                                                        TelviLioPuffData puffdata = await FragranceController.Instance.ChangeFragrance(ModelData.EquipoSeleccionado, fragancia.Id.Value, fragancia.UsuarioFragancia.Id.Value);

                                                        // On success the model and device state take the
                                                        // counters and ids returned by the device, and the
                                                        // tapped fragrance becomes the current one.
                                                        if (puffdata != null)
                                                        {
                                                            // The controller gets the new counters first, then
                                                            // the same values are also written into
                                                            // EstadoActual.Datos below.
                                                            FragranceController.Instance.ActualizaContadores(puffdata.ContadorDisparos.Value, puffdata.ContadorDisparosNoRealizados.Value);

                                                            ModelData.FraganciaActual = fragancia;

                                                            ModelData.EquipoSeleccionado.EstadoActual.Datos.FraganciaId = puffdata.FraganciaId;
                                                            ModelData.EquipoSeleccionado.EstadoActual.Datos.UsuarioFraganciaId = puffdata.UsuarioFraganciaId;
                                                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos = puffdata.ContadorDisparos.Value;
                                                            ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparosNoRealizados = puffdata.ContadorDisparosNoRealizados.Value;
                                                            ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos = puffdata.MaximoDisparos;                                                            

                                                            // Rebuilding the library now hides the newly loaded
                                                            // fragrance and shows the one it replaced.
                                                            // SetFragranceData then redraws the ring and hides
                                                            // the hourglass.
                                                            SetLibrary();
                                                            SetFragranceData();

                                                            // On first setup (isNew), the user is taken on to
                                                            // the Bluetooth control panel once the change
                                                            // succeeds.
                                                            if (_isNew)
                                                            {
                                                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    NavigationPageComponent.Instance.GotoNextPage(new bluetooth.DeviceControlPanelView(), true, true);
                                                                });
                                                            }                                                            
                                                        }
                                                        else
                                                        {
                                                            // The device or server gave no data, so nothing
                                                            // changes except that the waiting indicator goes
                                                            // away.
                                                            NavigationPageComponent.Instance.HideHourglass();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Exceptions from the change are reported and the
                                                        // hourglass hidden, so the page does not stay
                                                        // blocked.
                                                        Crashes.TrackError(ex);
                                                        NavigationPageComponent.Instance.HideHourglass();
                                                    }
                                                });
                                            }
                                        });

                                        // The item itself is the command parameter.
                                        // FragranceLibraryItem renders it, and the recognizer
                                        // makes the whole tile tappable.
                                        gest.CommandParameter = fraganciaItem;
                                        var item = new FragranceLibraryItem(fraganciaItem);

                                        item.GestureRecognizers.Add(gest);
                                        gridLibrary.Children.Add(item, col, row);

                                        // Placement trace for three shown items: (col 0, row 1) →
                                        // col becomes 1; (col 1, row 1) → row becomes 2 and col 0;
                                        // then (col 0, row 2).
                                        if (col == 1)
                                        {
                                            row++;
                                        }

                                        if (col == 0)
                                        {
                                            col = 1;
                                        }
                                        else
                                        {
                                            col = 0;
                                        }
                                    }
                                }

                                // Both branches hide the hourglass once the grid is rebuilt.
                                NavigationPageComponent.Instance.HideHourglass();
                            }
                            else
                            {
                                NavigationPageComponent.Instance.HideHourglass();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the grid is reported. The grid may then
                            // hold only part of the list.
                            Crashes.TrackError(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A failed fetch is reported and the grid keeps its previous contents.
                    Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Refreshes the header and current-fragrance panel from ModelData. All control changes are
        /// queued on the main thread, and the hourglass is hidden on every path that finishes
        /// without an exception.
        /// </summary>
        private void SetFragranceData()
        {
            try
            {
                if (ModelData.EquipoSeleccionado != null)
                {
                    // Reset before the main-thread work recomputes it, so a device without a
                    // fragrance leaves the value at 0.
                    porcentage = 0;
                    
                    // First UI pass: name, status, last-sync stamp, edit-icon availability and the
                    // ring. It assumes EstadoActual is present.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            LblNombreDispositivo.Text = ModelData.EquipoSeleccionado.Nombre.ToUpper();
                            LblStatusPuff.Text = FragranceSelectionController.Instance.GetStatus();
                            LblLastSync.Text = L10n.Traslate("device.changefragrance.lastsync") + " " + ModelData.EquipoSeleccionado.EstadoActual.Fecha.ToString("hh:mm tt - MMM dd yyyy").ToUpper();
                            
                            // Renaming is only possible while the device is reported connected.
                            IconEdit.IsEnabled = FragranceSelectionController.Instance.DeviceIsConnected();

                            if (ModelData.FraganciaActual != null)
                            {//SI TIENE FRAGANCIA SET
                                // Remaining share of shots: (MaximoDisparos − ContadorDisparos) ×
                                // 100 / MaximoDisparos. For example, a maximum of 1000 and a count
                                // of 250 gives 75, and the ring gets 0.75.
                                porcentage = Convert.ToSingle(((((ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos - ModelData.EquipoSeleccionado.EstadoActual.Datos.ContadorDisparos) * 100) / ModelData.EquipoSeleccionado.EstadoActual.Datos.MaximoDisparos)));

                                circleProgress.Text = "";
                                // Values of zero or below, such as a count above the maximum, are
                                // drawn as an empty ring rather than a negative arc.
                                circleProgress.Porcentaje = porcentage > 0 ? porcentage / 100 : 0;

                                slFragranceDataLabels.IsVisible = true;
                                LblNoFragrance.IsVisible = false;
                            }
                            else
                            {//SI NO TIENE FRAGANCIA
                                circleProgress.Text = L10n.Traslate("device.changefragrance.norefillselected");                                
                                // A null Porcentaje is how the ring is told there is no fragrance,
                                // paired with the message text.
                                circleProgress.Porcentaje = null;

                                slFragranceDataLabels.IsVisible = false;
                                LblNoFragrance.IsVisible = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    });

                    // The second pass, queued after the first, only runs when the device state
                    // names a fragrance id. Otherwise the hourglass is hidden at once.
                    if (ModelData.EquipoSeleccionado.EstadoActual != null &&
                        ModelData.EquipoSeleccionado.EstadoActual.Datos != null &&
                        ModelData.EquipoSeleccionado.EstadoActual.Datos.FraganciaId.HasValue)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                // Detail labels and colours are refreshed only when the current
                                // fragrance object was loaded. The ring text is cleared again for
                                // that case.
                                if (ModelData.FraganciaActual != null)
                                {
                                    LblCurrentFragranceName.Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.Nombre != null ? ModelData.FraganciaActual.Nombre.ToUpper() : "";
                                    LblCurrentFragranceDesc.Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.TipoRefill != null ? ModelData.FraganciaActual.TipoRefill.ToUpper() : "";
                                    LblCurrentFragranceSize.Text = ModelData.FraganciaActual != null && ModelData.FraganciaActual.OpcionDisparo != null ? ModelData.FraganciaActual.OpcionDisparo.ToUpper() : "";
                                    LblCurrentFragranceDate.Text = (ModelData.FraganciaActual != null && ModelData.FraganciaActual.UsuarioFragancia != null && ModelData.FraganciaActual.UsuarioFragancia.Fecha.HasValue) ? ModelData.FraganciaActual.UsuarioFragancia.Fecha.Value.ToString("dd/MM/yy") : "";

                                    LblCurrentFragranceName.TextColor = ModelData.GetFragranceColor();
                                    circleProgress.BarUpColor = new ColorState(ModelData.GetFragranceColor());

                                    circleProgress.Text = ModelData.FraganciaActual != null ? "" : L10n.Traslate("device.changefragrance.norefillselected");
                                }

                                // Hidden here, after the labels are filled, so the user sees the
                                // updated panel when the indicator goes.
                                NavigationPageComponent.Instance.HideHourglass();
                            }
                            catch (Exception ex)
                            {
                                Crashes.TrackError(ex);
                            }
                        });
                    }
                    else
                    {
                        // No fragrance id on the device state, so there are no details to fill in.
                        NavigationPageComponent.Instance.HideHourglass();
                    }
                }
                else
                {
                    // Without a selected device nothing is updated, but the hourglass still goes
                    // away.
                    NavigationPageComponent.Instance.HideHourglass();
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
