/*
 * Sends a sign-up request to the events server as a URL-encoded form POST and turns the JSON reply
 * into results the caller reads afterwards. Registration stores the seven fields, Connect builds
 * the body and posts it, and AnalizeResponse parses the reply. When the status contains "OK",
 * AnalizeResponse fills Address with the formatted address and coordinates and returns true; on
 * any other status it fills ErrorsList with one description per key under results and returns
 * false. A failed request leaves ResultContent empty and returns false without touching either
 * dictionary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EventDrones1._4.Connections
{
    class RegistrationConnection
    {
        const string SERVER = "https://events-server.example";

        string email, password, name, surname, address, phone, prefix;

        public string ResultContent { get; set; }
        public Dictionary<string, string> ErrorsList { get; set; }
        public Dictionary<string, string> Address { get; set; }

        /// <summary>
        /// The prefix is URL-encoded here, once, so Connect appends it as it is; the other fields
        /// stay raw until Connect encodes them.
        /// </summary>
        public async Task<bool> Registration(string email, string password, string name, string surname, string address, string phone, string _prefix)
        {
            this.name = name;
            this.surname = surname;
            this.email = email;
            this.password = password;
            this.address = address;
            this.phone = phone;
            this.prefix = WebUtility.UrlEncode(_prefix);
            return await Connect();
        }

        async Task<bool> Connect()
        {
            var uri = SERVER + "/api/v1/user/signup";
            // WebUtility.UrlEncode turns spaces into '+' and escapes '&' and '=', so a name "Ann
            // Lee" is sent as "name=Ann+Lee" and no value can split the form.
            var content = "name=" + WebUtility.UrlEncode(name) + "&surname=" + WebUtility.UrlEncode(surname) +
                "&email=" + WebUtility.UrlEncode(email) + "&password=" + WebUtility.UrlEncode(password) +
                "&address=" + WebUtility.UrlEncode(address) + "&phone=" + WebUtility.UrlEncode(phone) + "&prefix=" + prefix;

            HttpClient httpClient = new HttpClient();
            try
            {
                var httpResponseMessage = await httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, @"application/x-www-form-urlencoded"));
                // A non-success HTTP status does not throw here: its body is still read and passed
                // on to AnalizeResponse.
                ResultContent = httpResponseMessage.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
                // Any exception while posting or reading lands here, and the empty string makes
                // AnalizeResponse return false.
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
                // Address is replaced on every non-empty reply, so after a failed status it is
                // left empty instead of holding an earlier result.
                Address = new Dictionary<string, string>();

                if (((string)JObject.Parse(resultContent).Property("status").Value).Contains("OK"))
                {
                    // results.address is itself an object; its formatted_address, latitude and
                    // longitude become the three entries.
                    var address = JObject.Parse(JObject.Parse(resultContent).Property("results").Value.ToString()).Property("address").Value.ToString();
                    Address.Add("Address", JObject.Parse(address).Property("formatted_address").Value.ToString());
                    Address.Add("Latitude", JObject.Parse(address).Property("latitude").Value.ToString());
                    Address.Add("Longitude", JObject.Parse(address).Property("longitude").Value.ToString());
                    return true;
                }
                else
                {
                    ErrorsList = new Dictionary<String, String>();
                    var eventResults = JObject.Parse(resultContent).Property("results").Value;
                    var firstProperty = eventResults.First;
                    List<JProperty> results = JObject.Parse(eventResults.ToString()).Properties().ToList();
                    // The loop walks the properties of results in order: results[i] gives the key,
                    // and firstProperty, moved on with Next, gives the matching value, whose
                    // description becomes the entry. For example, results {"email":
                    // {"description": "taken"}} yields ErrorsList["email"] = "taken".
                    for (int i = 0; i < eventResults.Count(); i++)
                    {
                        ErrorsList.Add(results[i].Name, JObject.Parse(firstProperty.First.ToString()).Property("description").Value.ToString());
                        firstProperty = firstProperty.Next;
                    }
                    return false;
                }
            }

            return false;
        }
    }
}
