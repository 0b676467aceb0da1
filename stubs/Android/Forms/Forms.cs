// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity): a headless platform. Posted
// work, timers and animation ticks run on one main loop; nothing is drawn, the phone reads the pages instead.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Sizes come from the context's display metrics, as Android reports them.
        /// </summary>
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            if (IsInitialized)
            {
                return;
            }
            Android.Util.DisplayMetrics metrics = activity.Resources.DisplayMetrics;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            // Always Phone, whereas Xamarin.Forms on Android picks Tablet for wide screens.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// The application becomes current and its page fills the screen and appears; every
        /// element in it is enabled for layout, as a renderer made for it would do.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.DescendantAdded += (s, e) => Enable(e.Element);
            foreach (Element element in application.Descendants())
            {
                Enable(element);
            }
            application.MainPage.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            application.MainPage.SendAppearing();
            application.SendStart();
        }

        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
        }
    }

    /// <summary>
    /// The main thread: everything posted to it runs here one after another, followed by the
    /// animation ticks while an animation runs; Idle is raised after each round.
    /// </summary>
    public static class MainLoop
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static Thread thread;

        internal static LoopTicker Ticker = new LoopTicker();

        public static event Action Idle;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action)
        {
            if (!work.IsAddingCompleted)
            {
                work.Add(action);
            }
        }

        /// <summary>
        /// Runs on the calling thread until Quit; awaits on it resume on it, as on Android.
        /// </summary>
        public static void Run()
        {
            thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            while (!work.IsCompleted)
            {
                Action action;
                if (work.TryTake(out action, Ticker.On ? 16 : Timeout.Infinite))
                {
                    do
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine("main thread: " + e);
                        }
                    }
                    while (work.TryTake(out action));
                }
                if (Ticker.On)
                {
                    Ticker.Tick();
                }
                Idle?.Invoke();
            }
        }

        public static void Quit()
        {
            work.CompleteAdding();
        }

        private class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }
        }
    }

    internal class LoopTicker : Ticker
    {
        public bool On;

        protected override void EnableTimer()
        {
            On = true;
        }

        protected override void DisableTimer()
        {
            On = false;
        }

        public void Tick()
        {
            SendSignals();
        }
    }

    internal class ScreenInfo : DeviceInfo
    {
        private readonly Size pixels;
        private readonly double density;

        public ScreenInfo(int width, int height, float density)
        {
            pixels = new Size(width, height);
            this.density = density;
        }

        public override Size PixelScreenSize => pixels;

        public override Size ScaledScreenSize => new Size(pixels.Width / density, pixels.Height / density);

        public override double ScalingFactor => density;
    }

    internal class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Empty, so the Device.Styles keys resolve to nothing; on Android the platform
            // supplies a style for each of them.
            return new ResourceDictionary();
        }
    }

    internal class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainLoop.IsMainThread;

        /// <summary>
        /// Always Light, whereas Android reports the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return MainLoop.Ticker;
        }

        /// <summary>
        /// A timer fires on the main loop and is armed again while its callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(t => MainLoop.Post(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Medium:
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Large:
                case NamedSize.Header:
                    return 22;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            // Every name gives Color.Default, whereas Android maps system color names to their
            // colors.
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws, whereas Android returns the app's own file store.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            // The URL is only printed for the phone program, whereas Android starts an activity to
            // open it.
            global::Android.App.AndroidSystem.Print("open url: " + uri);
        }

        public void QuitApplication()
        {
            MainLoop.Quit();
        }

        /// <summary>
        /// Text measures half its font size per character and one and a half lines high; other views
        /// ask for 40 x 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Label label = view as Label;
            Button button = view as Button;
            Entry entry = view as Entry;
            string text = label?.FormattedText?.ToString() ?? label?.Text ?? button?.Text ?? entry?.Text ?? entry?.Placeholder;
            double fontSize = label?.FontSize ?? button?.FontSize ?? entry?.FontSize ?? 0;
            if (fontSize == 0)
            {
                return new SizeRequest(new Size(40, 40));
            }
            return new SizeRequest(new Size(Math.Min(widthConstraint, (text ?? "").Length * fontSize / 2 + 1), fontSize * 1.5));
        }
    }
}
