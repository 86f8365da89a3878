/*
 * Drives a TestPhone through the account screens and checks each step three ways: the screen text
 * that Boot, LogIn and Do return, the files the app leaves in phone.Files, and direct server calls
 * through Api and Token. Tests that need a signed-in user call LogIn first. Boot is called again
 * to start the app anew over the same phone.Files, which is how saved tokens, pictures and options
 * are checked across a start. The selected tab is the one shown between asterisks in the TabLayout
 * line.
 */
using System.IO;
using Xunit;

namespace EventDrones14.Tests
{
    /// <summary>Jobs 1-4, 18-20, 23: start, sign-up, log-in, profile, options, log-out, tabs.</summary>
    public class AccountTests
    {
        /// <summary>
        /// A first Boot with no saved token lands on Login. After LogIn, the next Boot goes
        /// straight to the tabs on PeopleMap, and the root account gets the Manage tab; tab 2 is
        /// Profile.
        /// </summary>
        [Fact]
        public void StartShowsLoginThenTheTabsFromASavedTokenAndLoginAgainWhenItIsRefused()
        {
            using (var phone = new TestPhone())
            {
                Assert.StartsWith("== NavigationPage > Login ==", phone.Boot());
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                Assert.StartsWith("== NavigationPage > TabLayout [*People* | Events | Profile | Manage] > PeopleMap ==", phone.Boot());
                Assert.Contains("Name (EditTextToRender): \"Root\"", phone.Do("tab 2"));

                // Replacing the text of Profile.txt, where LogIn left the token, makes the next
                // start fall back to Login, so a token the server refuses is not kept in use.
                File.WriteAllText(Path.Combine(phone.Files, "Profile.txt"), "0badc0ffee");
                Assert.StartsWith("== NavigationPage > Login ==", phone.Boot());
            }
        }

        [Fact]
        public void SignUpChecksTheFormThenTheServerThenLogsIn()
        {
            using (var phone = new TestPhone())
            {
                phone.Boot();
                // The form starts with three faults that later taps reveal one at a time: no
                // Prefix, a RepeatEmail that differs from Email, and a password that is too short.
                phone.Do("tap RegisterButton", "type Name Marco", "type Surname Bianchi", "type Email marco@example.com", "type RepeatEmail marco@example.org",
                    "type Password abc", "type RepeatPassword abc", "type Phone 3331112222", "type Address Via Roma 1", "type City Milano", "type Nation Italia");
                // Each tap of RegisterButton is answered by the first check that fails. The order
                // checked here is prefix, email match, password match, password rule, then the
                // address.
                Assert.Contains("[alert] Phone number error.: Please enter you Country prefix.", phone.Do("tap RegisterButton"));
                phone.Do("type Prefix 39");
                Assert.Contains("[alert] Email error: Emails do not match", phone.Do("tap RegisterButton"));
                phone.Do("type RepeatEmail marco@example.com", "type RepeatPassword abc1");
                Assert.Contains("[alert] Password error: Passwords do not match", phone.Do("tap RegisterButton"));
                phone.Do("type RepeatPassword abc");
                Assert.Contains("Password must be min 6 characters and alphanumeric.", phone.Do("tap RegisterButton"));
                // The password now meets the rule of at least six characters with letters and
                // digits, and City Atlantide is used to get the address refused; with Milano it is
                // accepted.
                phone.Do("type Password abc123", "type RepeatPassword abc123", "type City Atlantide");
                Assert.Contains("\nInvalid address", phone.Do("tap RegisterButton"));
                phone.Do("type City Milano");

                // A valid form returns to Login with a success alert and does not sign in. The
                // Profile tab later shows the address as street, city and nation joined by commas.
                string screen = phone.Do("tap RegisterButton");
                Assert.StartsWith("== NavigationPage > Login ==", screen);
                Assert.Contains("[alert] Registration Succeded", screen);
                phone.Do("type Email marco@example.com", "type Password abc123", "tap LoginButton");
                Assert.Contains("Address (EditTextToRender): \"Via Roma 1,Milano,Italia\"", phone.Do("tab 2"));

                // Registering the same email a second time is answered with an invalid email
                // message.
                phone.Do("tap LogoutButton", "tap RegisterButton", "type Name Marco", "type Surname Bianchi", "type Email marco@example.com", "type RepeatEmail marco@example.com",
                    "type Password abc123", "type RepeatPassword abc123", "type Prefix 39", "type Phone 3331112222", "type Address Via Roma 1", "type City Milano", "type Nation Italia");
                Assert.Contains("\nInvalid email address", phone.Do("tap RegisterButton"));
            }
        }

        [Fact]
        public void LogInSavesTheTokenAndShowsTheTabs()
        {
            using (var phone = new TestPhone())
            {
                string screen = phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                Assert.Contains("TabLayout [*People* | Events | Profile | Manage]", screen);
                // Profile.txt holds exactly the token the server gives for these credentials, with
                // nothing else in the file, since Assert.Equal compares the whole text.
                Assert.Equal(phone.Token(TestPhone.RootEmail, TestPhone.RootPassword), File.ReadAllText(Path.Combine(phone.Files, "Profile.txt")));
            }
        }

        [Fact]
        public void LogInRefusalsShowTheirAlerts()
        {
            using (var phone = new TestPhone())
            {
                string screen = phone.LogIn(TestPhone.RootEmail, "Wrong99");
                Assert.Contains("== NavigationPage > Login ==", screen);
                Assert.Contains("[alert] Login error: Wrong email address or password", screen);
                // Blank email and password still give a Login error alert; only its prefix is
                // checked.
                Assert.Contains("[alert] Login error: ", phone.Do("type Email  ", "type Password  ", "tap LoginButton"));
                // Refused logins save nothing, so no token file may exist.
                Assert.False(File.Exists(Path.Combine(phone.Files, "Profile.txt")));
                // With the server down, login shows a connection error instead of a login error.
                phone.ServerDown();
                Assert.Contains("[alert] Error: Connection error. Please try again.", phone.Do("type Email anna@example.com", "type Password Passw0rd1", "tap LoginButton"));
            }
        }

        [Fact]
        public void ProfilePictureIsSavedUnderTheUuidAndShownAgainAfterARestart()
        {
            using (var phone = new TestPhone())
            {
                // The picture is a three-byte file outside phone.Files; the test later compares
                // its bytes with the copy the app saves.
                string picture = Path.Combine(phone.Folder, "me.png");
                File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
                phone.User("anna@example.com");
                phone.LogIn("anna@example.com", "Passw0rd1");
                string screen = phone.Do("tab 2");
                Assert.Contains("Name (EditTextToRender): \"Anna\"", screen);
                // A user without the admin rank sees neither AdminStack nor BanButton on the
                // Profile tab.
                Assert.DoesNotContain("AdminStack", screen);
                Assert.DoesNotContain("BanButton", screen);

                screen = phone.Do("tap ProfileImage", picture);
                // The uuid is read from the server's login reply because the saved names are built
                // from it: uuid.png holds the copied bytes and uuid.txt holds the full path of
                // that copy.
                string uuid = (string)phone.Api("user/login", "email=anna@example.com", "password=Passw0rd1")["results"]["user_data"]["uuid"];
                string saved = Path.Combine(phone.Files, uuid + ".png");
                Assert.Contains("ProfileImage (CircularProfileImageToRender): stream " + saved, screen);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(saved));
                Assert.Equal(saved, File.ReadAllText(Path.Combine(phone.Files, uuid + ".txt")));

                // After a new start the picture is shown from the saved file, not from the stream
                // used right after picking.
                phone.Boot();
                Assert.Contains("ProfileImage (CircularProfileImageToRender): file " + saved, phone.Do("tab 2"));
            }
        }

        [Fact]
        public void OptionsAreSavedAppliedToBothMapsAndReadAtTheNextStart()
        {
            using (var phone = new TestPhone())
            {
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                // Picker index 2 is Hybrid, as the options page reads after the restart. The
                // slider value shows at once as "250Km", before anything is saved.
                phone.Do("tab 2", "tap OptionsButton", "pick typeMap 2");
                Assert.Contains("DistanceLabel (LabelToRender): \"250Km\"", phone.Do("slide DistanceSlider 250"));
                phone.Do("tap SaveButton");
                // Each option goes to its own file as plain text: the map type by name and the
                // distance as a whole number.
                Assert.Equal("Hybrid", File.ReadAllText(Path.Combine(phone.Files, "map.opt")));
                Assert.Equal("250", File.ReadAllText(Path.Combine(phone.Files, "distance.opt")));
                // Saving applies the map type to both the event map on tab 1 and the people map on
                // tab 0, without a restart.
                Assert.Contains("ExtendedEventMap: Hybrid", phone.Do("tab 1"));
                Assert.Contains("Map: Hybrid", phone.Do("tab 0"));

                // After Boot the people map starts in Hybrid, and the options page is filled back
                // from the two files.
                phone.Boot();
                Assert.Contains("Map: Hybrid", phone.Do("screen"));
                string options = phone.Do("tab 2", "tap OptionsButton");
                Assert.Contains("typeMap (Picker): Map type = 2 Hybrid", options);
                Assert.Contains("DistanceSlider (Slider): 250 ", options);
            }
        }

        [Fact]
        public void LogOutDeletesTheTokenAndTheNextStartShowsLogin()
        {
            using (var phone = new TestPhone())
            {
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                // Logging out returns to Login at once and deletes Profile.txt, so the following
                // Boot has no token to try.
                Assert.StartsWith("== NavigationPage > Login ==", phone.Do("tab 2", "tap LogoutButton"));
                Assert.False(File.Exists(Path.Combine(phone.Files, "Profile.txt")));
                Assert.StartsWith("== NavigationPage > Login ==", phone.Boot());
            }
        }

        [Fact]
        public void BottomTabButtonsSwitchTabs()
        {
            using (var phone = new TestPhone())
            {
                phone.LogIn(TestPhone.RootEmail, TestPhone.RootPassword);
                // Starting from tab 1, each bottom button selects both its tab and its page.
                phone.Do("tab 1");
                Assert.Contains("[People | Events | Profile | *Manage*] > ManageEvents", phone.Do("tap ModifyButton"));
                Assert.Contains("[People | Events | *Profile* | Manage] > ProfileManagment", phone.Do("tap ProfileButton"));
                Assert.Contains("[People | *Events* | Profile | Manage] > EventView", phone.Do("tap EventButton"));
                Assert.Contains("[*People* | Events | Profile | Manage] > PeopleMap", phone.Do("tap ChangeMapButton"));
            }
        }
    }
}
