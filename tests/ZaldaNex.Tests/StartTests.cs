using Xunit;
using static ZaldaNex.Tests.PhoneFixture;

namespace ZaldaNex.Tests
{
    /// <summary>
    /// The launcher activity started as the phone starts it, with the server up and no stored
    /// account.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void Launcher_shows_the_splash_then_the_sign_up_page()
        {
            List<string> printed = new List<string>();
            With(phone =>
            {
                Wait(phone, "=== Sign up ===");
                Assert.Contains("[5] Sign in", phone.Screen);
                lock (printed)
                {
                    int splash = printed.FindIndex(s => s.StartsWith("===  ===\nsplashImage"));
                    Assert.InRange(splash, 0, printed.FindIndex(s => s.StartsWith("=== Sign up ===")));
                }
            }, output: screen => { lock (printed) printed.Add(screen); });
        }
    }
}
