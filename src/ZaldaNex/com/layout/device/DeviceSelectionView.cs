/*
 * Shows one device at a time from the shared ModelData device list and lets the user select it,
 * delete it, swipe to a neighbour or start pairing a new one. The constructor stops both control
 * panel services. It then either builds the view at once from the cached list or first loads page
 * 1 of devices on a background task and builds the view on the main thread. CreateView lays out
 * the card, arrows and buttons, and SetIndexData binds the device at Index to the card and decides
 * which buttons show. Moving between devices never changes Index in place: each swipe or arrow tap
 * navigates to a new instance built for the neighbouring index, and a confirmed delete reloads the
 * list and rebuilds the page.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZaldaNex.gq.localize;
using Xamarin.Forms;
using ZaldaNex.com.component;
using ZaldaNex.com.constantes;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;

#endregion

namespace ZaldaNex.com.layout.device
{
    public class DeviceSelectionView : ContentPageBase
    {
        #region COMPONENTS

        /// <summary>
        /// Card that displays the current device; its swipe and click events are wired in
        /// SetIndexData, not when it is created.
        /// </summary>
        private PuffDevice puff;

        private ButtonRound btnConnect;
        private ButtonRound btnDelete;
        private ButtonCircle btnAdd;
        private Label lblStateSelected;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Position in ModelData.lstEquipos of the device shown; -1 means no position was
        /// requested, and CreateView turns any negative value into 0.
        /// </summary>
        private int Index = -1;
        private string idEquipo;
        private string nombreEquipo;

        #endregion

        #region PRIVATE PROPERTIES

        /// <summary>
        /// Set by a swipe so that the click the card may raise for the same gesture is ignored once
        /// by BtnConnect_OnClick, which clears it again.
        /// </summary>
        private bool OnSwap = false;
        /// <summary>
        /// True only when the loaded list has at least one device; it hides the connect and delete
        /// buttons and the selected label otherwise.
        /// </summary>
        private bool TieneEquipos = false;

        #endregion

        #region DTO

        /// <summary>
        /// Device bound to the card, also the one passed to the delete call.
        /// </summary>
        private IOT_EquipoDto equipo;

        #endregion

        #region LIFECIRCLE

        public DeviceSelectionView(int index = -1)
        {
            try
            {
                // Both control panel services are stopped so none keeps running while the user is
                // choosing a device.
                BluetoothControlPanelController.Instance.StopService();
                WiFiControlPanelController.Instance.StopService();

                HeaderTitle = L10n.Traslate("device.deviceselectionview.title");
                FooterIsVisible = false;

                Index = index;

                // The list is only fetched when the shared cache is empty; otherwise the cached
                // list is reused and no server call is made.
                if (ModelData.lstEquipos == null || ModelData.lstEquipos.Count == 0)
                {
                    NavigationPageComponent.Instance.ShowHourglass();
                    // The fetch runs off the UI thread behind the hourglass, and the page stays
                    // empty until CreateView runs afterwards.
                    Task.Factory.StartNew(async () =>
                    {
                        PagingDeviceDto _data = await DeviceSelectionController.Instance.GetDevices(1);
                        if (_data != null)
                        {
                            ModelData.pgnEquipos = _data ?? new PagingDeviceDto();
                            ModelData.lstEquipos = _data.Data ?? new List<IOT_EquipoDto>();
                            // The flag is computed here so CreateView, which runs later, sees the
                            // loaded state.
                            TieneEquipos = ModelData.lstEquipos != null && ModelData.lstEquipos.Count > 0;

                            ManagerController.RegistrarNotificaciones(ModelData.lstEquipos);

                            if (ModelData.EquipoSeleccionado != null)
                            {
                                // On this path the requested index is replaced by the position of
                                // the currently selected device. FindIndex gives -1 when that
                                // device is not in the list, and CreateView then shows index 0.
                                Index = ModelData.lstEquipos.FindIndex(x => x.Id.Equals(ModelData.EquipoSeleccionado.Id));
                            }                            
                        }
                        // Runs even when the fetch returned null; the list then stays empty or
                        // null, SetIndexData is skipped or shows a blank device, and the connect
                        // and delete buttons stay hidden. The layout is built on the main thread
                        // because Xamarin.Forms views must be changed there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CreateView();
                            NavigationPageComponent.Instance.HideHourglass();
                        });
                    });
                }
                else
                {
                    // Cached path: everything runs synchronously on the calling thread, and the
                    // requested index is kept as given.
                    TieneEquipos = ModelData.lstEquipos != null && ModelData.lstEquipos.Count > 0;
                    ManagerController.RegistrarNotificaciones(ModelData.lstEquipos);

                    CreateView();
                    NavigationPageComponent.Instance.HideHourglass();
                }
            }
            catch { }
        }

        #endregion

        #region CREATE VIEW

        private void CreateView()
        {
            try
            {
                // Clamps -1, the default and the FindIndex miss, to the first device.
                Index = Index < 0 ? 0 : Index;

                #region COMPONENTS

                puff = new PuffDevice()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = App.Screen.ScreenWidthCol_8
                };

                Label lblText = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = L10n.Traslate("device.deviceselectionview.message"),
                    Style = StyleApp.SubTitleLabelStyle,
                    Margin = new Thickness(10)
                };

                lblStateSelected = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = L10n.Traslate("device.deviceselectionview.stateselected"),
                    Style = StyleApp.SubTitleLabelStyle,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // The forward arrow uses the active icon only when a next device exists. For
                // example, with 3 devices at Index 2, 2 + 1 < 3 is false, so the disabled icon
                // shows, though the tap still reaches the handler, which then does nothing.
                Image imgSwipeForward = new Image()
                {
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = App.Screen.ScreenWidthCol_1 - 5,
                    MinimumWidthRequest = App.Screen.ScreenWidthCol_1 - 5,
                    Aspect = Aspect.AspectFit,
                    Source = ModelData.lstEquipos != null && Index + 1 < ModelData.lstEquipos.Count ? MediaApp.Images.Icon_Next.Get() : MediaApp.Images.Icon_Next_D.Get()
                };

                TapGestureRecognizer imgSwipeForwardRecognizer = new TapGestureRecognizer();
                // The forward arrow reuses the swipe-left handler, so tapping it acts like swiping
                // to the next device.
                imgSwipeForwardRecognizer.Tapped += (s, e) => { Puff_OnSwapLeft(s, e); };
                imgSwipeForward.GestureRecognizers.Add(imgSwipeForwardRecognizer);

                Image imgSwipeBackward = new Image()
                {
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = App.Screen.ScreenWidthCol_1 - 5,
                    MinimumWidthRequest = App.Screen.ScreenWidthCol_1 - 5,
                    Aspect = Aspect.AspectFit,
                    Source = ModelData.lstEquipos != null && Index > 0 ? MediaApp.Images.Icon_Prev.Get() : MediaApp.Images.Icon_Prev_D.Get()
                };

                TapGestureRecognizer imgSwipeBackwardRecognizer = new TapGestureRecognizer();
                // The backward arrow reuses the swipe-right handler, which opens the previous
                // device.
                imgSwipeBackwardRecognizer.Tapped += (s, e) => { Puff_OnSwapRight(s, e); };
                imgSwipeBackward.GestureRecognizers.Add(imgSwipeBackwardRecognizer);

                // The add button is shown even with no devices, so pairing is always reachable.
                btnAdd = new ButtonCircle
                {
                    Margin = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.Center,                    
                    HeightRequest = App.Screen.ScreenWidthCol_3 + 25,
                    WidthRequest = App.Screen.ScreenWidthCol_3,
                    Text = L10n.Traslate("device.deviceselectionview.btnaddnew"),                    
                    Style = StyleApp.ButtonCircleStyle,
                    ButtonType = TipoBoton.ADD
                };
                btnAdd.OnClick += BtnPair_OnClick;

                btnConnect = new ButtonRound()
                {
                    Margin = new Thickness(0, 5),
                    Text = L10n.Traslate("device.deviceselectionview.btnselect"),
                    Style = StyleApp.ButtonRoundStyle,
                    HorizontalOptions = LayoutOptions.Center,
                    MinimumWidthRequest = App.Screen.ScreenWidthCol_4,
                    WidthRequest = App.Screen.ScreenWidthCol_4,
                    IsVisible = TieneEquipos
                };
                btnConnect.OnClick += BtnConnect_OnClick;

                btnDelete = new ButtonRound()
                {
                    Margin = new Thickness(0, 5),
                    Text = L10n.Traslate("device.deviceselectionview.btndelete"),
                    Style = StyleApp.ButtonRoundStyle,
                    HorizontalOptions = LayoutOptions.Center,
                    MinimumWidthRequest = App.Screen.ScreenWidthCol_4,
                    WidthRequest = App.Screen.ScreenWidthCol_4,
                    IsVisible = TieneEquipos
                };
                btnDelete.OnClick += BtnDelete_OnClick;

                Label lblBaseline = new Label()
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    Text = L10n.Traslate("Add new"),
                    Style = StyleApp.NormalTextStyle,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                #endregion
                
                // The page's own stack gets a single scroll view holding, top to bottom: the
                // message, the row of back arrow, card and forward arrow, the selected label, and
                // the button column.
                Spacing = 0;
                Children.Add(new ScrollView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout()
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            lblText,
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                Spacing = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Start,
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    imgSwipeBackward,
                                    puff,
                                    imgSwipeForward
                                }
                            },
                            lblStateSelected,
                            new StackLayout()
                            {
                                Padding = new Thickness(0),
                                Margin = new Thickness(0),
                                Spacing = 0,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                Orientation = StackOrientation.Vertical,
                                Children =
                                {
                                    btnConnect,
                                    btnDelete,
                                    btnAdd,
                                }
                            }
                        }
                    }
                });

                // SetIndexData is skipped when no list was ever loaded, leaving the card unbound.
                if(ModelData.lstEquipos != null)
                {
                    SetIndexData();
                }
                NavigationPageComponent.Instance.HideHourglass();

            }
            catch { }
        }

        #endregion

        #region HELPERS

        /// <summary>
        /// Binds the device at Index to the card and sets the connect button and selected label
        /// from whether it is the selected device. It must run after CreateView has built the card
        /// and buttons, since it writes to them.
        /// </summary>
        private void SetIndexData()
        {
            try
            {
                // An empty list yields a blank DTO, so the card, idEquipo and nombreEquipo get the
                // blank device's values instead of indexing into an empty list.
                equipo = ModelData.lstEquipos.Count > 0 ? ModelData.lstEquipos[Index] : new IOT_EquipoDto();
                puff.Equipo = equipo;

                // The selected device shows state "selected" with connect hidden, because it is
                // already in use; any other device shows "pair" with connect offered.
                if (ModelData.EquipoSeleccionado != null && equipo.Id == ModelData.EquipoSeleccionado.Id)
                {
                    puff.State = "selected";
                    btnConnect.IsVisible = false;
                }
                else
                {
                    puff.State = "pair";
                    btnConnect.IsVisible = TieneEquipos;
                }

                // The selected label shows exactly when connect is hidden and there are devices.
                // For example, with 2 devices and the shown one selected, connect is hidden and
                // the label appears; with 0 devices both stay hidden.
                lblStateSelected.IsVisible = !btnConnect.IsVisible && TieneEquipos;

                puff.OnSwapLeft += Puff_OnSwapLeft;
                puff.OnSwapRight += Puff_OnSwapRight;
                // A tap on the card acts like the connect button.
                puff.OnClick += BtnConnect_OnClick;

                this.idEquipo = equipo.Id;
                // The name is kept for the delete confirmation dialog.
                this.nombreEquipo = equipo.Nombre;
            }
            catch { }
        }        

        /// <summary>
        /// Adds 20 units of side margin to the page's working layout and none at top or bottom.
        /// </summary>
        public override Thickness MarginWorkLayout()
        {
            return new Thickness(20, 0, 20, 0);
        }

        #endregion
        
        #region EVENTS

        private async void BtnPair_OnClick(object sender, EventArgs e)
        {
            // Pairing starts only after the Bluetooth check passes; otherwise the click does
            // nothing.
            if (await BluetoothPairController.Instance.CheckBluetooth())
            {
                NavigationPageComponent.Instance.GotoNextPage(new pair.Step1View(), true, true);
            }
        }

        /// <summary>
        /// Swipe left means next device: a new page is built for Index + 1. At the last device
        /// nothing navigates, but the flag stays set, so the next connect click only clears it.
        /// </summary>
        private void Puff_OnSwapLeft(object sender, EventArgs e)
        {
            OnSwap = true;
            try
            {                
                if (Index + 1 < ModelData.lstEquipos.Count)
                {                    
                    NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(Index + 1), false, true);
                }
            }
            catch { OnSwap = false; }
        }

        private void Puff_OnSwapRight(object sender, EventArgs e)
        {
            try
            {
                OnSwap = true;
                if (Index - 1 >= 0)
                {                    
                    // Previous pages use the backward navigation call, next pages the forward one,
                    // so the two directions navigate differently.
                    NavigationPageComponent.Instance.GotoPrevPage(new DeviceSelectionView(Index - 1));
                }
            }
            catch { OnSwap = false; }
        }

        /// <summary>
        /// Makes the shown device the selected one and opens the control panel that matches its
        /// product type, unless the click belongs to a swipe.
        /// </summary>
        private void BtnConnect_OnClick(object sender, EventArgs e)
        {
            try {                
                if (!OnSwap)
                {
                    if (ModelData.lstEquipos != null && ModelData.lstEquipos.Count > 0)
                    {
                        ModelData.EquipoSeleccionado = ModelData.lstEquipos[Index];
                        // The current fragrance is cleared because it belonged to the previously
                        // selected device.
                        ModelData.FraganciaActual = null;
                        
                        // Only the Wi-Fi and Bluetooth product types navigate; any other value
                        // selects the device but stays on this page.
                        if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_WIFI)
                        {
                            NavigationPageComponent.Instance.GotoNextPage(new device.wifi.DeviceControlPanelView(), false, true);
                        } else
                        if (ModelData.EquipoSeleccionado.IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH)
                        {
                            NavigationPageComponent.Instance.GotoNextPage(new device.bluetooth.DeviceControlPanelView(), false, true);
                        }                        
                    }
                }
                else
                {
                    // The click paired with the swipe is absorbed here and the flag reset, so the
                    // next real click selects.
                    OnSwap = false;
                }
            }
            catch { }
            
        }

        private void BtnDelete_OnClick(object sender, EventArgs e)
        {
            // The delete goes ahead only when the dialog result, cast to int, equals 1.
            NavigationPageComponent.Instance.ShowDialog4G_Delete(nombreEquipo, (result) => {
                if (((int)result) == 1)
                {                                                        
                    try {
                        NavigationPageComponent.Instance.ShowHourglass();
                        Task.Factory.StartNew(async () => {
                            // The device is deleted together with its fragrance data for the
                            // current user, whose id is sent as a string.
                            Boolean deleted = await DeviceSelectionController.Instance.DeleteDeviceWithFragrance(equipo, ModelData.UsuarioSeleccionado.Id + "");
                            
                            if (deleted)
                            {
                                // After a successful delete, page 1 is fetched again and replaces
                                // both cached collections, with empty ones when the fetch returns
                                // null.
                                PagingDeviceDto _data = await DeviceSelectionController.Instance.GetDevices(1);
                                ModelData.pgnEquipos = _data ?? new PagingDeviceDto();
                                ModelData.lstEquipos = _data?.Data ?? new List<IOT_EquipoDto>();

                                NavigationPageComponent.Instance.HideHourglass();

                                // The view stays on the same position when it still exists after
                                // the delete. Otherwise it falls back to 0. For example, deleting
                                // the last of 3 devices at Index 2 leaves Count 2, so it shows
                                // index 0. The new page is built on the main thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                if(Index >= 0 && Index < ModelData.lstEquipos.Count)
                                {
                                    NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(Index), true, true);
                                }
                                else
                                {
                                    NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(0), true, true);
                                }                                                                
                                });
                            }
                            else
                            {
                                // On a failed delete only the hourglass is hidden and the page
                                // stays as it was.
                                NavigationPageComponent.Instance.HideHourglass();
                            }
                        });                        
                        
                    }
                    catch(Exception ) {
                        // Only an exception raised while showing the hourglass or starting the
                        // task reaches here; the page is then rebuilt at the first device.
                        NavigationPageComponent.Instance.GotoNextPage(new DeviceSelectionView(0), true, true);
                    }
                }
            });
        }
        
        #endregion
    }
}
