using Phone;
using Xamarin.Auth;
using Xunit;
using ZaldaNex.com.component;
using ZaldaNex.com.dto;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The phone as a user drives it. One backend stand-in serves the test process (HTTPService
    /// reads ZALDANEX_API_URL once); each start of the app is as in a new process: its stored data
    /// in a folder of its own, the stored account read again from it.
    /// </summary>
    static class PhoneFixture
    {
        static string folder;

        /// <summary>
        /// When the last start ended on the pairing page: the end of that page's scan, which
        /// starts once the page has slid in (600 ms) and after 30 s stops whatever scan runs then.
        /// </summary>
        internal static DateTime PairingScanEnd;

        /// <summary>
        /// StyleApp builds its styles once, from App.Screen: the set-up runs as the test assembly
        /// loads, before any test touches the app, as the launcher activity's runs first.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Load()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PhoneFixture).TypeHandle);
        }

        static PhoneFixture()
        {
            // Restart reads ModelData, whose colours come from StyleApp, whose styles need Forms and
            // the screen that App sets: both first, as the launcher activity does.
            Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
            typeof(ZaldaNex.com.layout.App).GetProperty("Screen").SetValue(null, new ZaldaNex.com.layout.DisplayMetrics(Android.App.Application.Context.Resources.DisplayMetrics));
            if (Environment.GetEnvironmentVariable("ZALDANEX_API_URL") == null)
            {
                Environment.SetEnvironmentVariable("ZALDANEX_API_URL", Server.Backend.Address(Server.Backend.Start("http://127.0.0.1:0")));
            }
        }

        /// <summary>
        /// Starts the app, new or with the stored data of the last start (keep), waits for the
        /// splash and runs the steps; then the phone stops and the next start finds nothing stored.
        /// </summary>
        public static void With(Action<PhoneScreen> steps, bool keep = false, Action<string> output = null)
        {
            Restart(keep ? folder : folder = Directory.CreateTempSubdirectory().FullName);
            PhoneScreen phone = new PhoneScreen();
            phone.Output += output;
            phone.Start();
            try
            {
                Wait(phone, "splashImage");
                steps(phone);
            }
            finally
            {
                if (NavigationPageComponent.Current is ZaldaNex.com.layout.pair.Step1View)
                {
                    PairingScanEnd = DateTime.UtcNow.AddSeconds(32);
                }
                phone.Stop();
                Restart(Directory.CreateTempSubdirectory().FullName);
            }
        }

        /// <summary>
        /// ModelData's static constructor reads the stored account once a process; a start as in
        /// a new process reads it likewise, with no page of the last start to show again (the
        /// frame's OnAppearing forwards to NavigationPageComponent.Current).
        /// </summary>
        static void Restart(string data)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Account account = SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex").Result.FirstOrDefault();
            ModelData.UserName = account?.Username;
            ModelData.Password = account?.Properties["Password"];
            typeof(NavigationPageComponent).GetProperty("Current").SetValue(null, null);
        }

        public static void Wait(PhoneScreen phone, string text)
        {
            Assert.True(phone.WaitFor(text, TimeSpan.FromSeconds(30)), "no \"" + text + "\" in\n" + phone.Screen);
        }

        /// <summary>
        /// Runs the commands; none may answer.
        /// </summary>
        public static void Do(PhoneScreen phone, params string[] commands)
        {
            foreach (string command in commands)
            {
                Assert.Equal("", phone.Run(command));
            }
        }

        public static string NewMail()
        {
            return "u" + Guid.NewGuid().ToString("N") + "@example.com";
        }

        /// <summary>
        /// A new user on the server, made through the app's HTTPService.
        /// </summary>
        public static string User(string password)
        {
            string mail = NewMail();
            Assert.False(ManagerController.Http.CreateUser(new GQ_UsuarioDto { EMail = mail, NombreUsuario = mail, Password = password, PasswordChequed = password }).Result.isError);
            return mail;
        }

        /// <summary>
        /// From the sign-up page of a start without stored account to the log-in page, signs in and
        /// waits for the text (the pairing page unless told).
        /// </summary>
        public static void LogIn(PhoneScreen phone, string mail, string password, string then = "=== Pair ===")
        {
            Wait(phone, "=== Sign up ===");
            Do(phone, "tap Sign in");
            Wait(phone, "=== Sign in ===");
            Do(phone, "type 1 " + mail, "type 2 " + password, "tap Sign in");
            Wait(phone, then);
        }
    }
}
