/*
 * Queries the events server for events in a time window around a coordinate and builds Event
 * objects from the reply. GetScheduleEvent copies every filter into fields, and Connect reads them
 * to build a form body, posts it, and passes the raw text to AnalizeResponse. An OK reply that
 * mentions events fills Events and returns true; an OK reply without it sets a single "No event
 * found" error; any other status maps each error key in results to its description. A failed
 * request gives an empty body and false.
 */
using EventDrones1._4.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EventDrones1._4.Connections
{
    class ScheduleEventsConnection
    {
        const string SERVER = "https://events-server.example";

        string auth;
        DateTime begin;
        DateTime end;
        /// <summary>
        /// maxDistance and ownedOnly are sent as plain integers with no extra formatting.
        /// </summary>
        int maxDistance;
        int ownedOnly;
        double latitude;
        double longitude;
        public string ResultContent { get; set; }
        public Dictionary<string, string> ErrorsList { get; private set; }
        public List<Event> Events { get; set; }

        public async Task<bool> GetScheduleEvent(string auth, DateTime begin, DateTime end, int maxDistance, int ownedOnly,double lat, double lon)
        {
            this.auth = auth;
            this.begin = begin;
            this.end = end;
            this.maxDistance = maxDistance;
            this.ownedOnly = ownedOnly;
            this.latitude = lat;
            this.longitude = lon;

            return await Connect();
        }

        async Task<bool> Connect()
        {
            var uri = SERVER + "/api/v1/event/get";
            // Dates are sent as yyyy-MM-dd HH:mm:ss and URL-encoded, so the space becomes + and
            // each colon %3A. Coordinates use the device culture's ToString, and Replace swaps a
            // comma decimal separator for a dot, so 45,5 and 9,2 are sent as coordinate=45.5,9.2.
            var content = "auth=" + WebUtility.UrlEncode(auth) + "&begin=" + WebUtility.UrlEncode(begin.ToString("yyyy-MM-dd HH:mm:ss")) + "&end=" + WebUtility.UrlEncode(end.ToString("yyyy-MM-dd HH:mm:ss")) +
                "&max_distance=" + maxDistance + "&owned_only=" + ownedOnly+"&coordinate="+latitude.ToString().Replace(",",".")+","+longitude.ToString().Replace(",",".");

            HttpClient httpClient = new HttpClient();
            try
            {
                // Any exception from the post or the read is caught below and leaves ResultContent
                // empty.
                var httpResponseMessage = await httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, @"application/x-www-form-urlencoded"));
                ResultContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                ResultContent = "";
            }
            finally
            {
                httpClient.Dispose();
            }

            return AnalizeResponse(ResultContent);
        }

        bool AnalizeResponse(string resultContent)
        {
            if (resultContent != "")
            {
                if (((string)JObject.Parse(resultContent).Property("status").Value).Contains("OK"))
                {
                    // This check searches the whole serialized reply for the text events, so it
                    // matches the word anywhere, not only as the events key under results.
                    if (JObject.Parse(resultContent).ToString().Contains("events"))
                    {
                        Events = new List<Event>();
                        var eventResults = JObject.Parse(resultContent).Property("results").Value;
                        // Each element of results.events is one event object; every field below is
                        // read by name, and a missing name makes Property return null so the
                        // following Value read throws.
                        foreach (var eventDetails in JObject.Parse(eventResults.ToString()).Property("events").Value.Values<JToken>().ToList())
                        {
                            string event_id = JObject.Parse(eventDetails.ToString()).Property("event_id").Value.ToString();
                            // Dates go through Convert.ToDateTime, which parses with the device's
                            // current culture, while the coordinates below use invariant culture.
                            DateTime begin = Convert.ToDateTime(JObject.Parse(eventDetails.ToString()).Property("begin").Value.ToString());
                            DateTime end = Convert.ToDateTime(JObject.Parse(eventDetails.ToString()).Property("end").Value.ToString());
                            string place = JObject.Parse(eventDetails.ToString()).Property("address").Value.ToString();
                            double latitude = Convert.ToDouble(JObject.Parse(eventDetails.ToString()).Property("latitude").Value, CultureInfo.InvariantCulture);
                            double longitude = Convert.ToDouble(JObject.Parse(eventDetails.ToString()).Property("longitude").Value, CultureInfo.InvariantCulture);
                            // The flag and limit fields arrive as numeric text and are parsed with
                            // Convert.ToInt32, which throws on non-numeric text.
                            int official = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("official").Value.ToString());
                            string club_name = JObject.Parse(eventDetails.ToString()).Property("club_name").Value.ToString();
                            int user_limit = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("user_limit").Value.ToString());
                            int drone_limit = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("drone_limit").Value.ToString());
                            int subscription = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("subscription").Value.ToString());
                            int transmitter = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("transmitter").Value.ToString());
                            int power = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("power").Value.ToString());
                            int welding_platform = Convert.ToInt32(JObject.Parse(eventDetails.ToString()).Property("welding_platform").Value.ToString());
                            string distance = JObject.Parse(eventDetails.ToString()).Property("distance_from_home").Value.ToString();
                            string description = JObject.Parse(eventDetails.ToString()).Property("description").Value.ToString();
                            string email = JObject.Parse(eventDetails.ToString()).Property("email").Value.ToString();
                            string pdf = JObject.Parse(eventDetails.ToString()).Property("pdf").Value.ToString();
                            string image = JObject.Parse(eventDetails.ToString()).Property("image").Value.ToString();
                            // Convert.ToBoolean accepts True or False text in any case, which is
                            // how a JSON boolean prints through ToString.
                            Boolean subscribedToEvent = Convert.ToBoolean(JObject.Parse(eventDetails.ToString()).Property("subscribed_to_event").Value.ToString());
                            // Arguments are positional, so their order has to match the Event
                            // constructor's parameter order.
                            this.Events.Add(new Event(event_id, begin, end, place, latitude, longitude, official, club_name, user_limit, drone_limit, subscription, transmitter, power, welding_platform,distance, description, email, pdf, image,subscribedToEvent));
                        }
                        return true;
                    }
                    else
                    {
                        ErrorsList = new Dictionary<String, String>();
                        // An OK reply with no events is still reported as false, with this single
                        // entry for the caller to show.
                        ErrorsList.Add("event", "No event found");
                        return false;
                    }
                }
                else
                {
                    ErrorsList = new Dictionary<String, String>();
                    var eventResults = JObject.Parse(resultContent).Property("results").Value;
                    var firstProperty = eventResults.First;
                    List<JProperty> results = JObject.Parse(eventResults.ToString()).Properties().ToList();
                    // Same pairing as in the login and remove classes: results[i].Name gives the
                    // key and the i-th property's value object gives the description.
                    for (int i = 0; i < eventResults.Count(); i++)
                    {
                        ErrorsList.Add(results[i].Name, JObject.Parse(firstProperty.First.ToString()).Property("description").Value.ToString());
                        firstProperty = firstProperty.Next;
                    }
                    return false;
                }
            }

            // Reached only for an empty body; ErrorsList is left as it was.
            return false;
        }
    }
}
