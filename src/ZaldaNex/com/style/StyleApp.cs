/*
 * Builds the app's shared look: colour constants, sizes and Xamarin.Forms Style objects for
 * labels, custom round, circle, footer and intensity buttons, and round entry and read fields. The
 * colour and size fields are set by their initializers first. The static constructor then builds
 * every Style from those values, and from base font sizes passed through App.Screen and font
 * helpers reached through Fonts. Other code reads the public fields directly. A style's values are
 * fixed when it is built, so later changes to a colour field do not reach it. If the constructor
 * throws, the error is reported and any style not yet built stays null.
 */
using static ZaldaNex.com.style.MediaApp;
using SkiaSharp;
using Xamarin.Forms;
using SkiaSharp.Extended.Iconify;
using Xamarin.Forms.Xaml;
using ZaldaNex.com.component;
using ZaldaNex.com.layout;

namespace ZaldaNex.com.style
{
    /// <summary>
    /// Static holder with no instances. Because it declares a static constructor, the runtime runs
    /// all field initializers and then that constructor exactly once, on the first access to any
    /// member. That first access must come after App.Screen and the font helpers can answer, or the
    /// style block fails. Field initializers run top to bottom before the constructor body, so
    /// every colour and size below is already set when the styles are built.
    /// </summary>
    public static class StyleApp
    {
        /// <summary>
        /// All of these are public static fields that are not readonly, so any code may reassign
        /// them. Xamarin.Forms Color is a struct, so each style built below holds its own copy.
        /// Reassigning a field after the first access therefore changes only code that reads the
        /// field later, not the styles already built.
        /// </summary>
        public static Color ColorWhite = Color.FromHex("#FFFFFFFF");
        /// <summary>
        /// ColorGray is the text colour of SubTitleLabelStyle, SubSubTitleLabelStyle and the two
        /// FragranceName title styles.
        /// </summary>
        public static Color ColorGray = Color.FromHex("#FFDBDCDD");
        /// <summary>
        /// ColorGrayDark and the next few colours are plain values for other code; none of the
        /// styles below reads them.
        /// </summary>
        public static Color ColorGrayDark = Color.FromHex("#FF808285");
        public static Color ColorGrayLigth = Color.FromHex("#FFDBDBEA");
        /// <summary>
        /// Color.FromHex reads an eight-digit string as alpha first. This one starts with EE rather
        /// than FF, so it is slightly see-through. The link styles use it as their stroke colour in
        /// the down, tap and disable states.
        /// </summary>
        public static Color ColorWhiteTransparent = Color.FromHex("#EEFFFFFF");
        public static Color ColorBarDown = Color.FromHex("#FFC5C7C9");
        /// <summary>
        /// ColorRed is the text colour of ErrorLabelStyle.
        /// </summary>
        public static Color ColorRed = Color.Red;
        public static Color ColorGreen = Color.Green;
        public static Color ColorYelow = Color.Honeydew;
        /// <summary>
        /// A six-digit string carries no alpha digits, so FromHex makes it fully opaque.
        /// ButtonIntensityStyle uses this colour in both its normal and its selected background
        /// sets.
        /// </summary>
        public static Color ColorVioleta = Color.FromHex("#6B2973");
        /// <summary>
        /// Uses the same string as ColorGrayLigth but is a separate field. ButtonStrokeColorDisable
        /// and ButtonTextColorDisable copy it through their initializers. Those initializers only
        /// see this value because this line comes first in the file; moved below them, they would
        /// copy the default Color instead.
        /// </summary>
        public static Color ColorDisabled = Color.FromHex("#FFDBDBEA");

        /// <summary>
        /// HeatherTextColor is the text colour of HeaderLabelStyle and MenuLabelStyle.
        /// HeatherBackgroundColor is not used by any style in this class.
        /// </summary>
        public static Color HeatherBackgroundColor = Color.White;
        public static Color HeatherTextColor = Color.FromHex("#FF808285");
        /// <summary>
        /// Null until the static constructor assigns it. Like every Style field here, it stays null
        /// if that constructor fails before reaching its assignment.
        /// </summary>
        public static Style HeaderLabelStyle;

        /// <summary>
        /// The WorkLayout colours are exposed as plain values; no style built in this class reads
        /// them.
        /// </summary>
        public static Color WorkLayoutBackgroundColorDefault = Color.FromHex("#FF808184");
        public static Color WorkLayoutBackgroundColor = Color.FromHex("#FFDCDDDE");
        public static Color WorkLayoutBackgroundColorNaranja = Color.FromHex("#FFFFD77D");
        public static Color WorkLayoutBackgroundColorWhite = Color.White;
        public static Color WorkLayoutTextColor = Color.FromHex("#FF808285");

        /// <summary>
        /// Every Style field in this block is declared without an initializer. Each one is filled
        /// in by the static constructor, in the order written there, not in the order of these
        /// declarations.
        /// </summary>
        public static Style ErrorLabelStyle;
        public static Style MenuLabelStyle;
        public static Style NormalLabelStyle;
        public static Style NormalLabelStyleDark;
        public static Style NormalLabelStyleLigth;
        public static Style NormalTextStyle;
        public static Style NormalDialogTextStyle;
        public static Style NormalTextLightStyle;
        public static Style NormalTextStyleMini;
        public static Style NormalBoldTextStyle;
        public static Style TitleOrangeLabelStyle;
        public static Style TitleWhiteLabelStyle;
        public static Style SubTitleLabelStyle;
        public static Style SubSubTitleLabelStyle;
        public static Style TitleCurrentFragranceNameLabelStyle;
        public static Style TitleCurrentFragranceDescLabelStyle;
        public static Style TitleLibraryFragranceNameLabelStyle;
        public static Style TitleLibraryFragranceDescLabelStyle;

        /// <summary>
        /// Set to a transparent-background label style with white text at base size 14 in the
        /// regular family.
        /// </summary>
        public static Style ToastLabelStyle;

        /// <summary>
        /// ButtonHeight is the HeightRequest of the round, animated, circle, toggle and intensity
        /// button styles. LinkHeight sets both HeightRequest and MinimumHeightRequest of the two
        /// link styles, so a link stays short.
        /// </summary>
        public static double ButtonHeight = 40;
        public static double LinkHeight = 10;
        /// <summary>
        /// These four colours fill the "up", "down", "tap" and "disable" keys of the button
        /// background ColorState sets. Up and Disable use the same string, so a disabled button's
        /// background matches an idle one; only the stroke and text disable colours set it apart.
        /// </summary>
        public static Color ButtonBackgroundColorUp = Color.FromHex("#FFFFFFFF");
        public static Color ButtonBackgroundColorDown = Color.FromHex("#FFAAAAAA");
        public static Color ButtonBackgroundColorTap = Color.FromHex("#FF999999");
        public static Color ButtonBackgroundColorDisable = Color.FromHex("#FFFFFFFF");
        /// <summary>
        /// Used only under the extra "animated" key that ButtonRoundAnimatedStyle adds to its
        /// background set.
        /// </summary>
        public static Color ButtonBackgroundColorAnimated = Color.FromHex("#999999");

        /// <summary>
        /// Stroke width of the round, animated, circle and intensity buttons. The link and entry
        /// styles set a stroke width of 0 instead.
        /// </summary>
        public static float ButtonStrokeWidth = 1.3f;
        /// <summary>
        /// The styles below pass base sizes straight to App.Screen.GetFontSizeF and do not read
        /// this field.
        /// </summary>
        public static float ButtonFontSize = 18;

        public static Color ButtonStrokeColor = Color.FromHex("#FF6D6E71");
        /// <summary>
        /// Copies ColorDisabled when the initializers run, so a later change to ColorDisabled does
        /// not reach this field. The same holds for ButtonTextColorDisable two lines below.
        /// </summary>
        public static Color ButtonStrokeColorDisable = ColorDisabled;
        public static Color ButtonTextColor = Color.FromHex("#FF6D6E71");
        public static Color ButtonTextColorDisable = ColorDisabled;

        /// <summary>
        /// The orange stroke and text colours are plain values for other code; no style here reads
        /// them.
        /// </summary>
        public static Color ButtonStrokeOrangeColor = Color.FromHex("#FFF37246");
        public static Color ButtonTextOrangeColor = Color.FromHex("#FFF37246");

        /// <summary>
        /// Button styles all use ColorState values keyed by state name. Each setter gets its own
        /// ColorState instance, and every control that takes the same style shares that instance.
        /// </summary>
        public static Style ButtonRoundStyle;
        public static Style ButtonLinkStyle;
        public static Style ButtonLinkStyle18;
        
        /// <summary>
        /// Same as ButtonRoundStyle except for the control type and an extra "animated" background
        /// key.
        /// </summary>
        public static Style ButtonRoundAnimatedStyle;
        
        /// <summary>
        /// The three circle styles share height, layout, colours and stroke width. They differ only
        /// in the IsToggle setter, the font family and the base font size.
        /// </summary>
        public static Style ButtonCircleStyle;
        public static Style ButtonCircleToggleStyle;
        public static Style ButtonCircleOffToggleStyle;

        /// <summary>
        /// Set to a style for ButtonFooter that carries only a typeface (HelveticaNeueLight) and a
        /// base size of 15. Height and colours are left to the control itself.
        /// </summary>
        public static Style ButtonFooterStyle;

        /// <summary>
        /// Set to a style with two background sets: a normal one and a "Selected" one. The normal
        /// set puts ColorVioleta on "down", and the selected set puts it on "up". A selected
        /// control at rest therefore shows the same violet that an unselected one shows while
        /// pressed. The stroke and text colours are the same in both sets. It uses the bold
        /// typeface at base size 20.
        /// </summary>
        public static Style ButtonIntensityStyle;
        
        /// <summary>
        /// Text colours for the label styles. LabelColorEnabled serves NormalLabelStyle,
        /// NormalLabelStyleLigth and TitleLibraryFragranceDescLabelStyle. LabelColorEnabledDark
        /// serves the Dark and CurrentFragranceDesc styles. LabelColorTitleOrange serves
        /// TitleOrangeLabelStyle only.
        /// </summary>
        public static Color LabelColorEnabled = Color.FromHex("#FFC7C8CA");
        public static Color LabelColorEnabledDark = Color.FromHex("#FF808184");
        public static Color LabelColorTitleOrange = Color.FromHex("#FFF37246");

        /// <summary>
        /// TextColorEnabled is the text colour of every "Text" label style. TextColorDisabled is
        /// not read by any style here.
        /// </summary>
        public static Color TextColorEnabled = Color.FromHex("#FF6D6E71");
        public static Color TextColorDisabled = Color.FromHex("#FFC7C8CA");
        
        /// <summary>
        /// HeightRequest shared by all seven entry and read styles.
        /// </summary>
        public static double EntryHeight = 36;
        /// <summary>
        /// Enabled and Disabled use the same string, so the "enable" and "disable" keys of the
        /// entry background sets give the same colour. Only the "error" key, fed by
        /// EntryBackgroundColorError, looks different.
        /// </summary>
        public static Color EntryBackgroundColorEnabled = Color.FromHex("#FFDCDDDE");
        public static Color EntryBackgroundColorDisabled = Color.FromHex("#FFDCDDDE");
        public static Color EntryBackgroundColorError = Color.FromHex("#FF990000");
        public static Color EntryTextColor = Color.FromHex("#FF808285");

        /// <summary>
        /// The entry and read styles set a plain Color for text, not a ColorState. Their text
        /// colour therefore does not change with the enable, disable or error state.
        /// </summary>
        public static Style EntryRoundPasswordStyle;
        public static Style EntryRoundIconStyle;
        public static Style EntryRoundButtonStyle;
        public static Style EntryRoundStyle;
        public static Style EntryRoundErrorStyle;
        public static Style ReadRoundIconStyle;
        public static Style ReadRoundButtonStyle;

        /// <summary>
        /// DialogShadowColor starts with 66, so it is mostly transparent.
        /// </summary>
        public static Color DialogBackgroundColor = Color.FromHex("#FFFFFFFF");
        public static Color DialogTextColor = Color.FromHex("#FF333333");
        public static Color DialogShadowColor = Color.FromHex("#66000000");
        /// <summary>
        /// Read each time it is accessed, not cached. It compares Device.RuntimePlatform with
        /// Device.Android and returns -5 on Android and 2 on any other platform. For example, a
        /// caller that adds it to a base margin of 10 gets 5 on Android and 12 on iOS.
        /// </summary>
        public static double GetMarginLabelPanels { get { return Device.RuntimePlatform == Device.Android ? -5 : 2; } }


        /// <summary>
        /// Runs once, on the first access to the class, after all field initializers. It builds
        /// each Style in the order written. Font sizes come from App.Screen at that moment:
        /// GetFontSize for label and entry styles, GetFontSizeF for button styles. A base size
        /// passed as 21 thus becomes whatever App.Screen returns when the constructor runs, and it
        /// never changes afterwards.
        /// </summary>
        static StyleApp()
        {
            // A throw anywhere in this block stops all later assignments. The error is caught
            // below and not rethrown, so the class still finishes initializing with no
            // TypeInitializationException. Any style built after the failing line stays null, and
            // since a static constructor runs only once, it is never retried.
            try
            {
                /***
                 * Cabeceras
                 */

                ErrorLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorRed },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(21)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()}
                    }
                };

                // Same setters as ErrorLabelStyle except that the text colour is HeatherTextColor
                // instead of ColorRed. MenuLabelStyle below repeats these setters exactly. Every
                // label style sets the same five properties: transparent background, text colour,
                // font attributes, base size and font family.
                HeaderLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = HeatherTextColor },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(21)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()}
                    }
                };

                // The only label style with hard-coded white text. It uses Color.White rather than
                // the ColorWhite field, so reassigning ColorWhite would not affect it.
                ToastLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = Color.White },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeue.FontName()}
                    }
                };

                // Identical to HeaderLabelStyle: same colour, light family and base size 21.
                MenuLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = HeatherTextColor },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(21)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()}
                    }
                };

                /***
                 * Etiquetas
                 */

                NormalLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Like NormalLabelStyle, but with the darker label colour and base size 12 instead
                // of 14.
                NormalLabelStyleDark = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorEnabledDark },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(12)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Uses LabelColorEnabled and size 12 like the Dark variant's size, but switches to
                // the regular family with no bold attribute.
                NormalLabelStyleLigth = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(12)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeue.FontName()}
                    }
                };

                // Bold orange text at base size 18, used only for this title style.
                TitleOrangeLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorTitleOrange },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Reads the ColorWhite field, unlike the toast style, and uses the largest bold
                // base size among the title styles, 20.
                TitleWhiteLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorWhite },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(20)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // SubTitleLabelStyle and SubSubTitleLabelStyle differ only in base size: 12 here
                // and 10 in the next one.
                SubTitleLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorGray },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(12)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // The smallest label size in the class, base 10.
                SubSubTitleLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorGray },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(10)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // FontAttributes is None, so the bold look comes only from the HelveticaNeueBold
                // family. It differs from NormalTextStyle below only in that family.
                NormalBoldTextStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = TextColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Regular family at base size 18 with TextColorEnabled. The Dialog, Light and Mini
                // styles vary only its size or its family.
                NormalTextStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = TextColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeue.FontName()}
                    }
                };

                // Same as NormalTextStyle but at base size 22.
                NormalDialogTextStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = TextColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(22)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeue.FontName()}
                    }
                };
                
                // Same as NormalTextStyle but in the light family.
                NormalTextLightStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = TextColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()}
                    }
                };

                // Same as NormalTextStyle but at base size 14.
                NormalTextStyleMini = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = TextColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeue.FontName()}
                    }
                };

                // The CurrentFragrance and LibraryFragrance name styles differ only in base size:
                // 18 here and 16 for the library one.
                TitleCurrentFragranceNameLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorGray },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Bold, dark label colour, base 14.
                TitleCurrentFragranceDescLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorEnabledDark },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // Bold gray, base 16.
                TitleLibraryFragranceNameLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = ColorGray },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(16)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // FontAttributes is None while the family is bold, the same mix as
                // NormalBoldTextStyle. Base size 12 with LabelColorEnabled.
                TitleLibraryFragranceDescLabelStyle = new Style(typeof(Label))
                {
                    Setters = {
                        new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                        new Setter { Property = Label.TextColorProperty, Value = LabelColorEnabled },
                        new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None },
                        new Setter { Property = Label.FontSizeProperty, Value = App.Screen.GetFontSize(12)},
                        new Setter { Property = Label.FontFamilyProperty, Value = Fonts.HelveticaNeueBold.FontName()}
                    }
                };

                // <---------     Botones     --------->

                ButtonRoundStyle = new Style(typeof(ButtonRound))
                {
                    Setters = {
                        new Setter { Property = ButtonRound.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonRound.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonRound.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonRound.StrokeColorProperty, Value = new ColorState()
                            .Add("up", ButtonStrokeColor)
                            .Add("down", ButtonStrokeColor)
                            .Add("tap", ButtonStrokeColor)
                            .Add("disable", ButtonStrokeColorDisable)},
                        new Setter { Property = ButtonRound.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonRound.TextColorProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonRound.TypefaceProperty, Value = Fonts.HelveticaNeueLight.FontTypeFace()},
                        new Setter { Property = ButtonRound.FontSizeProperty, Value = App.Screen.GetFontSizeF(20)}
                    }
                };

                // Link-like ButtonRound. In the "up" state both the background and the stroke are
                // transparent, so only the text shows until the control is pressed or disabled.
                // HorizontalOptions Start lets it take its natural width instead of filling the
                // row. It uses the bold typeface at base size 16.
                ButtonLinkStyle = new Style(typeof(ButtonRound))
                {
                    Setters = {
                        new Setter { Property = ButtonRound.HeightRequestProperty, Value = LinkHeight},
                        new Setter { Property = ButtonRound.MinimumHeightRequestProperty, Value = LinkHeight},
                        new Setter { Property = ButtonRound.HorizontalOptionsProperty, Value = LayoutOptions.Start},
                        new Setter { Property = ButtonRound.ButtonColorProperty, Value = new ColorState()
                            .Add("up", Color.Transparent)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonRound.StrokeColorProperty, Value = new ColorState()
                            .Add("up", Color.Transparent)
                            .Add("down", ColorWhiteTransparent)
                            .Add("tap", ColorWhiteTransparent)
                            .Add("disable", ColorWhiteTransparent)},
                        new Setter { Property = ButtonRound.StrokeWidthProperty, Value = 0},
                        new Setter { Property = ButtonRound.TextColorProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonRound.TypefaceProperty, Value = Fonts.HelveticaNeueBold.FontTypeFace()},
                        new Setter { Property = ButtonRound.FontSizeProperty, Value = App.Screen.GetFontSizeF(16)}
                    }
                };

                // Every setter matches ButtonLinkStyle except the base font size, which is 18
                // instead of 16.
                ButtonLinkStyle18 = new Style(typeof(ButtonRound))
                {
                    Setters = {
                        new Setter { Property = ButtonRound.HeightRequestProperty, Value = LinkHeight},
                        new Setter { Property = ButtonRound.MinimumHeightRequestProperty, Value = LinkHeight},
                        new Setter { Property = ButtonRound.HorizontalOptionsProperty, Value = LayoutOptions.Start},
                        new Setter { Property = ButtonRound.ButtonColorProperty, Value = new ColorState()
                            .Add("up", Color.Transparent)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonRound.StrokeColorProperty, Value = new ColorState()
                            .Add("up", Color.Transparent)
                            .Add("down", ColorWhiteTransparent)
                            .Add("tap", ColorWhiteTransparent)
                            .Add("disable", ColorWhiteTransparent)},
                        new Setter { Property = ButtonRound.StrokeWidthProperty, Value = 0},
                        new Setter { Property = ButtonRound.TextColorProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonRound.TypefaceProperty, Value = Fonts.HelveticaNeueBold.FontTypeFace()},
                        new Setter { Property = ButtonRound.FontSizeProperty, Value = App.Screen.GetFontSizeF(18)}
                    }
                };
                
                // The background set has a fifth "animated" key, but the stroke and text sets keep
                // four keys. The stroke setter names ButtonRound.StrokeColorProperty, while the
                // other setters name ButtonRoundAnimated's properties.
                ButtonRoundAnimatedStyle = new Style(typeof(ButtonRoundAnimated))
                {
                    Setters = {
                        new Setter { Property = ButtonRoundAnimated.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonRoundAnimated.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonRoundAnimated.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)
                            .Add("animated", ButtonBackgroundColorAnimated)},
                        new Setter { Property = ButtonRound.StrokeColorProperty, Value = new ColorState()
                            .Add("up", ButtonStrokeColor)
                            .Add("down", ButtonStrokeColor)
                            .Add("tap", ButtonStrokeColor)
                            .Add("disable", ButtonStrokeColorDisable)},
                        new Setter { Property = ButtonRoundAnimated.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonRoundAnimated.TextColorProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonRoundAnimated.TypefaceProperty, Value = Fonts.HelveticaNeueLight.FontTypeFace()},
                        new Setter { Property = ButtonRoundAnimated.FontSizeProperty, Value = App.Screen.GetFontSizeF(20)}
                    }
                };

                // Stroke and text colours come from the single-colour ColorState constructor
                // rather than from per-state keys. Only the background set lists "up", "down",
                // "tap" and "disable".
                ButtonCircleStyle = new Style(typeof(ButtonCircle))
                {
                    Setters = {
                        new Setter { Property = ButtonCircle.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonCircle.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonCircle.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonCircle.StrokeColorProperty, Value = new ColorState(ButtonStrokeColor)},
                        new Setter { Property = ButtonCircle.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonCircle.TextColorProperty, Value = new ColorState(ButtonTextColor)},
                        new Setter { Property = ButtonCircle.TypefaceProperty, Value = Fonts.HelveticaNeueLight.FontTypeFace()},
                        new Setter { Property = ButtonCircle.FontSizeProperty, Value = App.Screen.GetFontSizeF(16)}
                    }
                };

                // Sets IsToggle to true and uses the smallest button base size, 10, in the light
                // typeface.
                ButtonCircleToggleStyle = new Style(typeof(ButtonCircle))
                {
                    Setters = {
                        new Setter { Property = ButtonCircle.IsToggleProperty, Value = true},
                        new Setter { Property = ButtonCircle.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonCircle.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonCircle.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonCircle.StrokeColorProperty, Value = new ColorState(ButtonStrokeColor)},
                        new Setter { Property = ButtonCircle.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonCircle.TextColorProperty, Value = new ColorState(ButtonTextColor)},
                        new Setter { Property = ButtonCircle.TypefaceProperty, Value = Fonts.HelveticaNeueLight.FontTypeFace()},
                        new Setter { Property = ButtonCircle.FontSizeProperty, Value = App.Screen.GetFontSizeF(10)}
                    }
                };

                // Also sets IsToggle to true. It differs from ButtonCircleToggleStyle only in the
                // regular typeface and a base size of 15.
                ButtonCircleOffToggleStyle = new Style(typeof(ButtonCircle))
                {
                    Setters = {
                        new Setter { Property = ButtonCircle.IsToggleProperty, Value = true},
                        new Setter { Property = ButtonCircle.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonCircle.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonCircle.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonCircle.StrokeColorProperty, Value = new ColorState(ButtonStrokeColor)},
                        new Setter { Property = ButtonCircle.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonCircle.TextColorProperty, Value = new ColorState(ButtonTextColor)},
                        new Setter { Property = ButtonCircle.TypefaceProperty, Value = Fonts.HelveticaNeue.FontTypeFace()},
                        new Setter { Property = ButtonCircle.FontSizeProperty, Value = App.Screen.GetFontSizeF(15)}
                    }
                };

                // <-----     botones del pie   ------>

                ButtonFooterStyle = new Style(typeof(ButtonFooter))
                {
                    Setters = {
                        new Setter { Property = ButtonFooter.TypefaceProperty, Value = Fonts.HelveticaNeueLight.FontTypeFace()},
                        new Setter { Property = ButtonFooter.FontSizeProperty, Value = App.Screen.GetFontSizeF(15)}
                    }
                };

                // <-----     botones de intensidad   ------>

                ButtonIntensityStyle = new Style(typeof(ButtonIntensity))
                {
                    Setters = {
                        new Setter { Property = ButtonCircle.HeightRequestProperty, Value = ButtonHeight},
                        new Setter { Property = ButtonCircle.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ButtonIntensity.ButtonColorProperty, Value = new ColorState()
                            .Add("up", ButtonBackgroundColorUp)
                            .Add("down", ColorVioleta)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonIntensity.ButtonColorSelectedProperty, Value = new ColorState()
                            .Add("up", ColorVioleta)
                            .Add("down", ButtonBackgroundColorDown)
                            .Add("tap", ButtonBackgroundColorTap)
                            .Add("disable", ButtonBackgroundColorDisable)},
                        new Setter { Property = ButtonIntensity.StrokeColorProperty, Value = new ColorState()
                            .Add("up", ButtonStrokeColor)
                            .Add("down", ButtonStrokeColor)
                            .Add("tap", ButtonStrokeColor)
                            .Add("disable", ButtonStrokeColorDisable)},
                        new Setter { Property = ButtonIntensity.TextColorProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonIntensity.StrokeColorSelectedProperty, Value = new ColorState()
                            .Add("up", ButtonStrokeColor)
                            .Add("down", ButtonStrokeColor)
                            .Add("tap", ButtonStrokeColor)
                            .Add("disable", ButtonStrokeColorDisable)},
                        new Setter { Property = ButtonIntensity.TextColorSelectedProperty, Value = new ColorState()
                            .Add("up", ButtonTextColor)
                            .Add("down", ButtonTextColor)
                            .Add("tap", ButtonTextColor)
                            .Add("disable", ButtonTextColorDisable)},
                        new Setter { Property = ButtonIntensity.StrokeWidthProperty, Value = ButtonStrokeWidth},
                        new Setter { Property = ButtonIntensity.TypefaceProperty, Value = Fonts.HelveticaNeueBold.FontTypeFace()},
                        new Setter { Property = ButtonIntensity.FontSizeProperty, Value = App.Screen.GetFontSizeF(20)}
                    }
                };

                /***
                 * Entradas de texto
                 */

                EntryRoundButtonStyle = new Style(typeof(EntryRoundButton))
                {
                    Setters = {
                        new Setter { Property = EntryRoundButton.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = EntryRoundButton.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = EntryRoundButton.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = EntryRoundButton.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = EntryRoundButton.StrokeWidthProperty, Value = 0},
                        new Setter { Property = EntryRoundButton.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = EntryRoundButton.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = EntryRoundButton.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = EntryRoundButton.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // Same setters as EntryRoundButtonStyle, applied to EntryRoundPassword. Background
                // keys are "enable", "disable" and "error". The stroke is a single ColorState of
                // the enabled background with width 0, and the text is at base size 14 in the
                // light family.
                EntryRoundPasswordStyle = new Style(typeof(EntryRoundPassword))
                {
                    Setters = {
                        new Setter { Property = EntryRoundPassword.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = EntryRoundPassword.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = EntryRoundPassword.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = EntryRoundPassword.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = EntryRoundPassword.StrokeWidthProperty, Value = 0},
                        new Setter { Property = EntryRoundPassword.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = EntryRoundPassword.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = EntryRoundPassword.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = EntryRoundPassword.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // Setter for setter, the same as EntryRoundButtonStyle and with the same target
                // type. It is a separate Style object, so the two can be changed independently.
                EntryRoundIconStyle = new Style(typeof(EntryRoundButton))
                {
                    Setters = {
                        new Setter { Property = EntryRoundButton.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = EntryRoundButton.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = EntryRoundButton.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = EntryRoundButton.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = EntryRoundButton.StrokeWidthProperty, Value = 0},
                        new Setter { Property = EntryRoundButton.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = EntryRoundButton.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = EntryRoundButton.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = EntryRoundButton.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // The one entry style at base size 18; the other entry and read styles use 14.
                EntryRoundStyle = new Style(typeof(EntryRound))
                {
                    Setters = {
                        new Setter { Property = EntryRound.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = EntryRound.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = EntryRound.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = EntryRound.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = EntryRound.StrokeWidthProperty, Value = 0},
                        new Setter { Property = EntryRound.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = EntryRound.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = EntryRound.FontSizeProperty, Value = App.Screen.GetFontSize(18)},
                        new Setter { Property = EntryRound.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // Same as EntryRoundStyle except for base size 14. Its background set has the same
                // three keys and colours, so the error colour still depends on the "error" key
                // being chosen, not on picking this style.
                EntryRoundErrorStyle = new Style(typeof(EntryRound))
                {
                    Setters = {
                        new Setter { Property = EntryRound.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = EntryRound.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = EntryRound.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = EntryRound.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = EntryRound.StrokeWidthProperty, Value = 0},
                        new Setter { Property = EntryRound.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = EntryRound.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = EntryRound.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = EntryRound.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // The entry setters applied to ReadRoundButton, with the same height, colours,
                // zero stroke and base size 14.
                ReadRoundButtonStyle = new Style(typeof(ReadRoundButton))
                {
                    Setters = {
                        new Setter { Property = ReadRoundButton.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = ReadRoundButton.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ReadRoundButton.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = ReadRoundButton.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = ReadRoundButton.StrokeWidthProperty, Value = 0},
                        new Setter { Property = ReadRoundButton.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = ReadRoundButton.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = ReadRoundButton.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = ReadRoundButton.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };

                // Setter for setter, the same as ReadRoundButtonStyle and with the same target
                // type, but kept as its own Style object.
                ReadRoundIconStyle = new Style(typeof(ReadRoundButton))
                {
                    Setters = {
                        new Setter { Property = ReadRoundButton.HeightRequestProperty, Value = EntryHeight},
                        new Setter { Property = ReadRoundButton.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                        new Setter { Property = ReadRoundButton.ButtonColorProperty, Value = new ColorState()
                            .Add("enable", EntryBackgroundColorEnabled)
                            .Add("disable", EntryBackgroundColorDisabled)
                            .Add("error", EntryBackgroundColorError)},
                        new Setter { Property = ReadRoundButton.StrokeColorProperty, Value = new ColorState(EntryBackgroundColorEnabled)},
                        new Setter { Property = ReadRoundButton.StrokeWidthProperty, Value = 0},
                        new Setter { Property = ReadRoundButton.TextColorProperty, Value = EntryTextColor},
                        new Setter { Property = ReadRoundButton.FontAttributesProperty, Value = FontAttributes.None},
                        new Setter { Property = ReadRoundButton.FontSizeProperty, Value = App.Screen.GetFontSize(14)},
                        new Setter { Property = ReadRoundButton.FontFamilyProperty, Value = Fonts.HelveticaNeueLight.FontName()},
                    }
                };
            }
            catch (System.Exception ex)
            {
                // Reports the handled exception to App Center Crashes and lets initialization
                // finish. Styles not reached before the exception remain null.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
    }
}
