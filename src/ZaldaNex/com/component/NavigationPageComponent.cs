/*
 * Hosts every app screen (ContentPageBase) inside one ContentPage. The screens share a header bar,
 * a footer area, a spinner overlay, a toast and a slide-in menu, all kept as children of one
 * RelativeLayout. GotoNextPage and GotoPrevPage add the incoming screen beneath that chrome, slide
 * it in, fade the outgoing screen out, and copy the header, footer, menu and battery settings from
 * the screen into the chrome; the static lstBack list is the back stack they work with. The dialog
 * builders turn text, images and buttons into a body view, wrap it in a full-screen overlay
 * through CreateCustomDialog and track it in Dialogs until a button or the back key removes it.
 * OnBackButtonPressed handles the back key in a fixed order: close dialogs, close the menu, let
 * the current screen handle it, pop the back stack, and only then warn with a toast before letting
 * the platform exit. Most of the view work is posted with Device.BeginInvokeOnMainThread, so these
 * methods return before the screen changes.
 */
using ZaldaNex.gq.localize;
using ZaldaNex.com.style;
using ZaldaNex.com.layout;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using ZaldaNex.com.controller;
using Microsoft.AppCenter.Crashes;
using ZaldaNex.com.manager;
using ZaldaNex.com.httpService.data;
using ZaldaNex.com.dto;

namespace ZaldaNex.com.component
{
    /// <summary>
    /// The single navigation host; the constructor publishes itself as Instance, and the static
    /// Current and lstBack are shared by every instance.
    /// </summary>
    public class NavigationPageComponent : ContentPage
    {
        /// <summary>
        /// CreateDialog passes 1 to this callback when the first button is clicked and 2 when the
        /// second is clicked.
        /// </summary>
        public delegate void ReturnCallback(object result);
        /// <summary>
        /// Tapping it toggles the menu through the shared tap handler built in the constructor.
        /// </summary>
        public Image IconMenu;

        /// <summary>
        /// It is 28 wide with 10 on each side, 48 in all, which is why TitleLayout gets a right
        /// margin of -48 while it shows.
        /// </summary>
        public Image IconLowBat;

        /// <summary>
        /// The back arrow; taps run GoBack, and navigation shows it only while lstBack holds a
        /// page.
        /// </summary>
        public Image IconAction;

        /// <summary>
        /// Spinner image centred in WaitLayout, rotated forever by the animation started in the
        /// constructor.
        /// </summary>
        public Image IconWait;

        /// <summary>
        /// Height of the drop shadow under the header; screens and the menu start this much above
        /// the header's bottom edge, so they are laid out over the shadow strip.
        /// </summary>
        public double ShadowHeight { get; set; } = 5;

        /// <summary>
        /// Back stack of screens: GotoNextPage pushes Current when its back flag is true, and
        /// OnBackButtonPressed pops the last entry and shows it with GotoPrevPage.
        /// </summary>
        public static List<ContentPageBase> lstBack = new List<ContentPageBase>();

        public Label HeaderLabel;

        public RelativeLayout BaseLayout;

        public Layout<View> HeaderLayout;

        public Layout<View> FooterLayout;

        public RelativeLayout WaitLayout;

        public RelativeLayout MenuLayout;

        public Layout<View> TitleLayout;

        public bool IsNotNow;

        public FrameRound FrameToast;

        public Label LblToast;

        /// <summary>
        /// Taken in ShowHourglass around the check and re-add of WaitLayout.
        /// </summary>
        private Object WaitLayoutLock = new Object();

        /// <summary>
        /// Set after the first back press that finds nothing to go back to; any navigation clears
        /// it, so closing needs two back presses with no navigation between them.
        /// </summary>
        private bool IsExiting;

        /// <summary>
        /// False while this page is appearing and true after OnDisappearing.
        /// </summary>
        public bool ExitWindows;
        /// <summary>
        /// Spin animation for IconWait, from 0 to 180 degrees.
        /// </summary>
        private static Animation ani;

        private static string PrevHeaderTitle { get; set; }

        /// <summary>
        /// Set by the constructor to the newest instance; the dialog helpers call through it.
        /// </summary>
        public static NavigationPageComponent Instance { get; private set; }

        /// <summary>
        /// The screen on display; both navigation methods assign it at the end of their main-thread
        /// work.
        /// </summary>
        public static ContentPageBase Current { get; private set; }

        public bool HeaderIsVisible { get { return HeaderLayout.IsVisible; } set { HeaderLayout.IsVisible = value; } }

        public string HeaderTitle { get { return HeaderLabel.Text; } set { HeaderLabel.Text = value; } }

        public bool MenuIsVisible { get { return IconMenu.IsVisible; } set { IconMenu.IsVisible = value; } }

        public bool LowBatIsVisible
        {
            // The getter also writes TitleLayout.Margin, and it checks for null because the
            // constructor reads it while TitleLayout is still being built.
            get { if (TitleLayout != null) TitleLayout.Margin = IconLowBat.IsVisible ? new Thickness(0, 0, -48, 0) : new Thickness(0); return IconLowBat.IsVisible; }
            set
            {
                // A right margin of -48 offsets the 48 units the battery icon takes (28 width plus
                // 10 and 10 margin), so the title stays centred when the icon shows.
                IconLowBat.IsVisible = value;
                if (TitleLayout != null)
                    TitleLayout.Margin = value ? new Thickness(0, 0, -48, 0) : new Thickness(0);
            }
        }
        public bool FooterIsVisible { get { return FooterLayout.IsVisible; } set { FooterLayout.IsVisible = value; } }

        /// <summary>
        /// The screen values this component reads by their bare names, from App.Screen.
        /// </summary>
        static float ScreenHeight { get { return App.Screen.ScreenHeight; } }
        /// <summary>
        /// Each getter rereads App.Screen, but values passed to Constraint.Constant are captured
        /// once when the constraint is made.
        /// </summary>
        static float ScreenWidthCol_2 { get { return App.Screen.ScreenWidthCol_2; } }
        static float ScreenWidthCol_4 { get { return App.Screen.ScreenWidthCol_4; } }
        static float ScreenWidthCol_5 { get { return App.Screen.ScreenWidthCol_5; } }
        static float ScreenWidthCol_6 { get { return App.Screen.ScreenWidthCol_6; } }
        static float ScreenWidthCol_8 { get { return App.Screen.ScreenWidthCol_8; } }
        static float ScreenWidthCol_10 { get { return App.Screen.ScreenWidthCol_10; } }

        /// <summary>
        /// The cast binds before the division, so this is integer division: a ScreenHeight of
        /// 1920.7 gives 1920 / 9 = 213. The value is fixed when the field initialiser runs, before
        /// the constructor body.
        /// </summary>
        public int footerHeigth = (int)ScreenHeight/9;

        /// <summary>
        /// Full-screen overlays made by CreateCustomDialog; a non-empty list makes the back key
        /// close dialogs and makes IsShowingDialog return true.
        /// </summary>
        public List<View> Dialogs = new List<View>();

        public NavigationPageComponent()
        {
            // Published first, so code that reads Instance sees this page even while the rest of
            // the chrome is still being built.
            Instance = this;

            // One recognizer serves both icons, and the sender tells which one was tapped.
            var tapHandler = new TapGestureRecognizer();
            tapHandler.Tapped += (s, e) =>
            {
                if (s == IconMenu)
                {
                    // Tapping the menu icon toggles the menu; the null check covers the time
                    // before ShowMenu has created MenuLayout.
                    if (MenuLayout != null && MenuLayout.IsVisible)
                        HideMenu();
                    else
                        ShowMenu();
                }
                else if (s == IconAction)
                {
                    // Uses the same path as the hardware back key, so dialogs and the menu close
                    // before any page change.
                    GoBack();
                }
            };
            IconMenu = new Image
            {
                HeightRequest = 32,
                WidthRequest = 32,
                Source = style.MediaApp.Images.Icon_Menu.Get(),
                Aspect = Aspect.AspectFit
            };
            IconLowBat = new Image
            {
                Margin = new Thickness(10, 5, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 28,
                WidthRequest = 28,
                Source = style.MediaApp.Images.Icon_Low_Bat.Get(),
                Aspect = Aspect.AspectFit
            };
            IconAction = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 16,
                WidthRequest = 16,
                Source = style.MediaApp.Images.Icon_Prev.Get(),
                Aspect = Aspect.AspectFit
            };
            IconMenu.GestureRecognizers.Add(tapHandler);
            IconAction.GestureRecognizers.Add(tapHandler);
            IconWait = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = style.MediaApp.Images.Icon_Wait.Get(),
                WidthRequest = 64,
                HeightRequest = 64,
                Aspect = Aspect.AspectFit
            };
            // The rotation runs from 0 to 180 and then restarts at 0, because the repeat function
            // always returns true.
            ani = new Animation(s =>
            {
                IconWait.Rotation = s;
            }, 0, 180, null, () => { });
            // One frame every 16 ms and 1000 ms per half turn; the repeat callback returning true
            // keeps it running for the life of the image.
            IconWait.Animate("rotate", ani,16, 1000, null, null, () => true);

            // Placeholder text; each navigation replaces it with the screen's HeaderTitle.
            HeaderLabel = new Label
            {
                Text = "Header",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = StyleApp.HeaderLabelStyle,
                LineBreakMode = LineBreakMode.NoWrap
            };

            // Holds whatever the current screen returns from CreateFooter; navigation clears it
            // and fills it again.
            FooterLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 2),
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // The margin here comes from the LowBatIsVisible getter. At this point IconLowBat is
            // visible by default and TitleLayout is still null, so the value is -48.
            TitleLayout = new StackLayout
            {
                Margin = LowBatIsVisible ? new Thickness(0, 0, -48, 0) : new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                            HeaderLabel
                        }
            };

            // Vertical stack: a coloured bar with the back arrow, title, battery icon and menu
            // icon, followed by a DropShadowCompenet of ShadowHeight.
            HeaderLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Children = {
                    new StackLayout
                    {
                        BackgroundColor = StyleApp.HeatherBackgroundColor,
                        Padding = new Thickness(5,10),
                        Margin = new Thickness(0),
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Spacing = 0,
                        Children = {
                            new StackLayout
                            {
                                // Fixed 32×32 slots on both sides of the bar keep the title in the
                                // same place when the 16-unit back arrow is hidden.
                                HeightRequest = 32,
                                WidthRequest = 32,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                Children =
                                {
                                    IconAction
                                }
                            },
                            TitleLayout,
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.End,
                                Margin = new Thickness(0),
                                Children = {
                                    IconLowBat
                                }
                            },
                            new StackLayout
                            {
                                HeightRequest = 32,
                                WidthRequest = 32,
                                Children =
                                {
                                    IconMenu
                                }
                            }
                        }
                    },
                    new DropShadowCompenet
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        HeightRequest = ShadowHeight
                    }
                }
            };

            // Root of the page. Children are stacked in the order they are added, so the footer,
            // header, spinner and toast added here sit above screens, which are lowered to the
            // bottom later.
            BaseLayout = new RelativeLayout
            {
                BackgroundColor = StyleApp.WorkLayoutBackgroundColor,
                Padding = new Thickness(0, 0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            // Full-size overlay that dims the page behind the spinner; it starts hidden and is
            // shown by ShowHourglass.
            WaitLayout = new RelativeLayout
            {
                Padding = new Thickness(0, 0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleApp.DialogShadowColor,
                IsVisible = false
            };

            // Centres the 64-unit spinner by subtracting half its size: on a parent 400 wide, x =
            // 200 - 32 = 168.
            WaitLayout.Children.Add(
                IconWait,
                Constraint.RelativeToParent(parent => parent.Width * 0.5 - 32),
                Constraint.RelativeToParent(parent => parent.Height * 0.5 - 32),
                Constraint.Constant(64),
                Constraint.Constant(64)
            );

            LblToast = new Label
            {
                Text = "",
                Margin = new Thickness(5, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = StyleApp.ToastLabelStyle,
                LineBreakMode = LineBreakMode.NoWrap,
                IsVisible = false
            };

            // Rounded backdrop behind LblToast; both start hidden and share the same rectangle.
            FrameToast = new FrameRound
            {
                Margin = new Thickness(20, 0, 20, 0),
                FrameColor = StyleApp.DialogShadowColor,
                IsVisible = false
            };

            // Footer pinned to the bottom with a fixed height of footerHeigth: on a parent 800
            // tall with a footer of 89, it spans y 711 to 800.
            BaseLayout.Children.Add(
			                FooterLayout,
			                Constraint.Constant(0),
			                Constraint.RelativeToParent(parent => parent.Height - footerHeigth),
			                Constraint.RelativeToParent(parent => parent.Width),
			                Constraint.Constant(footerHeigth)
			            );

            // A null height constraint lets the header use its own measured height; screens and
            // the menu read that height through RelativeToView.
            BaseLayout.Children.Add(
                HeaderLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                null
            );

            // Added after the header so the overlay covers it when shown.
            BaseLayout.Children.Add(
                WaitLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height)
            );

            // Centred across, with its middle a quarter of the height above the bottom: on a
            // parent 800 tall, y = 800 - 200 - Col2/2, so the frame is centred on y = 600.
            BaseLayout.Children.Add(
                 FrameToast,
                 Constraint.RelativeToParent(parent => parent.Width / 2 - ScreenWidthCol_10 / 2),
                 Constraint.RelativeToParent(parent => parent.Height - (parent.Height / 4) - ScreenWidthCol_2 / 2),
                 Constraint.Constant(ScreenWidthCol_10),
                 Constraint.Constant(ScreenWidthCol_2)
            );

            // Same rectangle as FrameToast; it is added after the frame, so the text is drawn on
            // top of it.
            BaseLayout.Children.Add(
                LblToast,
                Constraint.RelativeToParent(parent => parent.Width / 2 - ScreenWidthCol_10 / 2),
                Constraint.RelativeToParent(parent => parent.Height - (parent.Height / 4) - ScreenWidthCol_2 / 2),
                Constraint.Constant(ScreenWidthCol_10),
                Constraint.Constant(ScreenWidthCol_2)
            );
            Content = BaseLayout;
        }

        /// <summary>
        /// Shows contentPage as the new screen. back=true pushes the current screen onto lstBack,
        /// and back=false clears the history. animation=false skips the slide and the fade. All the
        /// work is posted to the main thread.
        /// </summary>
        public virtual void GotoNextPage(ContentPageBase contentPage, bool back = true, bool animation = true)
        {
            // Cleared here so the close-on-second-back warning starts over after any navigation.
            IsExiting = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                TitleLayout.Margin = LowBatIsVisible ? new Thickness(0, 0, -48, 0) : new Thickness(0);
                
                if (back)
                {
                    // Pushes the outgoing screen so a later back press can return to it.
                    lstBack.Add(Current);
                }
                else
                {
                    // A new empty list drops all history, so the back arrow hides and a back press
                    // goes to the exit warning.
                    lstBack = new List<ContentPageBase>();
                }
                IconAction.IsVisible = lstBack.Count > 0;

                // The menu is closed so the new screen is not shown under it.
                if (MenuLayout != null && MenuLayout.IsVisible)
                {
                    HideMenu();
                }

                // The top follows the header's bottom minus the shadow, and the height removes the
                // visible footer and header and adds the shadow back. With a parent 800 tall, a
                // header 60 and a footer 89: y = 55 and height = 800 - 89 - 60 + 5 = 656, so the
                // screen ends at 711, where the footer starts.
                BaseLayout.Children.Add(
                    contentPage,
                    Constraint.Constant(0),
                    Constraint.RelativeToView(HeaderLayout, (parent,view)=>view.Y + (view.IsVisible ? view.Height - ShadowHeight : 0)),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToView(FooterLayout, (parent, view) => (parent.Height - (view.IsVisible ? view.Height : 0)) - (HeaderLayout.IsVisible ? HeaderLayout.Height : 0)  + ShadowHeight)
                );
                // LowerChild puts the new screen at the very bottom, under the chrome, the
                // overlays and the outgoing screen; the outgoing screen then fades out on top of
                // it.
                BaseLayout.LowerChild(contentPage);

                // Final frame for the slide, from this page's size, the screen's margins and the
                // screen's own header and footer flags. With zero margins it matches the
                // constraint above.
                Rectangle rect = new Rectangle(
                    contentPage.Margin.Left,
                    contentPage.Margin.Top + (contentPage.HeaderIsVisible ? HeaderLayout.Height - ShadowHeight : 0),
                    Width - contentPage.Margin.Left - contentPage.Margin.Right,
                    Height - (contentPage.Margin.Top + (contentPage.HeaderIsVisible ? HeaderLayout.Height : 0) + (contentPage.FooterIsVisible ? FooterLayout.Height : 0))
                                          - contentPage.Margin.Bottom +ShadowHeight);

                if (animation)
                {
                    // x = rect.Left + Width·(1 − s) as s goes from 0 to 1 over 600 ms: on a width
                    // of 400 the screen starts 400 to the right, is at 200 halfway, and rests at
                    // rect.Left.
                    contentPage.Animate("animateStart", s =>
                    {
                        contentPage.Layout(new Rectangle(rect.Left + Width * (1 - s), rect.Top, rect.Width, rect.Height));
                    }, 16, 600, Easing.Linear, (v, c) =>
                    {
                        // OnAppearing waits until the slide has finished; without animation it is
                        // called at once.
                        contentPage.OnAppearing();
                    });
                }
                else
                {
                    contentPage.OnAppearing();
                }
                // The chrome takes on the screen's settings right away, while the slide is still
                // running.
                HeaderTitle = contentPage.HeaderTitle;
                HeaderIsVisible = contentPage.HeaderIsVisible;
                MenuIsVisible = contentPage.MenuIsVisible;
                LowBatIsVisible = contentPage.LowBatIsVisible;
                FooterIsVisible = contentPage.FooterIsVisible;

                // The old screen's footer is removed before the new one is added, so the footer
                // area holds at most one child.
                FooterLayout.Children.Clear();
                var footer = contentPage.CreateFooter();
                if (footer != null)
                {
                    FooterLayout.Children.Add(footer);
                }

                BaseLayout.BackgroundColor = contentPage.WorkLayoutBackgroundColor;

                if (Current != null)
                {
                    // A local copy is needed because Current is reassigned below, before the fade
                    // finishes; the finish callback must remove the old screen, not the new one.
                    var item = Current;
                    if (animation)
                    {
                        // Fades the old screen over 600 ms, then takes it out of the layout and
                        // calls its OnDisappearing.
                        Current.Animate("animateEnd", s =>
                        {
                            item.Opacity = 1 - s;
                        }, 16, 600, Easing.Linear, (v, c) =>
                        {
                            BaseLayout.Children.Remove(item);
                            item.OnDisappearing();
                        });
                    }
                    else
                    {
                        BaseLayout.Children.Remove(item);
                        item.OnDisappearing();
                    }
                }

                // Assigned at once inside the main-thread block, even though the animations are
                // still running.
                Current = contentPage;
            });
        }

        /// <summary>
        /// Returns to a screen taken from the back stack. It mirrors GotoNextPage but always
        /// animates, slides in from the left and leaves lstBack and the back arrow to the caller.
        /// </summary>
        public virtual void GotoPrevPage(ContentPageBase contentPage)
        {
            IsExiting = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                TitleLayout.Margin = LowBatIsVisible ? new Thickness(0, 0, -48, 0) : new Thickness(0);

                BaseLayout.Children.Add(
                                           contentPage,
                                           Constraint.Constant(0),
                                           Constraint.RelativeToView(HeaderLayout, (parent, view) => view.Y + (view.IsVisible ? view.Height - ShadowHeight : 0)),
                                           Constraint.RelativeToParent(parent => parent.Width),
                                           Constraint.RelativeToView(FooterLayout, (parent, view) => (parent.Height - (view.IsVisible ? view.Height : 0)) - (HeaderLayout.IsVisible ? HeaderLayout.Height : 0) + ShadowHeight)
                                       );
                BaseLayout.LowerChild(contentPage);

                Rectangle rect = new Rectangle(
                    contentPage.Margin.Left,
                    contentPage.Margin.Top + (contentPage.HeaderIsVisible ? HeaderLayout.Height - ShadowHeight : 0),
                    Width - contentPage.Margin.Left - contentPage.Margin.Right,
                    Height -(contentPage.Margin.Top + (contentPage.HeaderIsVisible ? HeaderLayout.Height : 0) + (contentPage.FooterIsVisible ? FooterLayout.Height : 0))
                                          - contentPage.Margin.Bottom + ShadowHeight);

                // A screen that was left through GotoNextPage with animation ended its fade at
                // opacity 0, so opacity is restored before it is shown again.
                contentPage.Opacity = 1; // ojo con la pagina anterior, puede verse
                contentPage.Animate("animateStart", s =>
                {
                    // x = rect.Left − Width·(1 − s), so the screen enters from one full width to
                    // the left.
                    contentPage.Layout(new Rectangle(rect.Left - Width * (1 - s), rect.Top, rect.Width, rect.Height));
                }, 16, 600, Easing.Linear, (v, c) =>
                {
                    contentPage.OnAppearing();
                });
                HeaderTitle = contentPage.HeaderTitle;
                HeaderIsVisible = contentPage.HeaderIsVisible;
                MenuIsVisible = contentPage.MenuIsVisible;
                LowBatIsVisible = contentPage.LowBatIsVisible;
                FooterIsVisible = contentPage.FooterIsVisible;

                FooterLayout.Children.Clear();
                var footer = contentPage.CreateFooter();
                if (footer != null)
                {
                    FooterLayout.Children.Add(footer);
                }
                BaseLayout.BackgroundColor = contentPage.WorkLayoutBackgroundColor;

                // The screen being left fades out and is removed in the same way as in
                // GotoNextPage.
                if (Current != null)
                {
                    var item = Current;
                    Current.Animate("animateEnd", s =>
                    {
                        item.Opacity = 1 - s;
                    }, 16, 600, Easing.Linear, (v, c) =>
                    {
                        BaseLayout.Children.Remove(item);
                        item.OnDisappearing();
                    });
                }

                Current = contentPage;
            });
        }

        public void GoBack()
        {
            OnBackButtonPressed();
        }
        /// <summary>
        /// Yes/no warning with message1 above the warning icon; the callback gets 1 for the first
        /// button and 2 for the second. Like the helpers below, it posts the work to the main
        /// thread and sends any exception to Crashes.TrackError instead of throwing.
        /// </summary>
        public void ShowDialog4G_Delete(string message1, ReturnCallback returnCallback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    NavigationPageComponent.Instance.ShowDialog(message1, L10n.Traslate("dialog_message_4g_delete"), "", returnCallback,
                      L10n.Traslate("show_dialog_boton_si"), L10n.Traslate("show_dialog_boton_no"), style.MediaApp.Images.Icon_Warning.Get());
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        /// <summary>
        /// Two-line warning with one OK button; an empty second key hides the second button.
        /// </summary>
        public void ShowDialog4L(ReturnCallback returnCallback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_4l_1"), L10n.Traslate("dialog_message_4l_2"), "", returnCallback,
                      L10n.Traslate("show_dialog_boton_ok"), "", style.MediaApp.Images.Icon_Warning.Get());
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        /// <summary>
        /// The empty first message hides the top label, so CreateDialog gives the icon a top margin
        /// of 20 instead.
        /// </summary>
        public void ShowDialog4E(ReturnCallback returnCallback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    NavigationPageComponent.Instance.ShowDialog("", L10n.Traslate("dialog_message_4e_1"), "", returnCallback,
                      L10n.Traslate("show_dialog_boton_settings"), "", style.MediaApp.Images.Icon_Warning.Get());
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        /// <summary>
        /// Uses the image-list overload: parts of the localized text written as {n} are replaced by
        /// images[n], and the four images here allow n from 0 to 3.
        /// </summary>
        public void ShowDialog4F(ReturnCallback returnCallback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    ShowDialog(L10n.Traslate("dialog_message_4f"),
                        new List<ImageSource>() { style.MediaApp.Images.Icon_Warning.Get(), style.MediaApp.Images.Icon_1.Get(), style.MediaApp.Images.Icon_2.Get(), style.MediaApp.Images.Icon_3.Get() },
                        "", returnCallback,
                        L10n.Traslate("show_dialog_boton_tryagain"), "");
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        /// <summary>
        /// Is22B picks the variant. The other variant passes the same localized text as subtext1
        /// and subtext2, so it appears both above and below the buttons.
        /// </summary>
        public void ShowDialog22_Airflow(ReturnCallback returnCallback = null, bool Is22B = false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Is22B)
                        NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_22_airflow1b"), L10n.Traslate("dialog_message_22_airflow2"), "", returnCallback,
                              L10n.Traslate("show_dialog_boton_ok"), L10n.Traslate("show_dialog_boton_not_now"), style.MediaApp.Images.Icon_Airflow.Get());
                    else
                        NavigationPageComponent.Instance.ShowDialog(L10n.Traslate("dialog_message_22_airflow1"), L10n.Traslate("dialog_message_22_airflow2"), "", returnCallback,
                              L10n.Traslate("show_dialog_boton_activate"), L10n.Traslate("show_dialog_boton_not_now"), style.MediaApp.Images.Icon_Airflow.Get(),
                              L10n.Traslate("dialog_message_22_airflow"), L10n.Traslate("dialog_message_22_airflow"));
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        public void ShowDialogFranjasHorariasInvalid(ReturnCallback returnCallback = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Instance.ShowDialog("", L10n.Traslate("device.bluetooth.deviceprogramacionview.popupfranjamensaje"), "", returnCallback,
                        L10n.Traslate("show_dialog_boton_ok"), "", style.MediaApp.Images.Icon_Warning.Get());
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            });
        }
        /// <summary>
        /// Single-button error box with the text as given; the button key is translated inside
        /// CreateDialog.
        /// </summary>
        public View ShowMessage(string mensaje)
        {
            return ShowError(mensaje, "", "error_title");
        }

        /// <summary>
        /// mensaje2 goes under the image; the only button uses the "button_cerrar" key, and an
        /// empty second key hides the second button.
        /// </summary>
        public View ShowError(string mensaje, string mensaje2, string title = "error_title", ReturnCallback returnCallback = null)
        {
             return CreateDialog(title, mensaje, mensaje2, returnCallback, "button_cerrar", "");
        }

        /// <summary>
        /// Button keys are translated inside CreateDialog; a blank key hides its button. Returns
        /// the overlay, which can be passed to RemoveDialog.
        /// </summary>
        public View ShowDialog(string mensaje, string mensaje2, string title = "", ReturnCallback returnCallback = null, string boton1 = "show_dialog_boton_ok", string boton2 = "show_dialog_boton2", ImageSource image = null, string subtext1 = "", string subtext2 = "")
        {
            return CreateDialog(title, mensaje, mensaje2, returnCallback, boton1, boton2, image, subtext1, subtext2);
        }

        public View ShowDialog(string mensaje, List<ImageSource> images, string title = "", ReturnCallback returnCallback = null, string boton1 = "show_dialog_boton_ok", string boton2 = "show_dialog_boton2")
        {
            return CreateDialog(title, mensaje, images, returnCallback, boton1, boton2);
        }

        /// <summary>
        /// Shows the firmware update view as a dialog for the given firmware.
        /// </summary>
        public View ShowDialogUpdateFirmware(IOT_FirmwareDto Firmware)
        {
            return CreateDialogUpdateFirmware(Firmware);
        }

        /// <summary>
        /// Builds a body with a scrolling part (mensaje, optional image, mensaje2) and a button
        /// part (subtext1, two buttons, subtext2). Each button removes the dialog and then calls
        /// the callback with its number. Returns the overlay from CreateCustomDialog.
        /// </summary>
        protected View CreateDialog(string title, string mensaje, string mensaje2, ReturnCallback returnCallback = null, string boton1 = "show_dialog_boton_ok", string boton2 = "show_dialog_boton2", ImageSource image = null, string subtext1 = "", string subtext2 = "")
        {
            var buttonWidth = ScreenWidthCol_6;

            var spacer = new HRule
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = ScreenWidthCol_8,
                Margin = new Thickness(0, 20)
            };

            var spacer2 = new HRule
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = ScreenWidthCol_8,
                Margin = new Thickness(0, 20)
            };

            // Shows mensaje, not title, and is hidden when the text is blank.
            var lblTitle = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = mensaje,
                Style = StyleApp.NormalTextStyle,
                IsVisible = !String.IsNullOrWhiteSpace(mensaje),
                Margin = new Thickness(0)
            };

            var lblMensaje = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = mensaje2,
                Style = StyleApp.NormalDialogTextStyle,
                IsVisible = !String.IsNullOrWhiteSpace(mensaje2),
                Margin = new Thickness(0)
            };

            var lblMensaje2 = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = subtext1,
                Style = StyleApp.NormalLabelStyleLigth,
                IsVisible = !String.IsNullOrWhiteSpace(subtext1),
                Margin = new Thickness(0, 5)
            };

            var lblMensaje3 = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = subtext2,
                Style = StyleApp.NormalLabelStyleLigth,
                IsVisible = !String.IsNullOrWhiteSpace(subtext2),
                Margin = new Thickness(0, 5)
            };

            // The lower separator always shows; the upper one depends on the image below.
            spacer2.IsVisible = true;

            // Square icon ScreenWidthCol_5 on each side, hidden when no image is given.
            Image iconowarning01 =
               new Image
               {
                   Margin = new Thickness(0, 10, 0, 20),
                   HorizontalOptions = LayoutOptions.Center,
                   WidthRequest = ScreenWidthCol_5,
                   MinimumWidthRequest = ScreenWidthCol_5,
                   MinimumHeightRequest = ScreenWidthCol_5,
                   HeightRequest = ScreenWidthCol_5,
                   Aspect = Aspect.AspectFit,
                   Source = image,
                   IsVisible = image != null
               };

            // With no top text the icon gets top space 20 and no bottom space, instead of 10 and
            // 20.
            if (String.IsNullOrWhiteSpace(mensaje))
            {
                iconowarning01.Margin = new Thickness(0, 20, 0, 0);
            }

            spacer.IsVisible = iconowarning01.IsVisible;

            // The text is the translation of boton1, so callers pass keys; a blank key hides the
            // button.
            ButtonRound btnOk = new ButtonRound
            {
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
                Text = L10n.Traslate(boton1),
                IsVisible = !String.IsNullOrWhiteSpace(boton1)
            };

            ButtonRound btnOk2 = new ButtonRound
            {
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = buttonWidth,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
                Text = L10n.Traslate(boton2),
                IsVisible = !String.IsNullOrWhiteSpace(boton2)
            };

            // Semi-transparent panel (opacity 0.9) that CreateCustomDialog places over the dimmed
            // overlay.
            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleApp.DialogBackgroundColor,
                Margin = new Thickness(0),
                Opacity = 0.9,
                Children = {
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(10),
                            Margin = new Thickness(0),
                            Spacing = 2,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                lblTitle,
                                iconowarning01,
                                spacer,
                                lblMensaje,
                                spacer2
                            }
                        }
                    }
                }
            };

            // subtext1 sits above the buttons and subtext2 below them.
            var ButtonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 10),
                Children =
                {
                    lblMensaje2,
                    btnOk,
                    btnOk2,
                    lblMensaje3
                }
            };

            // Appended after the ScrollView, so the buttons stay outside the scrolling part.
            body.Children.Add(ButtonsLayout);
            btnOk.OnClick += (a, b) =>
            {
                // body is the inner view of the overlay, so RemoveDialog finds and removes the
                // overlay that contains it.
                RemoveDialog(body);
                returnCallback?.Invoke(1);
            };

            btnOk2.OnClick += (a, b) =>
            {
                RemoveDialog(body);
                returnCallback?.Invoke(2);
            };

            return CreateCustomDialog(body);
        }

        /// <summary>
        /// Image-list variant: mensaje is split on '|' and each part becomes a label or, when
        /// written as {n}, the image images[n]. Both buttons act as in the other overload.
        /// </summary>
        protected View CreateDialog(string title, string mensaje, List<ImageSource> images, ReturnCallback returnCallback = null, string boton1 = "show_dialog_boton_ok", string boton2 = "show_dialog_boton2")
        {
            var buttonWidth = ScreenWidthCol_6;

            var spacer = new HRule
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = ScreenWidthCol_8,
                Margin = new Thickness(0, 5)
            };

            var spacer2 = new HRule
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = ScreenWidthCol_8,
                Margin = new Thickness(0, 5)
            };

            var TextLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 10),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // Example: "Press|{1}|then" gives a label "Press", the image images[1] and a label
            // "then".
            foreach (var msg in partirMensaje(mensaje))
            {
                if(msg.Contains("{") && msg.Contains("}"))
                {
                    int index;
                    // All braces are stripped before parsing, so "{x}" or "a{1}b" does not parse
                    // and that part adds nothing. An index outside the list makes the list indexer
                    // throw ArgumentOutOfRangeException.
                    if (int.TryParse(msg.Replace("{", "").Replace("}", ""), out index))
                    {
                        TextLayout.Children.Add(
                            new Image
                            {
                                Margin = new Thickness(0),
                                Aspect = Aspect.AspectFit,
                                Source = images[index],
                                IsVisible = images[index] != null
                            });
                    }
                }
                else
                {
                    TextLayout.Children.Add(
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = msg,
                        Style = StyleApp.NormalTextStyle,
                        IsVisible = !String.IsNullOrWhiteSpace(mensaje),
                        Margin = new Thickness(0,0,0,5)
                    });
                }
            }           

            spacer.IsVisible = !String.IsNullOrWhiteSpace(mensaje);

            // Alone, the first button is ScreenWidthCol_6 wide; with a second button both are
            // ScreenWidthCol_4.
            ButtonRound btnOk = new ButtonRound
            {
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = String.IsNullOrWhiteSpace(boton2) ? buttonWidth : ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
                Text = L10n.Traslate(boton1),
                IsVisible = !String.IsNullOrWhiteSpace(boton1)
            };

            ButtonRound btnOk2 = new ButtonRound
            {
                Style = StyleApp.ButtonRoundStyle,
                WidthRequest = ScreenWidthCol_4,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10),
                Text = L10n.Traslate(boton2),
                IsVisible = !String.IsNullOrWhiteSpace(boton2)
            };

            // The text scrolls and fills the space, and the buttons are appended below it, aligned
            // to the end.
            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleApp.DialogBackgroundColor,
                Margin = new Thickness(0),
                Opacity = 0.9,
                Children = {
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = TextLayout
                    }
                }
            };

            var ButtonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 10),
                Children =
                {
                    btnOk,
                    btnOk2
                }
            };

            body.Children.Add(ButtonsLayout);
            // Same closing path as the other overload: remove the overlay through body, then call
            // the callback with 1 or 2.
            btnOk.OnClick += (a, b) =>
            {
                RemoveDialog(body);
                returnCallback?.Invoke(1);
            };

            btnOk2.OnClick += (a, b) =>
            {
                RemoveDialog(body);
                returnCallback?.Invoke(2);
            };

            return CreateCustomDialog(body);

        }

        protected View CreateDialogUpdateFirmware(IOT_FirmwareDto Firmware)
        {
            //inicializa el reset
            BluetoothFirmwareController.Instance.ResetState();
            // Firmware is set after construction and before the view is wrapped and shown.
            var firmwareDialog = new BluetoothDeviceUpdateFirmware();
            firmwareDialog.Firmware = Firmware;
            return CreateCustomDialog(firmwareDialog);
        }

        /// <summary>
        /// Wraps a view in a full-screen dimmed overlay and fades it in over 250 ms. Adding the
        /// overlay to BaseLayout is posted to the main thread, while the fade and the Dialogs entry
        /// start at once, so the overlay is tracked before it is attached. Added last, it is drawn
        /// above screens and chrome; each call stacks a new overlay.
        /// </summary>
        public View CreateCustomDialog(View custom)
        {
            var Dialog = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = StyleApp.DialogShadowColor,
                IsVisible = true,
                IsEnabled = true,
                Opacity = 1,
                Children = { custom }
            };
            
            Device.BeginInvokeOnMainThread(() =>
            {
                BaseLayout.Children.Add(
                                Dialog,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.RelativeToParent(parent => parent.Width),
                                Constraint.RelativeToParent(parent => parent.Height)
                            );
            });

            Dialog.Animate("animateDialogStart", s =>
            {
                Dialog.Opacity = s;
            }, 16, 250, Easing.Linear);

            // The returned overlay is what RemoveDialog expects, although it also accepts the
            // inner view.
            Dialogs.Add(Dialog);
            return Dialog;
        }

        /// <summary>
        /// Restores the screen's title, fades every attached overlay over 250 ms before removing
        /// it, and empties Dialogs at once, so the back key and IsShowingDialog treat dialogs as
        /// gone while they are still fading.
        /// </summary>
        public virtual void RemoveAllDialog()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HeaderTitle = Current.HeaderTitle;
                foreach (var item in Dialogs)
                {
                    if (BaseLayout.Children.Contains(item))
                    {
                        item.Animate("animateDialogEnd", s =>
                        {
                            item.Opacity = 1 - s;
                        }, 16, 250, Easing.Linear, (v, c) =>
                        {
                            BaseLayout.Children.Remove(item);
                        });
                    }
                }
                Dialogs = new List<View>();
            });

        }

        /// <summary>
        /// Accepts either an overlay or the view inside one. When the argument is not in Dialogs,
        /// the overlay whose direct children contain it is removed instead. Removal is immediate,
        /// with no fade.
        /// </summary>
        public virtual void RemoveDialog(View dialog)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (dialog != null)
                {
                    if (Dialogs.Contains(dialog))
                    {
                        Dialogs.Remove(dialog);

                    }
                    else
                    {
                        foreach (var item in Dialogs)
                        {
                            // The cast holds for every entry added by CreateCustomDialog, since
                            // each overlay is a StackLayout.
                            var layout = (Layout<View>)item;
                            if (layout.Children.Contains(dialog))
                            {
                                dialog = item;
                                break;
                            }
                        }
                    }
                    // Runs again because dialog may now refer to the overlay found in the loop.
                    if (Dialogs.Contains(dialog))
                    {
                        Dialogs.Remove(dialog);
                    }
                    if (BaseLayout.Children.Contains(dialog))
                    {
                        BaseLayout.Children.Remove(dialog);
                    }
                }
            });
        }

        /// <summary>
        /// True while Dialogs has entries; if the check throws, the error is reported and false is
        /// returned.
        /// </summary>
        public bool IsShowingDialog()
        {
            try
            {
                if (Dialogs != null && Dialogs.Count > 0)
                    return Dialogs.Count > 0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Each handled case returns true so the platform does nothing more. The order is: close
        /// dialogs, close the menu, let the current screen handle it, pop the back stack, show the
        /// exit warning, and only then defer to base.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Dialogs != null && Dialogs.Count > 0)
            {
                RemoveAllDialog();
                return true;
            }
            if (MenuLayout != null && MenuLayout.IsVisible)
            {
                HideMenu();
                return true;
            }
            // A screen returns true from its own OnBackButtonPressed to keep the press; this host
            // then does nothing more.
            if (!Current.OnBackButtonPressed())
            {
                if (lstBack.Count > 0)
                {
                    // Pops the most recent entry; GotoPrevPage shows it later on the main thread.
                    ContentPageBase backPage = lstBack[lstBack.Count - 1];
                    lstBack.Remove(backPage);
                    GotoPrevPage(backPage);
                    // Updated here because GotoPrevPage does not touch the back arrow.
                    IconAction.IsVisible = lstBack.Count > 0;
                    return true;
                }
                else if (!IsExiting)
                {
                    // Warns for 5 seconds that a second back press closes; with IsExiting set, the
                    // next unhandled press reaches base.OnBackButtonPressed.
                    Instance.ShowToast(ZaldaNex.gq.localize.L10n.Traslate("dialog_message_press_back_close"),5);
                    IsExiting = true;
                    return true;
                }
            }
            else
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Forwards appearing to the hosted screen, since screens are children of this page rather
        /// than pages of their own.
        /// </summary>
        protected override void OnAppearing()
        {
            ExitWindows = false;
            base.OnAppearing();
            if (Current != null)
            {
                Current.OnAppearing();
            }
        }

        /// <summary>
        /// Forwards disappearing to the hosted screen before this page's own handling.
        /// </summary>
        protected override void OnDisappearing()
        {
            ExitWindows = true;
            if (Current != null)
            {
                Current.OnDisappearing();
            }
            base.OnDisappearing();
        }

        public void ShowHourglass()
        {
            ShowHourglass(StyleApp.DialogShadowColor);
        }

        /// <summary>
        /// When the overlay is already showing, a repeat call changes its colour and vertical
        /// options and raises it above later children such as dialogs. The first call only makes it
        /// visible, re-adding it if it has been taken out of the layout, and keeps its place in the
        /// stacking order.
        /// </summary>
        public void ShowHourglass(Color backgound, bool BottomPosition = false)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    lock (WaitLayoutLock)
                    {
                        if (WaitLayout.IsVisible)
                        {
                            WaitLayout.BackgroundColor = backgound;
                            WaitLayout.VerticalOptions = BottomPosition ? LayoutOptions.End : LayoutOptions.FillAndExpand;
                            BaseLayout.RaiseChild(WaitLayout);
                        }
                        else
                        {
                            WaitLayout.IsVisible = true;
                            if (!(BaseLayout.Children.Contains(WaitLayout)))
                            {
                                BaseLayout.Children.Add(
                                    WaitLayout,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent(parent => parent.Width),
                                    Constraint.RelativeToParent(parent => parent.Height)
                                );
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Only hides the overlay; it stays in BaseLayout for the next ShowHourglass.
        /// </summary>
        public void HideHourglass()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                WaitLayout.IsVisible = false;
            });
        }

        /// <summary>
        /// The text always updates, but the toast is only started when it is hidden; while it shows
        /// or fades out, a new message replaces the text and the timer is not restarted. Both views
        /// are removed and added again so they sit on top of everything added since.
        /// </summary>
        public void ShowToast(string mensaje, int segundos = 5)
        {
            Device.BeginInvokeOnMainThread(() =>
            {

                try
                {
                    LblToast.Text = mensaje;
                    if (!(LblToast.IsVisible))
                    {
                        if (BaseLayout.Children.Contains(LblToast))
                        {
                            BaseLayout.Children.Remove(LblToast);
                        }
                        if (BaseLayout.Children.Contains(FrameToast))
                        {
                            BaseLayout.Children.Remove(FrameToast);
                        }
                        BaseLayout.Children.Add(
                             FrameToast,
                             Constraint.RelativeToParent(parent => parent.Width / 2 - ScreenWidthCol_10 / 2),
                             Constraint.RelativeToParent(parent => parent.Height - (parent.Height / 4) - ScreenWidthCol_2 / 2),
                             Constraint.Constant(ScreenWidthCol_10),
                             Constraint.Constant(ScreenWidthCol_2)
                        );
                        BaseLayout.Children.Add(
                            LblToast,
                            Constraint.RelativeToParent(parent => parent.Width / 2 - ScreenWidthCol_10 / 2),
                            Constraint.RelativeToParent(parent => parent.Height - (parent.Height / 4) - ScreenWidthCol_2 / 2),
                            Constraint.Constant(ScreenWidthCol_10),
                            Constraint.Constant(ScreenWidthCol_2)
                        );

                        FrameToast.IsVisible = true;
                        LblToast.IsVisible = true;

                        // Fades in over 600 ms, then HideToast waits segundos and fades out over
                        // 600 ms: for 5 seconds the toast is on screen for about 6.2 seconds.
                        FrameToast.Animate("toastAnimationStart", s =>
                        {
                            FrameToast.Opacity = s;
                        }, 16, 600, Easing.Linear, (v, c) =>
                        {
                            HideToast(segundos);
                        });

                        LblToast.Animate("toastLblAnimationStart", s =>
                        {
                            LblToast.Opacity = s;
                        }, 16, 600, Easing.Linear, (v, c) =>
                        {

                        });

                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Waits segundos·1000 ms on a pool task and then fades both toast views out on the main
        /// thread. The method returns at once, and segundos of 0 fades out right away.
        /// </summary>
        public void HideToast(int segundos)
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(segundos * 1000);
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            FrameToast.Animate("toastAnimationEnd", s =>
                            {
                                FrameToast.Opacity = 1 - s;
                            }, 16, 600, Easing.Linear, (v, c) =>
                            {
                                // IsVisible turns false only when the fade ends; ShowToast checks
                                // LblToast.IsVisible to decide whether to start a new toast.
                                FrameToast.IsVisible = false;
                            });

                            LblToast.Animate("toastLblAnimationEnd", s =>
                            {
                                LblToast.Opacity = 1 - s;
                            }, 16, 600, Easing.Linear, (v, c) =>
                            {
                                LblToast.IsVisible = false;
                            });
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    });
                }
            });
        }

        /*
          Funciones para el menu
        */
        public void ShowMenu()
        {
            // Creates the menu on the first call, shows the menu title and, if the menu is hidden,
            // re-adds it so it is placed under the header, raised above other children and with
            // the current screen lowered beneath it. It then slides in from the left.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (MenuLayout == null)
                        MenuLayout = new MenuComponent();
                    // Keeps the title that was showing.
                    PrevHeaderTitle = HeaderTitle.ToString();
                    HeaderTitle = L10n.Traslate("menu.menuview.title");
                    if (!(MenuLayout.IsVisible))
                    {
                        if (BaseLayout.Children.Contains(MenuLayout))
                        {
                            BaseLayout.Children.Remove(MenuLayout);
                        }
                        BaseLayout.Children.Add(
                            MenuLayout,
                            Constraint.Constant(0),
                            Constraint.RelativeToView(HeaderLayout, (parent, view) => view.Y + (view.IsVisible ? view.Height - ShadowHeight : 0)),
                            Constraint.RelativeToParent(parent => parent.Width),
                            Constraint.RelativeToParent(parent => parent.Height)
                        );
                        MenuLayout.IsVisible = true;
                        BaseLayout.RaiseChild(MenuLayout);
                        BaseLayout.LowerChild(Current);
                    }

                    // The same frame formula as for screens, using the current screen's header and
                    // footer flags.
                    Rectangle rect = new Rectangle(
                        MenuLayout.Margin.Left,
                        MenuLayout.Margin.Top + (Current.HeaderIsVisible ? HeaderLayout.Height - ShadowHeight : 0),
                        Width - MenuLayout.Margin.Left - MenuLayout.Margin.Right,
                        Height - (MenuLayout.Margin.Top + (Current.HeaderIsVisible ? HeaderLayout.Height : 0) + (Current.FooterIsVisible ? FooterLayout.Height : 0))
                                              - MenuLayout.Margin.Bottom + ShadowHeight);
                    MenuLayout.Opacity = 1;
                    MenuLayout.Animate("animateStart", s =>
                    {
                        // x = rect.Left − Width·(1 − s): the menu starts one full width to the
                        // left and reaches rect.Left after 600 ms.
                        MenuLayout.Layout(new Rectangle(rect.Left - this.Width * (1 - s), rect.Top, rect.Width, rect.Height));
                    }, 16, 600, Easing.Linear, (v, c) =>
                    {

                    });
                }
                catch (System.Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            });
        }
        /// <summary>
        /// Expects MenuLayout to exist; every caller checks it for null first. The title comes back
        /// from Current.HeaderTitle.
        /// </summary>
        public void HideMenu()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HeaderTitle = Current.HeaderTitle;

                Rectangle rect = new Rectangle(
                    MenuLayout.Margin.Left,
                    MenuLayout.Margin.Top + (Current.HeaderIsVisible ? HeaderLayout.Height - ShadowHeight : 0),
                    Width - MenuLayout.Margin.Left - MenuLayout.Margin.Right,
                    Height - (MenuLayout.Margin.Top + (Current.HeaderIsVisible ? HeaderLayout.Height : 0) + (Current.FooterIsVisible ? FooterLayout.Height : 0))
                                          - MenuLayout.Margin.Bottom + ShadowHeight);
                MenuLayout.Animate("animateStart", s =>
                {
                    // Slides left by Width·s over 600 ms. IsVisible stays true until the slide
                    // ends, so checks of MenuLayout.IsVisible during that time still see the menu
                    // as shown.
                    MenuLayout.Layout(new Rectangle(rect.Left - this.Width * s, rect.Top, rect.Width, rect.Height));
                }, 16, 600, Easing.Linear, (v, c) =>
                {
                    MenuLayout.IsVisible = false;
                });
            });
        }

        /// <summary>
        /// Splits on '|' and keeps empty parts: "a||b" gives "a", "" and "b". Text with no '|'
        /// comes back as a one-item list. A null message throws from Contains.
        /// </summary>
        private List<string> partirMensaje(string mensaje)
        {
            List<string> partidas = new List<string>();

            if (mensaje.Contains("|"))
            {
                partidas = mensaje.Split('|').ToList();
            }
            else
            {
                partidas.Add(mensaje);
            }
            return partidas;
        }

        /// <summary>
        /// Asks the HTTP manager for the firmware file list of the PRODUCTO_BLUETOOTH product.
        /// Returns null when the response reports an error, otherwise the response data cast to
        /// List&lt;String&gt;.
        /// </summary>
        public async Task<List<String>> GetFirmwareFile()
        {
            var response = await ManagerController.Http.GetFirmwareFile(constantes.Constantes.PRODUCTO_BLUETOOTH);
            if (response.isError)
            {
                return null;
            }
            return (List<String>)response.data;
        }

        private void DesconectarDevice()
        {
            BluetoothController.Instance.Disconnect(true);
        }
    }
}
