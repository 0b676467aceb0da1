/*
 * Builds a menu overlay that fills its parent and starts hidden. It holds five entries, each an
 * icon with a label, separated by two-line rules, followed by a logout button and the app version,
 * all in one scrolling column. A single tap recognizer sends taps on any entry's icon or label to
 * Btn_OnMenuClick. That method picks the action by comparing the sender with the stored fields,
 * then either navigates through NavigationPageComponent or opens an external page. HRule draws the
 * separator as a light line over a dark line, with colours taken from two bindable properties.
 */
using ZaldaNex.com.controller;
using ZaldaNex.com.layout;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.layout.device.bluetooth;
using ZaldaNex.com.layout.device.wifi;
using ZaldaNex.com.layout.login;
using ZaldaNex.com.layout.profile;
using ZaldaNex.com.layout.shop;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using ZaldaNex.gq.localize;
using System;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    /// <summary>
    /// A RelativeLayout, so the single child container can be sized by constraints to the parent's
    /// full width and height.
    /// </summary>
    public class MenuComponent : RelativeLayout
    {
        // Variables locales
        Image ImageMenuPanel;
        /// <summary>
        /// The image fields are kept, not just added to the layout, because Btn_OnMenuClick tells
        /// entries apart by comparing the tap sender to these exact references.
        /// </summary>
        Image ImageMenuShop;
        Image ImageMenuPair;
        Image ImageMenuProfile;
        Image ImageMenuContact;

        /// <summary>
        /// Each label is a second tap target for the same entry as its icon. Replacing a field with
        /// a new instance after construction would break the sender comparisons in Btn_OnMenuClick.
        /// </summary>
        Label LblPanel;
        Label LblShop;
        Label LblPair;
        Label LblProfile;
        Label LblContact;

        /// <summary>
        /// Builds every view, wires the taps and logout, nests the layout, then adds it with
        /// full-size constraints. The recognizer must be attached before the views are placed only
        /// in the sense that all ten targets share one instance created here.
        /// </summary>
        public MenuComponent()
        {
            //Configuramos la resolución de la Ventana
            this.Padding = new Thickness(0);
            this.Margin = new Thickness(0);
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            //Configuramos la presentación de la ventana
            this.BackgroundColor = StyleApp.ColorWhiteTransparent;

            // The menu is built hidden, so it shows nothing and takes no taps until IsVisible is
            // set to true.
            this.IsVisible = false;

            // Label texts come from L10n.Traslate with keys under "menu.menuview.", so the visible
            // wording depends on the active localisation.
            LblPanel = new Label()
            {
                Text = L10n.Traslate("menu.menuview.panel"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = StyleApp.MenuLabelStyle,
            };

            LblShop = new Label()
            {
                Text = L10n.Traslate("menu.menuview.shop"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = StyleApp.MenuLabelStyle,
            };

            LblPair = new Label()
            {
                Text = L10n.Traslate("menu.menuview.pair"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = StyleApp.MenuLabelStyle,
            };

            LblProfile = new Label()
            {
                Text = L10n.Traslate("menu.menuview.profile"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = StyleApp.MenuLabelStyle,
            };

            LblContact = new Label()
            {
                Text = L10n.Traslate("menu.menuview.contact"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = StyleApp.MenuLabelStyle,
            };

            // A local rather than a field, because the version label is never tapped or changed
            // after construction. Its text is read once from ModelData.GetAppVersion.
            Label LblVersion = new Label()
            {
                Text = ModelData.GetAppVersion(),
                Style = StyleApp.NormalLabelStyleLigth,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                Margin = new Thickness(5),
            };

            //Cargamos los media de las Imges
            ImageMenuPanel = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = MediaApp.Images.Icon_Menu_Panel.Get(),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                MinimumHeightRequest = 32,
            };

            // The shop, pair, profile and contact icons align to Start, while the panel icon is
            // centred. All icons request and keep a minimum height of 32 with AspectFit, so wide
            // icons shrink to fit rather than crop.
            ImageMenuShop = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Icon_Menu_Shop.Get(),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                MinimumHeightRequest = 32,
            };

            ImageMenuPair = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Icon_Menu_Pair.Get(),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                MinimumHeightRequest = 32,
            };

            ImageMenuProfile = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Icon_Menu_Profile.Get(),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                MinimumHeightRequest = 32,
            };

            ImageMenuContact = new Image()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Source = MediaApp.Images.Icon_Menu_Contact.Get(),
                Aspect = Aspect.AspectFit,
                HeightRequest = 32,
                MinimumHeightRequest = 32,
            };

            //Creamos la clase del Boton de Logout
            ButtonRound btnLogout = new ButtonRound()
            {
                Text = L10n.Traslate("menu.menuview.logout"),
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = layout.App.Screen.ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                
                Margin = new Thickness(0, 10),
            };
            // The logout button is wired here and placed above the version below.
            btnLogout.OnClick += BtnLogout_OnClick;

            // Configuramos el Listner de los Botones y Labels
            TapGestureRecognizer ClickBtntn = new TapGestureRecognizer();
            // The lambda forwards the sender unchanged, so Btn_OnMenuClick receives whichever
            // image or label was tapped.
            ClickBtntn.Tapped += (s, e) => {
                Btn_OnMenuClick(s, e);
            };
            // The same recognizer instance is added to all ten views, five images and five labels.
            // One handler therefore serves every entry, and it branches only on the sender.
            this.ImageMenuPanel.GestureRecognizers.Add(ClickBtntn);
            this.LblPanel.GestureRecognizers.Add(ClickBtntn);

            this.ImageMenuShop.GestureRecognizers.Add(ClickBtntn);
            this.LblShop.GestureRecognizers.Add(ClickBtntn);

            this.ImageMenuPair.GestureRecognizers.Add(ClickBtntn);
            this.LblPair.GestureRecognizers.Add(ClickBtntn);

            this.ImageMenuProfile.GestureRecognizers.Add(ClickBtntn);
            this.LblProfile.GestureRecognizers.Add(ClickBtntn);

            this.ImageMenuContact.GestureRecognizers.Add(ClickBtntn);
            this.LblContact.GestureRecognizers.Add(ClickBtntn);

            // The outer stack holds a ScrollView, so if the entries plus logout exceed the screen
            // height, the column scrolls instead of clipping.
            StackLayout MenuContainer = new StackLayout()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {

                    new ScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = new StackLayout()
                        {
                            Margin = new Thickness(0),
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            Children = {

                                new StackLayout() {
                                    // Each entry stack has padding 10 and spacing 0, so the icon
                                    // sits directly on its label. The padding enlarges the visual
                                    // block, but taps register only on the image and label
                                    // themselves.
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        ImageMenuPanel,
                                        LblPanel
                                    }
                                },

                                new HRule()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = layout.App.Screen.ScreenWidthCol_4
                                },

                                new StackLayout() {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        ImageMenuShop,
                                        LblShop
                                    }
                                },

                                new HRule()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = layout.App.Screen.ScreenWidthCol_4
                                },

                                new StackLayout()
                                {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        ImageMenuPair,
                                        LblPair
                                    }
                                },

                                new HRule()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = layout.App.Screen.ScreenWidthCol_4
                                },

                                new StackLayout()
                                {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        ImageMenuProfile,
                                        LblProfile
                                    }
                                },

                                new HRule()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = layout.App.Screen.ScreenWidthCol_4
                                },

                                new StackLayout()
                                {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        ImageMenuContact,
                                        LblContact
                                    }
                                },

                                new HRule()
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    WidthRequest = layout.App.Screen.ScreenWidthCol_4
                                },

                                new StackLayout()
                                {
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0),
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Orientation = StackOrientation.Vertical,
                                    Children = {
                                        btnLogout,
                                        LblVersion
                                    }
                                }
                            },
                        }
                    }
                },
            };

            // The constraints set x and y to 0 and width and height to the parent's size, so the
            // container always covers the whole menu area, even after the parent resizes.
            this.Children.Add(MenuContainer,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => { return parent.Width; }),
            Constraint.RelativeToParent((parent) => { return parent.Height; }));

        }

        /// <summary>
        /// Branches on reference equality with the stored image and label fields. A sender that
        /// matches none of them does nothing.
        /// </summary>
        private void Btn_OnMenuClick(object sender, EventArgs e)
        {
            // Panel opens the control view for the selected device. That view class is chosen by
            // the device's product identifier.
            if ((sender == ImageMenuPanel) || (sender == LblPanel))
            {
                // With no selected device, the panel tap does nothing, so no control view is ever
                // built without a device.
                if (ModelData.EquipoSeleccionado != null)
                {
                    // The bluetooth and wifi checks are separate ifs. An identifier matching
                    // neither constant leaves the user on the current page.
                    if (ModelData.EquipoSeleccionado.IdentificacionProducto == constantes.Constantes.PRODUCTO_BLUETOOTH)
                    {
                        NavigationPageComponent.Instance.GotoNextPage(new layout.device.bluetooth.DeviceControlPanelView(), true, true);
                    }
                    // This uses the wifi namespace's DeviceControlPanelView, which shares its
                    // class name with the bluetooth one, hence the full namespace paths.
                    if (ModelData.EquipoSeleccionado.IdentificacionProducto == constantes.Constantes.PRODUCTO_WIFI)
                    {
                        NavigationPageComponent.Instance.GotoNextPage(new layout.device.wifi.DeviceControlPanelView(), true, true);
                    }
                }
            }
            else if ((sender == ImageMenuShop) || (sender == LblShop))
            {
                // Shop leaves the app by handing a web address to the system manager, with no
                // navigation inside the app.
                ManagerController.SystemManager.OpenUrl("https://www.fragrance-store.example");
            }
            else if ((sender == ImageMenuPair) || (sender == LblPair))
            {
                // The stored device list is set to null before device selection opens, so the
                // selection view does not start from the previous list.
                ModelData.lstEquipos = null;
                // The selection view is built with -1, passed straight to DeviceSelectionView's
                // constructor.
                NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(-1), true, true);
            }
            else if ((sender == ImageMenuProfile) || (sender == LblProfile))
            {
                // Profile pushes a new ProfileView with the same two true flags that every
                // navigation in this class uses.
                NavigationPageComponent.Instance.GotoNextPage(new ProfileView(), true, true);
            }
            else if ((sender == ImageMenuContact) || (sender == LblContact))
            {
                // Contact also opens an external page through the system manager, like Shop, but
                // with a different address.
                ManagerController.SystemManager.OpenUrl("https://www.fragrance-store.example/pages/contact-us");
            }
        }

        /// <summary>
        /// The steps run in a fixed order: show the hourglass, disconnect, navigate to login, hide
        /// the hourglass. All calls run one after another on the handler's thread, so the hourglass
        /// is hidden once GotoNextPage returns.
        /// </summary>
        private void BtnLogout_OnClick(object sender, EventArgs e)
        {
            //Muestro el hourglass
            NavigationPageComponent.Instance.ShowHourglass();
            //El boton de logout is pressed
            LoginController.Instance.Desconectar();
            //lo mandamos al Login
            NavigationPageComponent.Instance.GotoNextPage(new LoginView(), true, true);
            //Cerramos el hourglass
            NavigationPageComponent.Instance.HideHourglass();
        }
    }

    /// <summary>
    /// A two-unit-high horizontal rule made of a light one-unit BoxView stacked on a dark one-unit
    /// BoxView, with spacing 0.
    /// </summary>
    public class HRule : StackLayout
    {
        // Declaracion de las propiedades propias BindableProperty
        public static readonly BindableProperty DarkColorProperty = BindableProperty.Create("DarkColor",
          typeof(Color),
          typeof(EntryRound),
          StyleApp.ColorGray,
          BindingMode.TwoWay);
        /// <summary>
        /// Registered under the name "LigthColor", which matches the CLR property LigthColor below
        /// rather than the field name. Its default value is StyleApp.ColorGrayLigth.
        /// </summary>
        public static readonly BindableProperty LightColorProperty = BindableProperty.Create("LigthColor",
          typeof(Color),
          typeof(EntryRound),
          StyleApp.ColorGrayLigth,
          BindingMode.TwoWay);

        // BindableProperty Definition
        public Color DarkColor
        {
            get
            {

                // DarkColorProperty is assigned in a static initializer, so the non-null branch is
                // the one taken. The getter returns the bindable value, which defaults to
                // StyleApp.ColorGray.
                return DarkColorProperty != null ? (Color)GetValue(DarkColorProperty) : StyleApp.HeatherTextColor;
            }
            set
            {
                SetValue(DarkColorProperty, value);
            }
        }
        /// <summary>
        /// Setting this goes through SetValue, which raises OnPropertyChanged. The override then
        /// repaints the light box.
        /// </summary>
        public Color LigthColor
        {
            get
            {
                // Same pattern as DarkColor. The value read is the bindable value, which defaults
                // to StyleApp.ColorGrayLigth until it is set.
                return LightColorProperty != null ? (Color)GetValue(LightColorProperty) : StyleApp.HeatherTextColor;
            }
            set
            {
                SetValue(LightColorProperty, value);
            }
        }

        // Componentes internos
        Xamarin.Forms.BoxView BoxLigth = new Xamarin.Forms.BoxView();
        /// <summary>
        /// Field initializers run before the StackLayout base constructor. These boxes are
        /// therefore non-null even if OnPropertyChanged fires while the base is still being built.
        /// </summary>
        Xamarin.Forms.BoxView BoxDark = new Xamarin.Forms.BoxView();

        /// <summary>
        /// Reads the current colour properties into the boxes at construction. Later changes reach
        /// the boxes through OnPropertyChanged.
        /// </summary>
        public HRule()
        {
            this.Padding = new Thickness(0);
            this.Margin = new Thickness(0);
            this.Spacing = 0;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Two children of height 1 with spacing 0 and no padding: 1 + 0 + 1 = 2, which matches
            // this request exactly.
            this.HeightRequest = 2;
            this.Orientation = StackOrientation.Vertical;

            // The field is replaced with a configured box. The instance from the initializer is
            // never added to Children.
            BoxLigth = new Xamarin.Forms.BoxView()
            {
                Margin = new Thickness(0),
                Color = LigthColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
            };
            // The light box is added first, so it is drawn above the dark one.
            this.Children.Add(BoxLigth);

            BoxDark = new Xamarin.Forms.BoxView()
            {
                Margin = new Thickness(0),
                Color = DarkColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
            };
            this.Children.Add(BoxDark);

        }

        /// <summary>
        /// Runs for every property change on the rule, not only the two colours. Both boxes are
        /// recoloured each time, so a change to either bindable colour always reaches its box.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Reading through the CLR getters returns the current bindable values, so the boxes
            // match whatever was last set, whether by binding or directly.
            BoxLigth.Color = LigthColor;
            BoxDark.Color = DarkColor;
        }

    }
}
