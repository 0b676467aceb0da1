using Phone;
using Xunit;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The launcher activity started as the phone starts it, with no server listening.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Launcher_shows_the_splash_then_the_sign_up_page()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            List<string> printed = new List<string>();
            PhoneScreen phone = new PhoneScreen();
            phone.Output += screen => { lock (printed) printed.Add(screen); };
            phone.Start();
            try
            {
                Assert.True(phone.WaitFor("=== Sign up ===", TimeSpan.FromSeconds(30)), phone.Screen);
                // The toast stays about six seconds over the new page.
                Assert.True(phone.WaitFor("Cannot connect. Check your connection and try again.", TimeSpan.FromSeconds(5)), phone.Screen);
                Assert.Contains("[5] Sign in", phone.Screen);
                lock (printed)
                {
                    Assert.StartsWith("===  ===\nsplashImage", printed[0]);
                }
            }
            finally
            {
                phone.Stop();
            }
        }
    }
}
