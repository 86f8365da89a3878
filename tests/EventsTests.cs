/*
 * Tests the Events and People tabs, an event's board and its details pages: events and users are
 * seeded straight through TestPhone's API helpers, then Anna logs in and the tests drive taps,
 * rows, markers, GPS changes and waits, asserting on the rendered screen text. Rows reduces a
 * screen to each row's layout and club name, so ordering and highlighting compare as arrays. Event
 * dates are days from today, and Day builds the expected date the same way, so the tests hold on
 * any day. Location checks rely on the fixed coordinates the addresses resolve to, for example
 * Duomo at 45.4641,9.1919 and Torino at 45.0691,7.6907.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EventDrones14.Tests
{
    /// <summary>The Events and People tabs, an event's board, participation, details and sharing (jobs 5-11, 22).</summary>
    public class EventsTests
    {
        /// <summary>
        /// Addresses are "street,city,country"; the tests expect Roma at 41.9009,12.4797 and the
        /// other two as above.
        /// </summary>
        const string Duomo = "Piazza del Duomo 1,Milano,Italia", Torino = "Via Po 10,Torino,Italia", Roma = "Via del Corso 100,Roma,Italia", Bologna = "Piazza Maggiore 1,Bologna,Italia";

        /// <summary>The Events list as the adapter draws it: "layout club" a row.</summary>
        static string[] Rows(string screen) =>
            Regex.Matches(screen, @"row \d+: (event_row\w*)[^:]*: TextView ""([^""]*)""").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToArray();

        /// <summary>
        /// Today plus inDays as yyyy-MM-dd; list rows and details add the event's time, for example
        /// Day(3) + " 10:00".
        /// </summary>
        static string Day(int inDays) => DateTime.Today.AddDays(inDays).ToString("yyyy-MM-dd");

        /// <summary>Bob's events (Bob takes part in none); Anna logged in, on the Events tab.</summary>
        static string[] Setup(TestPhone phone, params string[][] events)
        {
            // Anna is the user who logs in; she owns no events and takes part in none.
            phone.User("anna@x.example");
            string bob = phone.User("bob@x.example", name: "Bob");
            // Each array is club, address, days from today as text, then extra "key=value" fields
            // handed on to AddEvent; the returned ids keep the order of the arrays, so ids[1] is
            // the second event.
            return events.Select(e => phone.AddEvent(bob, e[0], e[1], int.Parse(e[2]), e.Skip(3).ToArray())).ToArray();
        }

        /// <summary>
        /// Logs Anna in and moves to tab 1, Events, returning that screen for the list checks.
        /// </summary>
        static string LogInAnna(TestPhone phone)
        {
            phone.LogIn("anna@x.example", "Passw0rd1");
            return phone.Do("tab 1");
        }

        [Fact]
        public void EventsTabShowsEventsWithinTheDistanceOfTheGpsAndAllWithoutIt()
        {
            // The phone starts with a GPS fix at the Duomo's coordinates.
            using (var phone = new TestPhone("45.4641,9.1919"))
            {
                Setup(phone, new[] { "Roma FPV", Roma, "2" }, new[] { "Torino Wings", Torino, "5" }, new[] { "Duomo Flyers", Duomo, "3" });
                Directory.CreateDirectory(phone.Files);
                // A distance.opt of 150 written before login limits the list: Roma is dropped
                // while Duomo and Torino stay, in date order (day 3, then day 5).
                File.WriteAllText(Path.Combine(phone.Files, "distance.opt"), "150");
                string screen = LogInAnna(phone);
                Assert.Equal(new[] { "event_row Duomo Flyers", "event_row Torino Wings" }, Rows(screen));
                Assert.Contains("row 0: event_row: TextView \"Duomo Flyers\" | TextView \"" + Day(3) + " 10:00\" | TextView \"" + Duomo + "\"", screen);
                // A list marker's label is its row position, so Torino, second row, is "1";
                // compare "pin 0" once a marker tap moves it first.
                Assert.Contains("pin 1: 1 @ 45.0691,7.6907 (" + Torino + ")", screen);

                // Events added after login are not listed until EventButton is tapped; Brera Night
                // is given as bare coordinates, Bologna Racers falls outside the distance.
                phone.AddEvent(phone.Token("bob@x.example", "Passw0rd1"), "Bologna Racers", Bologna, 1);
                phone.AddEvent(phone.Token("bob@x.example", "Passw0rd1"), "Brera Night", "45.4719,9.1881", 4);
                screen = phone.Do("tap EventButton");
                Assert.Equal(new[] { "event_row Duomo Flyers", "event_row Brera Night", "event_row Torino Wings" }, Rows(screen));

                // Without a GPS fix no distance applies, so all five events are listed in date
                // order, days 1 to 5, with five markers.
                screen = phone.Do("gps none", "tap EventButton");
                Assert.Equal(new[] { "event_row Bologna Racers", "event_row Roma FPV", "event_row Duomo Flyers", "event_row Brera Night", "event_row Torino Wings" }, Rows(screen));
                Assert.Contains(", 5 pins  -> MapView 5 markers", screen);
            }
        }

        [Fact]
        public void MarkerTapPutsItsEventFirstAndHighlightsIt()
        {
            using (var phone = new TestPhone())
            {
                Setup(phone, new[] { "Roma FPV", Roma, "1" }, new[] { "Duomo Flyers", Duomo, "2" }, new[] { "Torino Wings", Torino, "3" });
                LogInAnna(phone);
                // Marker 2 is Torino Wings, third in the date order Roma, Duomo, Torino; its tap
                // moves it to row 0 with the selected layout and the rest keep date order.
                string screen = phone.Do("marker 2");
                Assert.Equal(new[] { "event_row_selected Torino Wings", "event_row Duomo Flyers", "event_row Roma FPV" }, Rows(screen));
                Assert.Contains("pin 0: 0 @ 45.0691,7.6907 (" + Torino + ")", screen);

                // The next marker tap puts Duomo Flyers first, so row 0 then opens its board.
                screen = phone.Do("marker 1", "row EventList 0");
                Assert.Contains("== NavigationPage > EventBoard ==", screen);
                Assert.Contains("BoardBar (UpBarToRender): \"Duomo Flyers\"", screen);
            }
        }

        [Fact]
        public void RowTapOpensTheBoardWithItsPinAndRereadsItsMessages()
        {
            using (var phone = new TestPhone())
            {
                string[] ids = Setup(phone, new[] { "Roma FPV", Roma, "1" }, new[] { "Duomo Flyers", Duomo, "2" });
                string carl = phone.User("carl@x.example", name: "Carl");
                // Carl subscribes before writing, as the board lets only participants write.
                phone.Api("event/subscribe", "auth=" + carl, "event_id=" + ids[1]);
                phone.Api("event/board/write", "auth=" + carl, "event_id=" + ids[1], "title=t", "description=Who brings batteries?");
                LogInAnna(phone);

                // Row 1 is Duomo Flyers, since Roma FPV is a day earlier; the board's own map pin
                // is labelled with the club name, not a row position.
                string screen = phone.Do("row EventList 1");
                Assert.Contains("BoardBar (UpBarToRender): \"Duomo Flyers\"", screen);
                Assert.Contains("EventViewMap (Map): Street at 45.4641,9.1919, 1 pins", screen);
                Assert.Contains("pin 0: Duomo Flyers @ 45.4641,9.1919 (" + Duomo + ")", screen);
                Assert.Contains("row 0: Carl: Who brings batteries?", screen);

                // A message written after the board opened is missing after one wait and shown
                // after the next, so the board re-reads its messages on its own between the two.
                phone.Api("event/board/write", "auth=" + carl, "event_id=" + ids[1], "title=t", "description=I do");
                Assert.DoesNotContain("row 1:", phone.Do("wait 1"));
                Assert.Contains("row 1: Carl: I do", phone.Do("wait 8"));
            }
        }

        [Fact]
        public void ParticipatingOnTheBoardAndRemovingOnTheDetailsUpdatesTheCount()
        {
            using (var phone = new TestPhone())
            {
                // Carl's subscription makes the starting count 1, so Anna's participation must
                // show 2 on the details page.
                string[] ids = Setup(phone, new[] { "Duomo Flyers", Duomo, "2", "official=1", "user_limit=5" });
                phone.Api("event/subscribe", "auth=" + phone.User("carl@x.example"), "event_id=" + ids[0]);
                LogInAnna(phone);
                phone.Do("row EventList 0");

                // Participating swaps the board's ParticipateButton for RemPartButton.
                string screen = phone.Do("tap ParticipateButton");
                Assert.Contains("[alert] Participation successfull!", screen);
                Assert.Contains("RemPartButton (RegisterButtonToRender)", screen);
                Assert.DoesNotContain("ParticipateButton", screen);

                screen = phone.Do("tap InfoButton");
                Assert.Contains("CurrentUsers (EditTextToRender): \"2\"", screen);
                // Removal on the details page updates the count to 1 and brings back
                // ParticipateButton there.
                screen = phone.Do("tap RemPartButton");
                Assert.Contains("[alert] Participation removal successfull!", screen);
                Assert.Contains("CurrentUsers (EditTextToRender): \"1\"", screen);
                Assert.Contains("ParticipateButton (RegisterButtonToRender)", screen);
            }
        }

        [Fact]
        public void ServerRefusalsOfParticipationAreShown()
        {
            using (var phone = new TestPhone())
            {
                // Full House has a limit of one and Carl fills it before Anna logs in.
                string[] ids = Setup(phone, new[] { "Roma FPV", Roma, "1" }, new[] { "Full House", Duomo, "2", "user_limit=1" });
                phone.Api("event/subscribe", "auth=" + phone.User("carl@x.example"), "event_id=" + ids[1]);
                LogInAnna(phone);

                // The board keeps its buttons while the details page (same event) changes the participation.
                phone.Do("row EventList 0", "tap InfoButton");
                // The details page of the unofficial Roma FPV is the NonPremium one, and
                // participating there keeps Anna on it.
                Assert.Contains("== NavigationPage > SingleEventViewNonPremium ==", phone.Do("tap ParticipateButton"));
                // Back on the board the old ParticipateButton still shows, so the server's refusal
                // is what comes back as the alert.
                string screen = phone.Do("back", "tap ParticipateButton");
                Assert.Contains("[alert] Participation error!: You already take part in this event [OK]", screen);
                phone.Do("tap InfoButton", "tap RemPartButton");
                screen = phone.Do("back", "tap RemPartButton");
                Assert.Contains("[alert] Participation removal error!: You do not take part in this event [OK]", screen);

                // Row 1 is Full House; after the limit refusal its ParticipateButton stays.
                screen = phone.Do("back", "row EventList 1", "tap ParticipateButton");
                Assert.Contains("[alert] Participation error!: This event has reached its user limit [OK]", screen);
                Assert.Contains("ParticipateButton (RegisterButtonToRender)", screen);
            }
        }

        [Fact]
        public void WritingOnTheBoardOnceParticipating()
        {
            using (var phone = new TestPhone())
            {
                Setup(phone, new[] { "Duomo Flyers", Duomo, "2" });
                LogInAnna(phone);
                // Before participating the editor is disabled and shows its notice as text, typing
                // is refused and SendButton is absent.
                string screen = phone.Do("row EventList 0", "type MessageEditor Hello");
                Assert.Contains("MessageEditor (Editor): \"You must participate\nto the event to write\ninto the board!\" (disabled)", screen);
                Assert.Contains("! MessageEditor is disabled", screen);
                Assert.DoesNotContain("SendButton", screen);

                phone.Do("tap ParticipateButton", "type MessageEditor Ciao a tutti & benvenuti");
                // After sending, the message, ampersand and all, appears once the board re-reads,
                // and the editor is cleared.
                screen = phone.Do("tap SendButton", "wait 9");
                Assert.Contains("row 0: Anna: Ciao a tutti & benvenuti", screen);
                Assert.Contains("MessageEditor (Editor): \"\"", screen);
            }
        }

        [Fact]
        public void TheBoardEditorRefusesAnEmptyMessageAndCutsALongOne()
        {
            using (var phone = new TestPhone())
            {
                Setup(phone, new[] { "Duomo Flyers", Duomo, "2" });
                LogInAnna(phone);
                string screen = phone.Do("row EventList 0", "tap ParticipateButton", "tap SendButton");
                Assert.Contains("[alert] EMPTY MESSAGE: The message is empty [Ok]", screen);
                // Typing 520 characters leaves 500 in the editor, so the editor caps a message at
                // 500.
                screen = phone.Do("type MessageEditor " + new string('x', 520));
                Assert.Contains("MessageEditor (Editor): \"" + new string('x', 500) + "\"\n", screen);
            }
        }

        [Fact]
        public void InfoShowsTheOfficialOrThePlainDetailsPage()
        {
            using (var phone = new TestPhone())
            {
                // Duomo Flyers is official with every optional field set except the transmitter;
                // Roma FPV is unofficial with only a user limit.
                Setup(phone, new[] { "Duomo Flyers", Duomo, "2", "official=1", "user_limit=12", "drone_limit=7", "power=1", "welding_platform=1", "subscription=1", "description=Night race", "image=duomo.png" },
                    new[] { "Roma FPV", Roma, "3", "user_limit=9" });
                LogInAnna(phone);
                string screen = phone.Do("row EventList 0", "tap InfoButton");
                Assert.Contains("== NavigationPage > SingleEventView ==", screen);
                // End at 18:00 and a current count of 0 come from the seeded event, and the absent
                // transmitter field reads "Transmitter unavailable".
                foreach (string field in new[] { "ClubName (EditTextToRender): \"Duomo Flyers\"", "Address (EditTextToRender): \"" + Duomo + "\"", "Begin (EditTextToRender): \"" + Day(2) + " 10:00\"",
                    "End (EditTextToRender): \"" + Day(2) + " 18:00\"", "UserLimit (EditTextToRender): \"12\"", "CurrentUsers (EditTextToRender): \"0\"", "DroneLimit (EditTextToRender): \"7\"",
                    "Power (EditTextToRender): \"Power station available\"", "Transmitter (EditTextToRender): \"Transmitter unavailable\"", "WeldingPlatform (EditTextToRender): \"Welding Platform available\"",
                    "EventType (EditTextToRender): \"Official\"", "Subscription (EditTextToRender): \"Subscription to an association required\"", "Description (EditTextToRender): \"Night race\"",
                    "pin 0: Duomo Flyers @ 45.4641,9.1919" })
                    Assert.Contains(field, screen);
                Assert.Matches(@"ProfileImage \(CircularProfileImageToRender\): uri http://events-api\.example/files/\w+\.png", screen);
                // No pdf was given, so the official page shows no PdfButton.
                Assert.DoesNotContain("PdfButton", screen);

                screen = phone.Do("back", "back", "row EventList 1", "tap InfoButton");
                Assert.Contains("== NavigationPage > SingleEventViewNonPremium ==", screen);
                foreach (string field in new[] { "ClubName (EditTextToRender): \"Roma FPV\"", "Address (EditTextToRender): \"" + Roma + "\"", "Begin (EditTextToRender): \"" + Day(3) + " 10:00\"",
                    "End (EditTextToRender): \"" + Day(3) + " 18:00\"", "CurrentUsers (EditTextToRender): \"0\"", "pin 0: Roma FPV @ 41.9009,12.4797" })
                    Assert.Contains(field, screen);
                // The unofficial page hides the user limit even though the event was given one.
                Assert.DoesNotContain("UserLimit", screen);
            }
        }

        [Fact]
        public void ShareNavigatorAndPdfAreHandedToThePhone()
        {
            using (var phone = new TestPhone())
            {
                Setup(phone, new[] { "Duomo Flyers", Duomo, "2", "official=1", "pdf=rules.pdf" });
                // The pdf's server address is read through event/get over a wide date range so the
                // single event is results.events[0]; the later tap must open exactly that address.
                string pdf = (string)phone.Api("event/get", "auth=" + phone.Token("anna@x.example", "Passw0rd1"), "begin=2000-01-01 00:00:00", "end=2100-01-01 00:00:00", "coordinate=NaN,NaN")["results"]["events"][0]["pdf"];
                Assert.EndsWith(".pdf", pdf);
                LogInAnna(phone);
                phone.Do("row EventList 0");
                // opNav opens a geo URI built from the event's coordinates.
                Assert.Contains("[open] geo:0,0?q=45.4641 9.1919", phone.Do("tap opNav"));
                string screen = phone.Do("tap ShareButton");
                Assert.Contains("[share] Share Event: ", screen);
                // The shared text names the club and address and carries an http link.
                Assert.Contains("Duomo Flyers event held in: " + Duomo + " http://", screen);
                Assert.Contains("[open] " + pdf, phone.Do("tap InfoButton", "tap PdfButton"));
            }
        }

        [Fact]
        public void PeopleTabShowsOnePinPerAddressWithItsUserCount()
        {
            using (var phone = new TestPhone())
            {
                phone.User("anna@x.example");
                phone.User("bob@x.example");
                phone.User("carl@x.example", address: "Via del Corso 100,Roma,Italia");
                // After login the first screen is the People map.
                string screen = phone.LogIn("anna@x.example", "Passw0rd1");
                Assert.Contains("PeopleMap ==", screen);
                Assert.Contains("Map: Street, 3 pins", screen);
                // Pins group users by coordinates: Anna and Bob, given no address, share one pin
                // counted as "2 Users", and a count of one reads "User".
                Assert.Contains(": 2 Users @ 45.4668,9.1905", screen);
                Assert.Contains(": 1 User @ 41.9009,12.4797", screen);
                Assert.Contains(": 1 User @ 44.4938,11.3426", screen);
            }
        }

        [Fact]
        public void PeopleAndEventsKeepTheirPlacesOnAPhoneWithADecimalPoint()
        {
            // An en-US phone writes decimals with a point; the same coordinates as on the default
            // phone must still appear on both maps.
            using (var phone = new TestPhone(locale: "en-US"))
            {
                Setup(phone, new[] { "Duomo Flyers", Duomo, "2" });
                string screen = phone.LogIn("anna@x.example", "Passw0rd1");
                Assert.Contains(": 2 Users @ 45.4668,9.1905", screen);
                Assert.Contains("pin 0: 0 @ 45.4641,9.1919 (" + Duomo + ")", phone.Do("tab 1"));
            }
        }
    }
}
