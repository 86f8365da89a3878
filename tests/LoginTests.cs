using System.IO;
using Xunit;

namespace EventDrones14.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LogInSavesTheTokenAndShowsTheTabs()
        {
            using (var phone = new TestPhone())
            {
                string screen = phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                Assert.Contains("TabLayout [*People* | Events | Profile | Manage]", screen);
                Assert.Equal(phone.Token(TestPhone.RootEmail, TestPhone.RootPassword), File.ReadAllText(Path.Combine(phone.Files, "Profile.txt")));
            }
        }

        [Fact]
        public void WrongPasswordShowsTheServersAlert()
        {
            using (var phone = new TestPhone())
            {
                string screen = phone.LogIn(TestPhone.RootEmail, "Wrong99");
                Assert.Contains("== NavigationPage > Login ==", screen);
                Assert.Contains("[alert] Login error: Wrong email address or password", screen);
                Assert.False(File.Exists(Path.Combine(phone.Files, "Profile.txt")));
            }
        }
    }
}
