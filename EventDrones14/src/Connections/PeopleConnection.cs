/*
 * Fetches the admin user list from the events server and turns each user's address and coordinates
 * into a Person for map display. RetrievePeople posts the auth token as a form body;
 * AnalizeResponse then fills peoplePosition on an OK status or ErrorList otherwise, returning true
 * only in the first case. A failed request yields an empty body, which becomes a single
 * connection-error entry.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Linq;


namespace EventDrones1._4.Connections
{
    /// <summary>
    /// Pairs a user's address text with a Xamarin.Forms.Maps Position built from the server's
    /// latitude and longitude.
    /// </summary>
    public class Person
    {
        public String address { get; set; }
        public Position position { get; set; }
    }

    public class PeopleConnection
    {
        const string SERVER = "https://events-server.example";

        public Dictionary<string,string> ErrorList;
        public List<Person> peoplePosition;
        string uri = SERVER + "/api/v1/admin/user/list";

        public async Task<bool> RetrievePeople(string auth) {
            return await Connect(auth);
        }

        async Task<bool> Connect(string auth)
        {
            var content = "auth=" + WebUtility.UrlEncode(auth);
            string resultContent;
            try
            {
                // The using block disposes the client even when the post or the read throws; the
                // catch then maps any exception to an empty body.
                using (var httpClient = new HttpClient())
                {
                    var httpResponseMessage = await httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded"));
                    resultContent = await httpResponseMessage.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                resultContent = "";
            }

            return AnalizeResponse(resultContent);
        }

        bool AnalizeResponse(string responseMessage)
        {
            if (responseMessage != "")
            {
                JObject json = JObject.Parse(responseMessage);

                if (json.Property("status").Value.ToString().Equals("OK"))
                {
                    // results is read as a property whose first child is its value object, and
                    // user_list is the array inside that object.
                    JArray jsonArray = (JArray)(json.Property("results")).First.SelectToken("user_list");
                    peoplePosition = new List<Person>();
                    foreach (JToken j in jsonArray.ToList<JToken>())
                    {
                        Person p = new Person();
                        p.address = ((JValue)j.SelectToken("address")).Value.ToString();
                        // Invariant culture makes a value such as "45.5" parse the same on devices
                        // whose locale uses a comma decimal separator.
                        p.position = new Position( Convert.ToDouble(((JValue)j.SelectToken("latitude")).Value, CultureInfo.InvariantCulture),Convert.ToDouble(((JValue)j.SelectToken("longitude")).Value, CultureInfo.InvariantCulture));
                        peoplePosition.Add(p);
                    }

                    return true;
                }
                else
                {
                    ErrorList = new Dictionary<string, string>();
                    foreach (JToken j in ((JObject)json.Property("results").Value).Values().ToList())
                    {
                        // The code becomes the key with underscores as spaces in upper case, so
                        // invalid_auth turns into INVALID AUTH; two entries with the same code
                        // would make Add throw.
                        ErrorList.Add(j.SelectToken("code").ToString().Replace("_", " ").ToUpper(), j.SelectToken("description").ToString());
                    }

                    return false;
                }
            }
            ErrorList = new Dictionary<string, string>() { { "Connection Error", "Please check your internet connection and try again" } };
            return false;
        }


    }
}
