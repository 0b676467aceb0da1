/*
 * Builds one fragrance tile for a library view: a circular gauge of the shots left, a close button
 * over its lower right edge, and a column of labels for name, descriptors and date. The
 * constructor reads the passed DTO once, so later changes to Fragrance do not redraw the tile.
 * Tapping the gauge runs the command of the item's first gesture recognizer. The close button asks
 * for confirmation, deletes through FragranceController for the selected device, and reloads the
 * library when the current page is a FragranceSelectionView. Both handlers need a
 * TapGestureRecognizer at index 0 of GestureRecognizers, with Command and CommandParameter set.
 */
using Acr.UserDialogs;
using ZaldaNex.com.component;
using ZaldaNex.com.controller;
using ZaldaNex.com.dto;
using ZaldaNex.com.layout;
using ZaldaNex.com.layout.device;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using static ZaldaNex.com.style.MediaApp;
using ZaldaNex.gq.localize;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZaldaNex.com.component
{
    public class FragranceLibraryItem : StackLayout
    {
        /// <summary>
        /// Set only by the constructor, and passed as the command parameter when the gauge is
        /// tapped.
        /// </summary>
        public IOT_FraganciaDto Fragrance { get; set; }

        public FragranceLibraryItem(IOT_FraganciaDto data)
        {
            Fragrance = data;
            float progress = 0;
            // Progress is the share of shots left, not used: with MaximoDisparos 200 and Disparos
            // 50 it is (150 * 100) / 200 = 75. If this throws, for example when UsuarioFragancia
            // is null, the error is reported and progress stays 0.
            try {
                progress = Convert.ToSingle(((data.MaximoDisparos - Fragrance.UsuarioFragancia.Disparos) * 100) / data.MaximoDisparos); //Puesto al revés para coincidir con la otra app
            } catch (Exception ex) {
                Crashes.TrackError(ex);
            }


            CircleProgress circleProgress = new CircleProgress {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = App.Screen.ScreenWidthCol_3,
                HeightRequest = App.Screen.ScreenWidthCol_3,
                StrokeUpWidth = 12,
                StrokeDownWidth = 8,
                BarUpColor = new ColorState(Color.FromHex(Fragrance.Color)),
                BarDownColor = new ColorState(StyleApp.ColorBarDown),
                Typeface = MediaApp.Fonts.HelveticaNeueLight.FontTypeFace(),
                Porcentaje = progress > 0 ? progress / 100 : 0
            };

            // Both click handlers are wired here, before any gesture recognizer exists, so they
            // only read GestureRecognizers[0] later, when a click happens.
            circleProgress.OnClick += Circle_OnClick;

            ButtonCircle btnClose = new ButtonCircle {
                ButtonType = TipoBoton.CLOSE,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = App.Screen.ScreenWidthCol_2 / 3 ,
                StrokeWidth = 1
            };

            btnClose.OnClick += BtnDelete_OnClick;

            RelativeLayout relative = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, -5)
            };
            // The gauge fills the parent's width, but its height is fixed at one third-column of
            // screen width, which sets the height of the relative layout.
            relative.Children.Add(circleProgress, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((p) => {return p.Width; }), Constraint.Constant(App.Screen.ScreenWidthCol_3)) ;

            // X is a constant offset that ignores the parent's size. Y is the gauge height minus
            // the button size, so the bottom of the button lines up with the bottom of the gauge.
            relative.Children.Add(btnClose, Constraint.RelativeToParent((p) => { return App.Screen.ScreenWidthCol_3+30; }), Constraint.Constant(App.Screen.ScreenWidthCol_3 - App.Screen.ScreenWidthCol_2 / 3),
                Constraint.Constant(App.Screen.ScreenWidthCol_2 / 3), Constraint.Constant(App.Screen.ScreenWidthCol_2 / 3));

            this.Padding = new Thickness(0); ;
            this.Margin = new Thickness(0);
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Orientation = StackOrientation.Vertical;
            this.Children.Add(relative);
            // The negative Spacing pulls the stacked labels closer together. Each optional label
            // is hidden when its source value is missing.
            this.Children.Add(new StackLayout {
                Padding = new Thickness(0),
                Margin = new Thickness(0,  StyleApp.GetMarginLabelPanels , 0, 5),
                Spacing = -4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    new Label {
                        Style = StyleApp.TitleLibraryFragranceNameLabelStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = Fragrance.Nombre != null ? Fragrance.Nombre.ToUpper() : "",
                        TextColor = Color.FromHex(Fragrance.Color)

                    },
                    new Label
                    {
                        Style = StyleApp.TitleLibraryFragranceDescLabelStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = Fragrance.Codigo != null ? Fragrance.TipoRefill.ToUpper() : "",
                        IsVisible = Fragrance.Codigo != null
                    },
                    new Label
                    {
                        Style = StyleApp.TitleLibraryFragranceDescLabelStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = Fragrance.Tamano != null ? Fragrance.OpcionDisparo.ToUpper() : "",
                        IsVisible = Fragrance.Tamano != null
                    },
                    new Label
                    {
                        Style = StyleApp.TitleLibraryFragranceDescLabelStyle,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Text = Fragrance.UsuarioFragancia != null && Fragrance.UsuarioFragancia.Fecha.HasValue ? Fragrance.UsuarioFragancia.Fecha.Value.ToString("dd/MM/yy") : "",
                        IsVisible = Fragrance.UsuarioFragancia != null && Fragrance.UsuarioFragancia.Fecha.HasValue
                    }
                }
            });


            
        }

        /// <summary>
        /// Throws if the item has no gesture recognizer, or if the first one is not a
        /// TapGestureRecognizer with a Command.
        /// </summary>
        void Circle_OnClick(object sender, EventArgs e)
        {
            var gestureRecognizer = (TapGestureRecognizer)this.GestureRecognizers[0];
            gestureRecognizer.Command.Execute(Fragrance);
        }

        void BtnDelete_OnClick(object sender, EventArgs e)
        {

            // Result 1 is treated as the confirm choice. Any other result closes the dialog
            // without deleting anything.
            NavigationPageComponent.Instance.ShowDialog("", L10n.Traslate("dialog_message_delete_fragrance"), "", async (result) => {
                if ((int)result == 1)
                {
                    NavigationPageComponent.Instance.ShowHourglass();
                    try
                    {
                        // The fragrance comes from the tap recognizer's CommandParameter, not from
                        // the Fragrance property, so the two must refer to the same item.
                        var _fragrance = (IOT_FraganciaDto)((TapGestureRecognizer)(this.GestureRecognizers[0])).CommandParameter;
                        // Both Id and UsuarioFragancia.Id must have values; .Value throws on null,
                        // which is only reported, and the hourglass is hidden all the same.
                        await FragranceController.Instance.DeleteFragrance(ModelData.EquipoSeleccionado, _fragrance.Id.Value, _fragrance.UsuarioFragancia.Id.Value);
                        // Only a FragranceSelectionView on top is refreshed. On any other page the
                        // deleted tile stays until that page reloads.
                        if (NavigationPageComponent.Current is FragranceSelectionView)
                        {
                            ((FragranceSelectionView) NavigationPageComponent.Current).SetLibrary();
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                    NavigationPageComponent.Instance.HideHourglass();
                }
            },
            L10n.Traslate("button_confirm"),
            L10n.Traslate("button_cancelar") , Images.Icon_Warning.Get() ,"" );
        }
    }
}
