/*
 * Drives the admin forms through a simulated phone: root logs in, opens the Profile tab, picks a
 * form, enters a target email twice and applies it, then the tests log in as the target user to
 * see the effect. The first test chains Upgrade, Admin, Ban, Activate and Downgrade and checks the
 * add-event page, Profile buttons or login error each user then gets. The second checks the
 * mismatch, unknown-email and connection alerts, each of which leaves the form open. Each test
 * creates its own TestPhone in a using block and seeds users with User before any login.
 */
using Xunit;

namespace EventDrones14.Tests
{
    /// <summary>Job 21: the admin forms, opened from Profile by adm and r0 users.</summary>
    public class AdminTests
    {
        /// <summary>
        /// Opens the form behind the given Profile button, fills both email fields and taps Apply,
        /// returning the screen after the last step; email and repeat are separate so a test can
        /// make them differ.
        /// </summary>
        static string Apply(TestPhone phone, string button, string email, string repeat) =>
            phone.Do("tap " + button, "type EmailEntry " + email, "type RepeatEmailEntry " + repeat, "tap ApplyButton");

        [Fact]
        public void AdminFormsChangeRanksAndAccessAsTheUserSeesAtTheNextLogIn()
        {
            using (var phone = new TestPhone())
            {
                phone.User("anna@example.com");
                phone.User("bruno@example.com");
                // Users seeded by User log in with Passw0rd1 throughout these tests; only root has
                // its own constants.
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                // Tab indexes count from zero, so "tab 2" is Profile in the header [People |
                // Events | *Profile* | Manage].
                phone.Do("tab 2");
                // A successful apply drops the form and returns to ProfileManagment under the tab
                // layout, as the header check shows.
                string screen = Apply(phone, "UpgradeButton", "anna@example.com", "anna@example.com");
                Assert.StartsWith("== NavigationPage > TabLayout [People | Events | *Profile* | Manage] > ProfileManagment ==", screen);
                Apply(phone, "AdminButton", "bruno@example.com", "bruno@example.com");
                phone.Do("tap LogoutButton");

                phone.Do("type Email anna@example.com", "type Password Passw0rd1", "tap LoginButton");
                // After the upgrade Anna reaches the full AddEvent page, not the
                // AddEventNonPremium page she gets after the downgrade at the end.
                Assert.Contains("> AddEvent ==", phone.Do("tab 2", "tap AddEventButton"));
                phone.Do("back", "tap LogoutButton");

                phone.Do("type Email bruno@example.com", "type Password Passw0rd1", "tap LoginButton");
                screen = phone.Do("tab 2");
                // Bruno, made admin, sees UpgradeButton on Profile but not AdminButton.
                Assert.Contains("UpgradeButton", screen);
                Assert.DoesNotContain("AdminButton", screen);
                screen = Apply(phone, "BanButton", "anna@example.com", "anna@example.com");
                // A ban that goes through raises no alert; its effect shows only at Anna's next
                // login.
                Assert.DoesNotContain("[alert]", screen);
                phone.Do("tap LogoutButton");

                Assert.Contains("[alert] Login error: ", phone.Do("type Email anna@example.com", "type Password Passw0rd1", "tap LoginButton"));
                phone.Do("type Email bruno@example.com", "type Password Passw0rd1", "tap LoginButton", "tab 2");
                // Activate lifts the ban, so the Downgrade that follows reaches an account that
                // can log in again.
                Apply(phone, "ActivateButton", "anna@example.com", "anna@example.com");
                Apply(phone, "DowngradeButton", "anna@example.com", "anna@example.com");
                phone.Do("tap LogoutButton");
                Assert.Contains("> AddEventNonPremium ==", phone.Do("type Email anna@example.com", "type Password Passw0rd1", "tap LoginButton", "tab 2", "tap AddEventButton"));
            }
        }

        [Fact]
        public void AdminFormRefusesMismatchedAndUnknownEmailsAndStaysOpenWhenTheServerIsDown()
        {
            using (var phone = new TestPhone())
            {
                phone.User("anna@example.com");
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                phone.Do("tab 2");
                // The emails differ, so the form refuses before anything is sent and stays open
                // with its "Deactivate User" title.
                string screen = Apply(phone, "DeactivateButton", "anna@example.com", "anna@example.org");
                Assert.StartsWith("== AdminForm ==", screen);
                Assert.Contains("BoardBar (UpBarToRender): \"Deactivate User\"", screen);
                Assert.Contains("[alert] Email error: The two emails do not match", screen);
                // A matching pair for a user who does not exist is typed into the same open form
                // and refused as a wrong email.
                screen = phone.Do("type EmailEntry nobody@example.com", "type RepeatEmailEntry nobody@example.com", "tap ApplyButton");
                Assert.StartsWith("== AdminForm ==", screen);
                Assert.Contains("[alert] Field Error: Wrong Email", screen);
                phone.Do("back", "tap LogoutButton");
                // Neither attempt deactivated Anna, so she still gets into the tab layout.
                Assert.Contains("TabLayout", phone.Do("type Email anna@example.com", "type Password Passw0rd1", "tap LoginButton"));

                phone.Do("tab 2", "tap LogoutButton", "type Email " + TestPhone.RootEmail, "type Password " + TestPhone.RootPassword, "tap LoginButton", "tab 2");
                phone.ServerDown();
                // With the server down the apply fails with a connection alert and the form stays
                // open for a retry.
                screen = Apply(phone, "DeactivateButton", "anna@example.com", "anna@example.com");
                Assert.StartsWith("== AdminForm ==", screen);
                Assert.Contains("[alert] Error: Connection error. Please try again.", screen);
            }
        }
    }
}
