/*
 * Tests check push registration, pushes and local notifications by reading the lines the phone
 * prints rather than its screen. Each test starts the app through With and passes the printed
 * queue's Enqueue as the phone's output, so every printed line lands in printed. The tests then
 * assert on "push registration:", "notification:", "notification removed:" and "open activity:"
 * lines, or on NotificationManager.Shown. WaitPrinted handles lines that arrive late from
 * background work by polling the queue before it asserts.
 */
using System.Collections.Concurrent;
using Android.App;
using Xunit;
using ZaldaNex.com.dto;
using ZaldaNex.com.httpService;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// Push registration, pushes and the app's own notifications, as the phone shows them.
    /// </summary>
    public class NotificationTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty queue. A
        /// concurrent queue is used because the phone may print from other threads while the test
        /// reads.
        /// </summary>
        private readonly ConcurrentQueue<string> printed = new ConcurrentQueue<string>();

        /// <summary>
        /// Polls every 100 ms for at most 100 rounds, about 10 s, and then asserts. A missing line
        /// therefore fails with the queue's contents instead of hanging.
        /// </summary>
        private void WaitPrinted(string line)
        {
            for (int i = 0; i < 100 && !printed.Contains(line); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(line, printed);
        }

        [Fact]
        public void The_device_list_registers_company_user_and_device_tags_once()
        {
            string mail = User("clave1");
            GQ_UsuarioDto user = (GQ_UsuarioDto)ManagerController.Http.Login(mail, "clave1").Result.data;
            // The expected tag line starts with the company id and then the company id with "-u"
            // and the user id. One company-dash-device tag follows for each dispenser, in pairing
            // order. For example, company E1, user 5 and devices 7 and 8 give "E1, E1-u5, E1-7,
            // E1-8".
            string tags = user.EmpresaId + ", " + user.EmpresaId + "-u" + user.Id;
            for (int i = 0; i < 2; i++)
            {
                // A random serial number between 5,000,000 and 8,999,999 makes each run pair
                // dispensers with new serials.
                RegistrarDevice device = new RegistrarDevice { IdentificacionCliente = 2, IdentificacionProducto = 3, NumeroSerie = (uint)Random.Shared.Next(5000000, 9000000), TimeZone = "", Nombre = "Room " + i };
                tags += ", " + user.EmpresaId + "-" + ((IOT_EquipoDto)ManagerController.Http.VincularDevice(device).Result.data).Id;
            }
            With(phone =>
            {
                LogIn(phone, mail, "clave1", "=== My dispensers ===");
                WaitPrinted("push registration: " + tags);
                Do(phone, "tap IconMenu");
                Wait(phone, "Log out");
                // The list loads the devices again (and asks to register) before it shows them.
                Do(phone, "tap Pair a dispenser");
                // Waits up to about 10 s for the reload to fill ModelData.lstEquipos before
                // looking for the first device on screen.
                for (int i = 0; i < 100 && ModelData.lstEquipos == null; i++)
                {
                    Thread.Sleep(100);
                }
                Wait(phone, "ROOM 0");
                // Half a second lets a second registration line, if one is coming, be printed
                // before Assert.Single counts them.
                Thread.Sleep(500);
                Assert.Single(printed, line => line.StartsWith("push registration"));
                Assert.NotNull(ManagerController.Notifications.RegisterId);
            }, output: printed.Enqueue);
        }

        [Fact]
        public void Pushes_are_shown_and_tapping_an_action_removes_its_notification()
        {
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                // n2 has no title, only a localized key and the argument "15", so its line has an
                // empty title and the text built from the key. n3 carries one button in DataExtra,
                // which is printed in brackets after the body. "notification Accept" taps that
                // button.
                Do(phone, "push id=n1 title=Hello body=Two words", "push id=n2 loc_key=iot_equipodto_Battery_disconected loc_args=[\"15\"]",
                    "push id=n3 title=Offer body=Refill DataExtra={\"BUTTON[0]_NOMBRE\":\"Accept\",\"BUTTON[0]_ICON\":\"\",\"BUTTON[0]_TIPO\":\"OK\",\"NOTIFICATION_ID\":\"9\"}",
                    "notification Accept");
                Assert.Contains("notification: Hello | Two words", printed);
                Assert.Contains("notification:  | Battery 15%", printed);
                Assert.Contains("notification: Offer | Refill [Accept]", printed);
                Assert.Contains("notification removed: Offer | Refill", printed);
                Assert.DoesNotContain(NotificationManager.Shown.ToList(), n => n.Tag == "n3");
            }, output: printed.Enqueue);
        }

        [Fact]
        public void A_low_battery_alert_from_the_app_is_shown_and_opens_the_app()
        {
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                // The body is empty, so the shown text must come from loc_key. EquipoId travels in
                // DataExtra.
                NotificationMessage alert = new NotificationMessage { id = "1-7", title = "Kitchen", body = "", launch_image = "icon_notification_puff.png", loc_key = "NOTIFICATION_BATTERY_LOW", loc_args = new string[0], TIPO = "NOTIFICATION_BATTERY_LOW" };
                alert.DataExtra.Add("EquipoId", "7");
                ManagerController.Notifications.SendNotification(alert);
                Do(phone, "notification Kitchen");
                Assert.Contains("notification: Kitchen | The battery is low.", printed);
                Assert.Contains("open activity: SplashActivity", printed);
            }, output: printed.Enqueue);
        }

        [Fact]
        public void Tapping_a_push_opens_the_app_with_its_own_extras()
        {
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                Do(phone, "push id=p1 title=Plain body=No extras", "notification Plain");
                Assert.Contains("open activity: SplashActivity", printed);
                // Two pushes arrive in a row with different EquipoId extras. The older one still
                // holds "1", so the newer push did not overwrite the first notification's intent.
                Do(phone, "push id=p2 title=Older body=One DataExtra={\"EquipoId\":\"1\"}", "push id=p3 title=Newer body=Two DataExtra={\"EquipoId\":\"2\"}");
                StatusBarNotification older = NotificationManager.Shown.ToList().Single(n => n.Tag == "p2");
                Assert.Equal("1", older.Notification.ContentIntent.Intent.GetStringExtra("EquipoId"));
            }, output: printed.Enqueue);
        }

        [Fact]
        public void Registration_before_a_user_is_selected_still_registers_once_there_is_one()
        {
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                List<IOT_EquipoDto> equipos = new List<IOT_EquipoDto> { new IOT_EquipoDto { EmpresaId = "E1", Id = "7" } };
                ModelData.UsuarioSeleccionado = null;
                // The flag is cleared so that both calls below run as in an app that has not
                // registered yet.
                ManagerController.IsRegistrarNotificaciones = false;
                // Record.Exception lets the test go on whatever the call does without a user. The
                // only check is that the next call, once a user is selected, prints the full tag
                // line.
                Record.Exception(() => ManagerController.RegistrarNotificaciones(equipos));
                ModelData.UsuarioSeleccionado = new GQ_UsuarioDto { Id = "5", EmpresaId = "E1" };
                ManagerController.RegistrarNotificaciones(equipos);
                WaitPrinted("push registration: E1, E1-u5, E1-7");
            }, output: printed.Enqueue);
        }
    }
}
