/*
 * Lets the user pick a fragrance name and then a size, and assigns that fragrance to the device in
 * ModelData.EquipoSeleccionado. Each of the two read-only round buttons opens a list dialog
 * through NavigationPageComponent. Tapping a row writes the chosen text back into that button, and
 * those two texts are the only input the add step reads. Adding reloads the user's fragrance
 * library, checks it against the library limit, matches name and size in ModelData.LstFragancias,
 * sends the change and then reloads the device. The name must be picked before the size, because
 * the size list is filtered by the name text.
 */
using System;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.constantes;
using ZaldaNex.com.dto;
using ZaldaNex.com.layout.device.bluetooth;
using ZaldaNex.com.layout.device.wifi;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using static ZaldaNex.com.style.MediaApp;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;
using ZaldaNex.gq.localize;

namespace ZaldaNex.com.layout.device
{
    /// <summary>
    /// Page with a custom footer. The body is built entirely in the constructor and the footer in
    /// CreateFooter.
    /// </summary>
    public class FragranceAddView : ContentPageBase
    {
        #region Attributes

        /// <summary>
        /// Footer buttons, created in the constructor and laid out side by side by CreateFooter.
        /// </summary>
        ButtonFooter AdvanceSetupButton;
        ButtonFooter ShopButton;
        ButtonFooter Changebutton;
        /// <summary>
        /// Runs the add flow in AddFragrance_OnClick.
        /// </summary>
        ButtonRound BtnAdd;
        /// <summary>
        /// Leaves the page without changing anything, to the same destination a successful add
        /// uses.
        /// </summary>
        ButtonRound BtnCancel;
        /// <summary>
        /// Shows the chosen fragrance name. Its Text is both what the user sees and the key later
        /// matched against LstFragancias.
        /// </summary>
        ReadRoundButton txtFragrances;
        /// <summary>
        /// Shows the chosen size. AddFragrance_OnClick reads it together with txtFragrances.Text to
        /// find a single fragrance entry.
        /// </summary>
        ReadRoundButton txtSizes;
        /// <summary>
        /// Set only by the constructor. When true, Cancel and a successful add go to the Bluetooth
        /// control panel; otherwise they go back to FragranceSelectionView.
        /// </summary>
        bool _isNew;

        #endregion

        #region Constructor

        /// <summary>
        /// isNew defaults to false, so callers that pass nothing get the return-to-selection
        /// behaviour.
        /// </summary>
        public FragranceAddView(bool isNew = false)
        {
            _isNew = isNew;
            HeaderTitle = L10n.Traslate("device.addfragrance.title");
            FooterIsVisible = true;

            VerticalOptions = LayoutOptions.FillAndExpand;
            Margin = new Thickness(20, 0, 20, 0);

            // Fragrance data is requested as soon as the page is built. The pull-to-refresh in the
            // name picker repeats the same call.
            FragranceSelectionController.Instance.GetFragrances();

            // The enabled state is read once, from the Bluetooth connection at construction time.
            // Nothing in this page updates it afterwards.
            AdvanceSetupButton = new ButtonFooter { Text = L10n.Traslate("device.controlpanelview.footeradvancedsetup"), WidthRequest = App.Screen.ScreenWidthCol_4, ButtonType = TipoBotonFooter.ADVANCE_SETUP, IsEnabled = BluetoothControlPanelController.Instance.BluetoothIsConnected() };
            ShopButton = new ButtonFooter { Text = L10n.Traslate("device.controlpanelview.footershop"), WidthRequest = App.Screen.ScreenWidthCol_4, ButtonType = TipoBotonFooter.SHOP_NOW };
            Changebutton = new ButtonFooter { Text = L10n.Traslate("device.controlpanelview.footerchangerefill"), WidthRequest = App.Screen.ScreenWidthCol_4, ButtonType = TipoBotonFooter.CHANGE_REFILL };

            AdvanceSetupButton.OnClick += AdvanceSetupButton_OnClick;
            ShopButton.OnClick += ShopButton_OnClick;
            Changebutton.OnClick += Changebutton_OnClick;

            // Starts empty, so until a name is tapped the size picker filters on an empty name and
            // the add step finds no match.
            txtFragrances = new ReadRoundButton
            {
                Text = "",
                Style = StyleApp.ReadRoundButtonStyle,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Fonts.HelveticaNeueBold.FontName(),
                Margin = new Thickness(20, 0)
            };
            txtFragrances.OnClick += TxtFragrances_OnClick;

            txtSizes = new ReadRoundButton
            {
                Text = "",
                Style = StyleApp.ReadRoundButtonStyle,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Fonts.HelveticaNeueBold.FontName(),
                Margin = new Thickness(20, 0)
            };
            txtSizes.OnClick += TxtSizes_OnClick;

            BtnAdd = new ButtonRound { Text = L10n.Traslate("device.addfragrance.btnadd"), Style = StyleApp.ButtonRoundStyle, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0,10), WidthRequest = App.Screen.ScreenWidthCol_4 };
            BtnAdd.OnClick += AddFragrance_OnClick;


            BtnCancel = new ButtonRound { Text = L10n.Traslate("device.addfragrance.btncancel"), Style = StyleApp.ButtonRoundStyle, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0,10), WidthRequest = App.Screen.ScreenWidthCol_4 };
            BtnCancel.OnClick += BtnCancel_OnClick;


            // Body column: a label and picker button for the name, then for the size, then the Add
            // and Cancel buttons stacked in a narrower centred column.
            var stackvertical = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 20, 0, 0),

                Orientation = StackOrientation.Vertical,
                WidthRequest = App.Screen.ScreenWidthCol_10,
                Children =
                {
                    new Label { Margin = new Thickness(0,10,0,0) , Text = L10n.Traslate("device.addfragrance.lblfragrance"),HorizontalTextAlignment = TextAlignment.Center ,HorizontalOptions = LayoutOptions.FillAndExpand, Style = StyleApp.NormalLabelStyle },
                    txtFragrances,

                    new Label { Margin = new Thickness(0,10,0,0) , Text = L10n.Traslate("device.addfragrance.lblsize"), HorizontalTextAlignment = TextAlignment.Center , HorizontalOptions = LayoutOptions.FillAndExpand, Style = StyleApp.NormalLabelStyle },
                    txtSizes,

                    new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        Margin = new Thickness(20, 40, 20, 40),
                        HorizontalOptions = LayoutOptions.Center,
                        WidthRequest = App.Screen.ScreenWidthCol_4,
                        Orientation = StackOrientation.Vertical,
                        Children =
                        {
                             BtnAdd,
                             BtnCancel
                        }
                    }


                }
            };

            // The finished column is the page's only body child; the footer comes from
            // CreateFooter.
            Children.Add(stackvertical);
        }

        #endregion
        #region Events
        /// <summary>
        /// Builds a dialog that lists the names in ModelData.LstNombreFragancias. The dialog closes
        /// when a row is tapped, which fills txtFragrances.
        /// </summary>
        void TxtFragrances_OnClick(object sender, EventArgs e)
        {
            // All view construction and the dialog call run on the main thread. Any exception
            // inside is absorbed by the empty catch, and then no dialog appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The top margin equals the header's height at the moment of the click, so the
                    // dialog sits below the header instead of covering it.
                    StackLayout stackGeneral = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = StyleApp.DialogBackgroundColor,
                        Margin = new Thickness(20, NavigationPageComponent.Instance.HeaderLayout.Height, 20, 0),
                        Opacity = 0.9
                    };

                    // Pull-to-refresh is enabled only on this list, not on the size list.
                    var listNombre = new ListView
                    {
                        SeparatorVisibility = SeparatorVisibility.Default,
                        SeparatorColor = StyleApp.TextColorEnabled,
                        BackgroundColor = StyleApp.DialogBackgroundColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        IsPullToRefreshEnabled = true,

                        ItemTemplate = new DataTemplate(() =>
                        {

                            #region Codigo

                            var lblNombre = new Label
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                Style = StyleApp.NormalLabelStyle
                            };

                            // Each row shows the Nombre property of its FraganciaNombre item.
                            lblNombre.SetBinding(Label.TextProperty, nameof(FraganciaNombre.Nombre));

                            return new ViewCell
                            {
                                View = new StackLayout
                                {
                                    Margin = new Thickness(0, 0, 0, 0),
                                    Padding = new Thickness(10),
                                    Spacing = 0,
                                    BackgroundColor = Color.Transparent,
                                    Orientation = StackOrientation.Vertical,

                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        lblNombre
                                    }
                                }
                            };
                            #endregion
                        })
                    };

                    // The list shows whatever ModelData.LstNombreFragancias holds when the dialog
                    // opens.
                    listNombre.ItemsSource = ModelData.LstNombreFragancias;

                    listNombre.ItemTapped += ((a, b) =>
                    {
                        // SelectedItem is cast to FraganciaNombre. Its name goes into the button,
                        // then every open dialog is removed, including this one.
                        txtFragrances.Text = ((FraganciaNombre)listNombre.SelectedItem).Nombre;
                        NavigationPageComponent.Instance.RemoveAllDialog();
                    });

                    listNombre.Refreshing += (a, b) =>
                    {
                        // The spinner is turned on here and is not tied to when GetFragrances
                        // finishes.
                        listNombre.IsRefreshing = true;

                        FragranceSelectionController.Instance.GetFragrances();

                        // The spinner is cleared after a fixed 5000 ms delay, whether or not the
                        // data has arrived by then. The started task is not awaited.
                        Task.Factory.StartNew(
                            async () =>
                            {
                                await Task.Delay(5000);
                                // The delay resumes off the UI thread, so IsRefreshing is reset
                                // through the main thread.
                                Device.BeginInvokeOnMainThread(
                                    () =>
                                    {
                                        listNombre.IsRefreshing = false;
                                    });
                            });
                    };

                    stackGeneral.Children.Add(new Label { Text = L10n.Traslate("device.addfragrance.titlelist"), HorizontalTextAlignment =  TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Style = StyleApp.NormalBoldTextStyle });

                    stackGeneral.Children.Add(listNombre);

                    // The dialog stays open until RemoveAllDialog runs from ItemTapped.
                    NavigationPageComponent.Instance.CreateCustomDialog(stackGeneral);
                }
                catch
                {

                }
            });
        }


        /// <summary>
        /// Builds a dialog that lists the size entries matching the chosen name. Tapping one fills
        /// txtSizes. With no name chosen, the list is normally empty.
        /// </summary>
        void TxtSizes_OnClick(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The match ignores case by upper-casing both sides, so "Lavender" matches
                    // "LAVENDER". Where is deferred, so the filter runs again each time Lista is
                    // enumerated. An entry with a null Nombre throws, and the empty catch absorbs
                    // it.
                    var Lista = ModelData.LstFragancias.Where(x => x.Nombre.ToUpper() == txtFragrances.Text.ToUpper());

                    // The shared size list is cleared and refilled with the matches. This foreach
                    // is the first enumeration of Lista.
                    ModelData.LstTamañoFragancias.Clear();

                    foreach (var item in Lista)
                    {
                        ModelData.LstTamañoFragancias.Add(item);
                    }


                    StackLayout stackGeneral = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = StyleApp.DialogBackgroundColor,
                        Margin = new Thickness(20, NavigationPageComponent.Instance.HeaderLayout.Height, 20, 0),
                        Opacity = 0.9
                    };


                    // No pull-to-refresh here; the sizes come only from the data already in
                    // LstFragancias.
                    var listSizes = new ListView
                    {
                        SeparatorVisibility = SeparatorVisibility.Default,
                        SeparatorColor = StyleApp.TextColorEnabled,
                        BackgroundColor = StyleApp.DialogBackgroundColor,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,

                        ItemTemplate = new DataTemplate(() =>
                        {

                            #region Codigo

                            var lblTamaño = new Label
                            {
                                Margin = new Thickness(0, 0, 0, 0),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Center,
                                Style = StyleApp.NormalLabelStyle
                            };

                            // Each row shows the Tamano of its IOT_FraganciaDto entry.
                            lblTamaño.SetBinding(Label.TextProperty, nameof(IOT_FraganciaDto.Tamano));

                            return new ViewCell
                            {
                                View = new StackLayout
                                {
                                    Margin = new Thickness(0, 0, 0, 0),
                                    Padding = new Thickness(10),
                                    Spacing = 0,
                                    BackgroundColor = Color.Transparent,
                                    Orientation = StackOrientation.Vertical,

                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        lblTamaño
                                    }
                                }
                            };
                            #endregion
                        })
                    };

                    // The list binds to the query Lista itself, which enumerates the filter again,
                    // not to LstTamañoFragancias.
                    listSizes.ItemsSource = Lista;

                    listSizes.ItemTapped += ((a, b) =>
                    {
                        // The tapped entry's size is copied into the button, and all dialogs
                        // close.
                        txtSizes.Text = ((IOT_FraganciaDto)listSizes.SelectedItem).Tamano;
                        NavigationPageComponent.Instance.RemoveAllDialog();
                    });


                    stackGeneral.Children.Add(new Label { Text = L10n.Traslate("device.addfragrance.titlelist"), HorizontalTextAlignment =  TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Style = StyleApp.NormalBoldTextStyle });

                    stackGeneral.Children.Add(listSizes);

                    NavigationPageComponent.Instance.CreateCustomDialog(stackGeneral);
                }
                catch
                {

                }
            });
        }

        /// <summary>
        /// Footer row with the three footer buttons, each ScreenWidthCol_4 wide, with no spacing
        /// between them.
        /// </summary>
        public override View CreateFooter()
        {
            return new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),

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
        /// Leaves without adding anything. The destination depends only on _isNew, as after a
        /// successful add.
        /// </summary>
        void BtnCancel_OnClick(object sender, EventArgs e)
        {
            if (_isNew)
            {
                NavigationPageComponent.Instance.GotoNextPage(new bluetooth.DeviceControlPanelView(), false, true);
            }
            else
            {
                NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), false, true);
            }
        }

        /// <summary>
        /// Adds the chosen name and size to the selected device. Every outcome shows either a
        /// navigation or a warning dialog.
        /// </summary>
        async void AddFragrance_OnClick(object sender, EventArgs e)
        {
            // The hourglass is shown first. Each branch below decides when it is hidden.
            NavigationPageComponent.Instance.ShowHourglass();

            try
            {
                // Convert.ToInt64 turns the selected user's Id into the lookup key, and a
                // non-numeric Id throws into the catch. The result replaces
                // ModelData.MisFragancias for every reader of that shared field.
                ModelData.MisFragancias = await FragranceSelectionController.Instance.GetMyFragrances(Convert.ToInt64(ModelData.UsuarioSeleccionado.Id));

                // A null library is handled at the end with a generic error dialog.
                if (ModelData.MisFragancias != null)
                {
                    // The check is a strict less-than. With a maximum of 10, a library of 9 still
                    // allows an add, while 10 shows the library-full dialog.
                    if (ModelData.MisFragancias.Count < ModelData.GetMaxFragrancesLibraryItems())
                    {
                        // This match is exact and case-sensitive on both name and size, unlike the
                        // upper-cased filter in the size picker. Only the first matching entry is
                        // used. If either button is still empty and no entry matches, the result
                        // is null.
                        var fragrance = ModelData.LstFragancias.Where(x => x.Nombre == txtFragrances.Text && x.Tamano == txtSizes.Text).FirstOrDefault();

                        if (fragrance != null)
                        {
                            // Ensures the chosen entry has a UsuarioFragancia object before the
                            // change is sent.
                            if (fragrance.UsuarioFragancia == null)
                            {
                                fragrance.UsuarioFragancia = new IOT_FraganciaUsuarioDto();
                            }

                            // Id.Value throws if the entry's Id is null, which lands in the catch.
                            // A null response means the change was not accepted, and the else
                            // branch handles it.
                            var response = await FragranceController.Instance.ChangeFragrance(ModelData.EquipoSeleccionado, fragrance.Id.Value);

                            if (response != null)
                            {
                                // Both counters are read with .Value, so a null counter throws
                                // InvalidOperationException into the catch, after the change was
                                // already sent.
                                FragranceController.Instance.ActualizaContadores(response.ContadorDisparos.Value, response.ContadorDisparosNoRealizados.Value);

                                // Replaces the selected device with a copy fetched after the
                                // change, before the page is left.
                                ModelData.EquipoSeleccionado = await DeviceSelectionController.Instance.GetDevice(ModelData.EquipoSeleccionado);

                                // The hourglass is hidden before navigating, since this page is
                                // replaced next.
                                NavigationPageComponent.Instance.HideHourglass();

                                if (_isNew)
                                {
                                    NavigationPageComponent.Instance.GotoNextPage(new bluetooth.DeviceControlPanelView(), false, true);
                                }
                                else
                                {
                                    NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), false, true);
                                }
                            }
                            else
                            {
                                // With no response, the hourglass stays up until the dialog
                                // callback receives 1.
                                NavigationPageComponent.Instance.ShowDialog(
                                                "",
                                                L10n.Traslate("dialog_message_generic_wrong_data_try_again"),
                                                "",
                                                (result) =>
                                                {
                                                    if ((int)result == 1)
                                                    {
                                                        NavigationPageComponent.Instance.HideHourglass();
                                                    }
                                                },
                                                L10n.Traslate("show_dialog_boton_ok"),
                                                "",
                                                Images.Icon_Warning.Get(),
                                                "",
                                                "");
                            }

                        }
                        else
                        {
                            // No entry in LstFragancias matches both the chosen name and size.
                            NavigationPageComponent.Instance.ShowDialog(
                                                "",
                                                L10n.Traslate("dialog_message_generic_wrong_data"),
                                                "",
                                                (result) =>
                                                {
                                                    if ((int)result == 1)
                                                    {
                                                        NavigationPageComponent.Instance.HideHourglass();
                                                    }
                                                },
                                                L10n.Traslate("show_dialog_boton_ok"),
                                                "",
                                                Images.Icon_Warning.Get(),
                                                "",
                                                "");
                        }
                    }
                    else
                    {
                        // The library is at or above its limit, so nothing is sent to the device.
                        NavigationPageComponent.Instance.ShowDialog(
                                "",
                                L10n.Traslate("dialog_message_15c_library_full"),
                                "",
                                (result) =>
                                {
                                    // When the callback receives 1, the user is also taken to
                                    // FragranceSelectionView. The hide at the end of the callback
                                    // runs in every case, so the hourglass is hidden twice on that
                                    // path.
                                    if ((int)result == 1)
                                    {
                                        NavigationPageComponent.Instance.HideHourglass();
                                        NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), false, true);
                                    }

                                    NavigationPageComponent.Instance.HideHourglass();
                                },
                                L10n.Traslate("show_dialog_boton_15c_take_me_to_library"),
                                L10n.Traslate("show_dialog_boton_not_now"),
                                Images.Icon_Warning.Get(),
                                "",
                                "");
                    }
                }
                else
                {
                    // The library could not be loaded.
                    NavigationPageComponent.Instance.ShowDialog(
                                                "",
                                                L10n.Traslate("error_try_again"),
                                                "",
                                                (result) =>
                                                {
                                                    if ((int)result == 1)
                                                    {
                                                        NavigationPageComponent.Instance.HideHourglass();
                                                    }
                                                },
                                                L10n.Traslate("show_dialog_boton_ok"),
                                                "",
                                                Images.Icon_Warning.Get(),
                                                "",
                                                "");

                    // The hourglass is hidden right after the dialog opens, so the hide in the
                    // callback only repeats it.
                    NavigationPageComponent.Instance.HideHourglass();
                }
            }
            catch (Exception ex)
            {
                // The exception is reported to App Center Crashes before the same generic dialog
                // is shown.
                Crashes.TrackError(ex);

                NavigationPageComponent.Instance.ShowDialog(
                                                "",
                                                L10n.Traslate("error_try_again"),
                                                "",
                                                (result) =>
                                                {
                                                    if ((int)result == 1)
                                                    {
                                                        NavigationPageComponent.Instance.HideHourglass();
                                                    }
                                                },
                                                L10n.Traslate("show_dialog_boton_ok"),
                                                "",
                                                Images.Icon_Warning.Get(),
                                                "",
                                                "");

                // Hidden at once, as in the null-library branch, so the callback's hide is a
                // repeat.
                NavigationPageComponent.Instance.HideHourglass();
            }
        }

        /// <summary>
        /// Opens the programming page that matches the selected device's product type. Any other
        /// product id does nothing.
        /// </summary>
        void AdvanceSetupButton_OnClick(object sender, EventArgs e)
        {
            if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
            {
                NavigationPageComponent.Instance.GotoNextPage(new bluetooth.DeviceProgramacionView(), false, true);
            }
            else if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
            {
                NavigationPageComponent.Instance.GotoNextPage(new wifi.DeviceProgramacionView(), false, true);
            }
        }

        /// <summary>
        /// Opens a fixed external shop page through ManagerController.SystemManager.
        /// </summary>
        void ShopButton_OnClick(object sender, EventArgs e)
        {
            ManagerController.SystemManager.OpenUrl("https://www.shop.example");
        }

        /// <summary>
        /// Goes to FragranceSelectionView with the same argument the Cancel path uses when _isNew
        /// is false.
        /// </summary>
        void Changebutton_OnClick(object sender, EventArgs e)
        {
            NavigationPageComponent.Instance.GotoNextPage(new FragranceSelectionView(false), false, true);
        }
        #endregion
    }
}
