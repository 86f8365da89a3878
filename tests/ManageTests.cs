/*
 * Tests creating, locating, listing, updating and removing events through the add-event,
 * map-location, manage list and single-event manage pages. Users made with "pre" get the full
 * pages with pdf, picture and limits, the others get the NonPremium pages. Files for the pickers
 * are written into the phone's folder and their paths are passed as the step after the picker tap.
 * Results are checked by refreshing the Manage list or reopening events from the Events tab, using
 * Row for the expected list row.
 */
using System;
using System.IO;
using Xunit;

namespace EventDrones14.Tests
{
    /// <summary>Jobs 12-17: create, pick a location, manage, update and remove events.</summary>
    public class ManageTests
    {
        /// <summary>
        /// Today plus days as yyyy-MM-dd, the date shown by the Manage list and the date pickers.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        /// <summary>A file in the phone's test folder (removed with it), as a person would pick it.</summary>
        static string MakeFile(TestPhone phone, string name, byte[] data)
        {
            // The file goes into phone.Folder, the path a picker step receives right after
            // PdfButton or ProfileImage is tapped.
            string path = Path.Combine(phone.Folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// The content starts with the %PDF header; the one-byte rules.txt in the later test is
        /// refused as not a pdf.
        /// </summary>
        static string Pdf(TestPhone phone, string name = "rules.pdf") => MakeFile(phone, name, System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 rules\n"));
        /// <summary>
        /// A picture of size bytes; 1100000 bytes trips the 1 MB limit in the field-error test.
        /// </summary>
        static string Picture(TestPhone phone, int size = 64) => MakeFile(phone, "pic" + size + ".png", new byte[size]);

        /// <summary>Another phone's event, straight through the API.</summary>
        static void AddEvent(TestPhone phone, string auth, string club, int day, string address = "Via Po 10,Torino,Italia", string official = "0") =>
            phone.AddEvent(auth, club, address, day, "user_limit=8", "drone_limit=3", "official=" + official);

        /// <summary>
        /// Manage list rows show the date only, while the Events list adds the time, as the two
        /// checks in the first test show.
        /// </summary>
        static string Row(int i, string club, string date, string address) =>
            "row " + i + ": event_row: TextView \"" + club + "\" | TextView \"" + date + "\" | TextView \"" + address + "\"";

        [Fact]
        public void PremiumUserCreatesAnEventWithPdfAndPicture()
        {
            using (var phone = new TestPhone("45.07,7.68"))
            {
                // A user made with "pre" gets the full AddEvent page with limits, pickers and the
                // pdf button.
                phone.User("pre@events.example", "pre");
                phone.LogIn("pre@events.example", "Passw0rd1");
                phone.Do("tab 2", "tap AddEventButton", "type ClubName Drone Club", "type Address Via Po 10", "type City Torino", "type Nation Italia",
                    "date Begin " + Day(3), "time BeginTime 10:30", "time EndTime 18:00", "type UserLimit 20", "type DroneLimit 5",
                    "pick Power 1", "pick Transmitter 1", "pick WeldingPlatform 0", "pick EventType 1", "pick Subscription 1", "type Description Fun flight");
                // Picking a pdf relabels the button with the file's name.
                Assert.Contains("PdfButton (RegisterButtonToRender): \"rules.pdf\"", phone.Do("tap PdfButton", Pdf(phone)));
                phone.Do("tap ProfileImage", Picture(phone));
                // Created from the Profile tab, the page returns to ProfileManagment.
                Assert.Contains("> ProfileManagment ==", phone.Do("tap Create event"));

                Assert.Contains(Row(0, "Drone Club", Day(3), "Via Po 10,Torino,Italia"), phone.Do("tab 3", "tap RefreshButton"));
                string events = phone.Do("tab 1", "tap EventButton");
                Assert.Contains(Row(0, "Drone Club", Day(3) + " 10:30", "Via Po 10,Torino,Italia"), events);
                // The Events pin is placed at Torino's coordinates, resolved from the typed
                // address.
                Assert.Contains("@ 45.0691,7.6907 (Via Po 10,Torino,Italia)", events);
                string info = phone.Do("row EventList 0", "tap InfoButton");
                Assert.Contains("End (EditTextToRender): \"" + Day(3) + " 18:00\"", info);
                Assert.Contains("Power (EditTextToRender): \"Power station available\"", info);
                Assert.Contains("Subscription (EditTextToRender): \"Subscription to an association required\"", info);
                Assert.Matches(@"ProfileImage \(CircularProfileImageToRender\): uri http://events-api\.example/files/\w+\.png", info);
                // The pdf opens from a server files address, not from the local path that was
                // picked.
                Assert.Matches(@"\[open\] http://events-api\.example/files/\w+\.pdf", phone.Do("tap PdfButton"));
            }
        }

        [Fact]
        public void NormalUserCreatesAnEventWithoutLimitsOrFiles()
        {
            using (var phone = new TestPhone())
            {
                phone.User("usr@events.example");
                phone.LogIn("usr@events.example", "Passw0rd1");
                // Opened from the Manage tab, a plain user gets AddEventNonPremium, which has no
                // PdfButton.
                string page = phone.Do("tab 3", "tap AddEventButton");
                Assert.Contains("> AddEventNonPremium ==", page);
                Assert.DoesNotContain("PdfButton", page);
                phone.Do("type ClubName Park Hop", "type Address Piazza Maggiore 1", "type City Bologna", "type Nation Italia",
                    "date Begin " + Day(4), "time BeginTime 15:00", "time EndTime 17:00");
                // Created from Manage, the page returns to ManageEvents.
                Assert.Contains("> ManageEvents ==", phone.Do("tap Create event"));
                Assert.Contains(Row(0, "Park Hop", Day(4), "Piazza Maggiore 1,Bologna,Italia"), phone.Do("tap RefreshButton"));
            }
        }

        [Fact]
        public void MapTapPutsOnePinAndDoneHandsItToAddEvent()
        {
            using (var phone = new TestPhone())
            {
                phone.User("pre@events.example", "pre");
                phone.LogIn("pre@events.example", "Passw0rd1");
                // Done on an AddEvent page with no address opens the map picker.
                Assert.Contains("> MapLocation ==", phone.Do("tab 3", "tap AddEventButton", "tap DoneButton"));
                phone.Do("map 45.1 7.6");
                // The second map tap replaces the first, so one pin labelled "Event" remains.
                string map = phone.Do("map 45.0711 7.6855");
                Assert.Contains("pin 0: Event @ 45.0711,7.6855", map);
                Assert.Contains("ExtendedMap: Street, 1 pins  -> MapView 1 markers", map);
                string back = phone.Do("tap DoneButton");
                // Back on AddEvent the address fields give way to ReverseButton, and the event is
                // created at the bare coordinates shown in its row.
                Assert.Contains("ReverseButton (LoginButtonToRender)", back);
                Assert.DoesNotContain("City (", back);
                phone.Do("type ClubName Castle Fly", "date Begin " + Day(5), "time BeginTime 09:00", "time EndTime 12:00", "tap Create event");
                Assert.Contains(Row(0, "Castle Fly", Day(5), "45.0711,7.6855"), phone.Do("tap RefreshButton"));
            }
        }

        [Fact]
        public void ManageListsOwnEventsAndOpensTheManagePage()
        {
            using (var phone = new TestPhone())
            {
                string mine = phone.User("pre@events.example", "pre"), other = phone.User("other@events.example", "pre");
                AddEvent(phone, mine, "Morning Fly", 2);
                AddEvent(phone, other, "Not Mine", 3);
                phone.LogIn("pre@events.example", "Passw0rd1");
                // Evening Fly is added after login, so the Manage list shows it only after
                // Refresh, while Not Mine, owned by the other user, never shows.
                AddEvent(phone, mine, "Evening Fly", 4, "Piazza Castello 1,Torino,Italia");
                string list = phone.Do("tab 3");
                Assert.Contains(Row(0, "Morning Fly", Day(2), "Via Po 10,Torino,Italia"), list);
                Assert.DoesNotContain("row 1:", list);
                list = phone.Do("tap RefreshButton");
                Assert.Contains(Row(1, "Evening Fly", Day(4), "Piazza Castello 1,Torino,Italia"), list);
                Assert.DoesNotContain("Not Mine", list);
                string page = phone.Do("row EventList 1");
                Assert.Contains("> SingleEventManage ==", page);
                Assert.Contains("ClubName (EditTextToRender): \"Evening Fly\"", page);
                Assert.Contains("Begin (DatePicker): " + Day(4), page);
                Assert.Contains("UserLimit (EditTextToRender): \"8\"", page);
                // A non-numeric drone limit brings a field error and the manage page stays open
                // with the typed values.
                page = phone.Do("type DroneLimit many", "tap Update");
                Assert.Contains("[alert] Field error: Invalid user or drone limit.\nPlease type a number. [Yes]", page);
                Assert.Contains("> SingleEventManage ==", page);
            }
        }

        [Fact]
        public void PremiumUserUpdatesAnEventWithPdfAndPicture()
        {
            using (var phone = new TestPhone())
            {
                AddEvent(phone, phone.User("pre@events.example", "pre"), "Drone Club", 3, official: "1");
                phone.LogIn("pre@events.example", "Passw0rd1");
                // The event was added without a picture, so the manage page starts with no image.
                Assert.Contains("ProfileImage (CircularProfileImageToRender): (no image)", phone.Do("tab 3", "row EventList 0"));
                phone.Do("type ClubName Drone Club Torino", "type UserLimit 12", "pick Power 1", "date End " + Day(4), "tap PdfButton", Pdf(phone, "new.pdf"));
                phone.Do("tap ProfileImage", Picture(phone));
                Assert.Contains("> ManageEvents ==", phone.Do("tap Update"));
                // The list still shows day 3, since only the end date moved to day 4.
                Assert.Contains(Row(0, "Drone Club Torino", Day(3), "Via Po 10,Torino,Italia"), phone.Do("tap RefreshButton"));
                string page = phone.Do("row EventList 0");
                Assert.Contains("UserLimit (EditTextToRender): \"12\"", page);
                Assert.Contains("End (DatePicker): " + Day(4), page);
                Assert.Matches(@"ProfileImage \(CircularProfileImageToRender\): uri http://events-api\.example/files/\w+\.png", page);
                // The new pdf is checked from the Events details page, opened from the first row.
                phone.Do("back", "tab 1", "tap EventButton", "row EventList 0", "tap InfoButton");
                Assert.Matches(@"\[open\] http://events-api\.example/files/\w+\.pdf", phone.Do("tap PdfButton"));
            }
        }

        [Fact]
        public void RemovedEventIsGoneFromBothLists()
        {
            using (var phone = new TestPhone())
            {
                string auth = phone.User("pre@events.example", "pre");
                AddEvent(phone, auth, "Morning Fly", 2);
                AddEvent(phone, auth, "Evening Fly", 4);
                phone.LogIn("pre@events.example", "Passw0rd1");
                Assert.Contains("ClubName (EditTextToRender): \"Morning Fly\"", phone.Do("tab 3", "row EventList 0"));
                // Remove deletes the open event and returns to ManageEvents.
                Assert.Contains("> ManageEvents ==", phone.Do("tap Remove"));
                string list = phone.Do("tap RefreshButton");
                Assert.Contains(Row(0, "Evening Fly", Day(4), "Via Po 10,Torino,Italia"), list);
                Assert.DoesNotContain("Morning Fly", list);
                list = phone.Do("tab 1", "tap EventButton");
                Assert.Contains("Evening Fly", list);
                Assert.DoesNotContain("Morning Fly", list);
            }
        }

        [Fact]
        public void AddEventRefusesAFileThatIsNotAPdfAndKeepsTheDatesInOrder()
        {
            using (var phone = new TestPhone())
            {
                phone.User("pre@events.example", "pre");
                phone.LogIn("pre@events.example", "Passw0rd1");
                // A valid pdf is picked first, so the refusal that follows has a name to replace.
                phone.Do("tab 2", "tap AddEventButton", "tap PdfButton", Pdf(phone));
                string screen = phone.Do("tap PdfButton", MakeFile(phone, "rules.txt", new byte[] { 1 }));
                Assert.Contains("[alert] Not a pdf: File selected not a pdf.\nPlease select a pdf [Ok]", screen);
                // After the refusal the button reads "Rules pdf" again rather than the earlier
                // file's name.
                Assert.Contains("PdfButton (RegisterButtonToRender): \"Rules pdf\"", screen);

                // Moving Begin past End pulls End to the same day, and moving End before Begin
                // pulls Begin back; a later End leaves Begin alone.
                screen = phone.Do("date Begin " + Day(5));
                Assert.Contains("End (DatePicker): " + Day(5), screen);
                screen = phone.Do("date End " + Day(3));
                Assert.Contains("Begin (DatePicker): " + Day(3), screen);
                screen = phone.Do("date End " + Day(6));
                Assert.Contains("Begin (DatePicker): " + Day(3), screen);
            }
        }

        [Fact]
        public void ServerFieldErrorsAreWordedByThePage()
        {
            using (var phone = new TestPhone())
            {
                phone.User("pre@events.example", "pre");
                phone.LogIn("pre@events.example", "Passw0rd1");
                // UserLimit is not filled yet, and Begin keeps the date the page opened with.
                phone.Do("tab 2", "tap AddEventButton", "type Address Via Po 10", "type City Torino", "type Nation Italia", "time BeginTime 10:00", "time EndTime 12:00");
                Assert.Contains("[alert] Field error: Invalid user or drone limit.\nPlease type a number. [Yes]", phone.Do("type UserLimit ten", "tap Create event"));
                phone.Do("type UserLimit 10");
                // With a numeric limit the next refusal is the start date, since Begin was never
                // moved forward.
                Assert.Contains("[alert] Field error: The event must begin tomorrow or later\nInvalid start date.\nEvent must start at least tomorrow [Yes]",
                    phone.Do("tap Create event"));
                // Begin on day 3 fixes the start, and an End time before the 10:00 Begin time is
                // refused as an inverted period.
                Assert.Contains("[alert] Field error: The event must end after it begins\n Invalid period.\n Event ends before it begins. [Yes]",
                    phone.Do("date Begin " + Day(3), "time EndTime 09:00", "tap Create event"));
                // A valid end time lets the 1.1 MB picture reach the size check; the page stays on
                // AddEvent after the alert.
                string screen = phone.Do("time EndTime 11:00", "tap ProfileImage", Picture(phone, 1100000), "tap Create event");
                Assert.Contains("[alert] Field error: The image is larger than 1 MB\nImage too big, max 1MB [Yes]", screen);
                Assert.Contains("> AddEvent ==", screen);
                phone.ServerDown();
                // With the server down the same create gives a connection alert.
                Assert.Contains("[alert] Error: Connection error. Please try again. [Yes]", phone.Do("tap Create event"));
            }
        }

        [Fact]
        public void NormalUsersUpdateKeepsTheFieldsFilledFromTheEvent()
        {
            using (var phone = new TestPhone())
            {
                AddEvent(phone, phone.User("usr@events.example"), "Park Hop", 3, "Piazza Maggiore 1,Bologna,Italia");
                phone.LogIn("usr@events.example", "Passw0rd1");
                string page = phone.Do("tab 3", "row EventList 0");
                // The plain user's event opens on the NonPremium manage page, filled from the
                // event.
                Assert.Contains("> SingleEventManageNonPremium ==", page);
                Assert.Contains("ClubName (EditTextToRender): \"Park Hop\"", page);
                // An End time of 09:00, before the seeded 10:00 start, is refused with a
                // single-line alert, shorter than those on the full AddEvent page.
                Assert.Contains("[alert] Field error: The event must end after it begins [Yes]", phone.Do("time EndTime 09:00", "tap Update"));
                // Both dates move to day 6 with a later end time, and the refreshed list shows the
                // new date.
                phone.Do("date Begin " + Day(6), "date End " + Day(6), "time EndTime 19:00", "tap Update");
                Assert.Contains(Row(0, "Park Hop", Day(6), "Piazza Maggiore 1,Bologna,Italia"), phone.Do("tap RefreshButton"));
            }
        }
    }
}
