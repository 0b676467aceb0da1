/*
 * Drives the account screens through the phone fixture. Each test makes a user with User, starts
 * the app inside With, and scripts typing and taps with Do. It follows the screens through their
 * text and checks the backend through ManagerController.Http and the saved account through
 * SecureStorageAccountStore. Tests that cover two starts call With twice. The second call passes
 * keep: true and checks what that start shows without signing in again.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Xunit;
using ZaldaNex.com.component;
using ZaldaNex.com.manager;
using ZaldaNex.com.model;
using ZaldaNex.com.style;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The account jobs, driven through the phone against the backend stand-in.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void Sign_up_lands_on_pairing_but_not_with_a_malformed_or_taken_email()
        {
            string taken = User("clave1");
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                // Do works on the screen's numbered elements, which the screen lists as "[n]
                // name". Here the address goes into element 1 and the password into 2 and 3. The
                // address nadie@example has no dot after the @.
                Do(phone, "type 1 nadie@example", "type 2 clave1", "type 3 clave1", "tap Sign up");
                phone.Run("screen");
                // txtEmail is a private field of the current page, so it is read by reflection. A
                // red stroke is how that entry shows the address was refused.
                object txtEmail = NavigationPageComponent.Current.GetType().GetField("txtEmail", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NavigationPageComponent.Current);
                Assert.Equal(StyleApp.ColorRed, ((EntryRound)txtEmail).StrokeColor.DefaultColor);
                // The server answers true for the same address, so the server did not refuse it.
                Assert.True((bool)ManagerController.Http.ValidateUniqueMail("nadie@example").Result.data);
                // Only element 1 is retyped, and the passwords typed above stay in place. The
                // address made by User is already registered.
                Do(phone, "type 1 " + taken, "tap Sign up");
                Wait(phone, "This e-mail is already registered.");
                Do(phone, "type 1 " + NewMail(), "tap Sign up");
                Wait(phone, "=== Pair ===");
            });
        }

        [Fact]
        public void Log_in_fails_with_a_wrong_password_and_works_with_the_right_one()
        {
            string mail = User("clave1");
            With(phone =>
            {
                // The last argument of LogIn is the text it waits for, which here is the refusal.
                // After it, only the password (element 2) is typed again.
                LogIn(phone, mail, "mala", "Wrong e-mail or password.");
                Do(phone, "type 2 clave1", "tap Sign in");
                Wait(phone, "=== Pair ===");
            });
        }

        [Fact]
        public void The_next_start_signs_in_with_the_stored_account()
        {
            string mail = User("clave1");
            // The first start signs in. The second start runs with keep: true and must reach the
            // pairing page with no sign-in step of its own.
            With(phone => LogIn(phone, mail, "clave1"));
            With(phone => Wait(phone, "=== Pair ==="), keep: true);
        }

        [Fact]
        public void Recover_password_shows_the_toast_and_goes_back_to_log_in()
        {
            string mail = User("clave1");
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                Do(phone, "tap Sign in");
                Wait(phone, "=== Sign in ===");
                // On the sign-in page, element 3 leads to the recovery page. The address is typed
                // into element 1 first.
                Do(phone, "type 1 " + mail, "tap 3");
                Wait(phone, "=== Recover password ===");
                Do(phone, "tap Recover password");
                // After the toast the app goes back to the sign-in page by itself, with no further
                // tap.
                Wait(phone, "We have sent you an e-mail to reset your password.");
                Wait(phone, "=== Sign in ===");
            });
        }

        [Fact]
        public void Profile_changes_the_email_and_the_password_the_new_ones_log_in()
        {
            string mail = User("clave1"), nuevo = NewMail();
            With(phone =>
            {
                LogIn(phone, mail, "clave1");
                Do(phone, "tap IconMenu");
                Wait(phone, "Log out");
                Do(phone, "tap Profile");
                Wait(phone, "=== Profile ===");
                // The menu slides out for 0.6 s, and a tap on its icon meanwhile closes it again.
                Do(phone, "wait 1", "tap Change e-mail");
                Wait(phone, "TxtEmail:");
                Do(phone, "type 1 " + nuevo, "tap 1");
                Wait(phone, "Your e-mail has been changed.");
                Do(phone, "tap Change password");
                Wait(phone, "TxtRePassword:");
                Do(phone, "type 2 clave2", "type 3 clave2", "tap Save password");
                Wait(phone, "Your password has been changed.");
                Do(phone, "tap IconMenu");
                Wait(phone, "Log out");
                Do(phone, "tap Log out");
                Wait(phone, "=== Sign in ===");
                // The new address with the old password must be refused, and the new password must
                // then be accepted. This shows that both changes reached the server.
                Do(phone, "type 1 " + nuevo, "type 2 clave1", "tap Sign in");
                Wait(phone, "Wrong e-mail or password.");
                Do(phone, "type 2 clave2", "tap Sign in");
                Wait(phone, "=== Pair ===");
            });
        }

        [Fact]
        public void Log_out_forgets_the_account_and_the_next_start_shows_sign_up()
        {
            string mail = User("clave1");
            With(phone =>
            {
                LogIn(phone, mail, "clave1");
                // Once signed in, the secure storage holds exactly one account under the app's
                // service name. After log out it holds none.
                Assert.Single(SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex").Result);
                Do(phone, "tap IconMenu");
                Wait(phone, "Log out");
                Do(phone, "tap Log out");
                Wait(phone, "=== Sign in ===");
                Assert.Empty(SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex").Result);
            });
            // After log out, the next start must show sign up, while a start with a saved account
            // goes straight to pairing.
            With(phone => Wait(phone, "=== Sign up ==="), keep: true);
        }

        [Fact]
        public void Menu_shows_the_version_and_opens_shop_and_contact()
        {
            string mail = User("clave1");
            // Opening a link shows up as a printed "open url:" line. The lines are collected here
            // through With's output hook.
            ConcurrentQueue<string> printed = new ConcurrentQueue<string>();
            With(phone =>
            {
                LogIn(phone, mail, "clave1");
                Do(phone, "tap IconMenu");
                Wait(phone, "\n" + ModelData.GetAppVersion());
                Assert.StartsWith("v", ModelData.GetAppVersion());
                Do(phone, "tap Shop", "tap Contact");
                Assert.Contains("open url: https://www.fragrance-store.example", printed);
                Assert.Contains("open url: https://www.fragrance-store.example/pages/contact-us", printed);
            }, output: printed.Enqueue);
        }

        [Fact]
        public void Change_password_without_a_stored_account_does_not_leave_the_hourglass()
        {
            string mail = User("clave1");
            With(phone =>
            {
                LogIn(phone, mail, "clave1");
                // The saved account is deleted without the app knowing, and Single also checks
                // that there was exactly one. ChangePassword is then called directly on the
                // controller rather than through the screen.
                SecureStorageAccountStore.DeleteAsync(SecureStorageAccountStore.FindAccountsForServiceAsync("com.gq.zaldanex").Result.Single(), "com.gq.zaldanex").Wait();
                ZaldaNex.com.controller.ProfileController.Instance.ChangePassword("clave2");
                Do(phone, "wait 3");
                Assert.DoesNotContain("IconWait", phone.Screen);
            });
        }
    }
}
