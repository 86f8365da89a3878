/*
 * Asks the events server to remove one event, identified by its event token, on behalf of the
 * user's auth token. RemoveEvent stores both tokens in fields, Connect posts them as a form body
 * and keeps the raw reply in ResultContent, and AnalizeResponse returns true only for a status
 * containing OK.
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


namespace EventDrones1._4.Connections
{
    class RemoveEventConnection
    {
        const string SERVER = "https://events-server.example";

        string auth, eventAuth;

        public string ResultContent { get; set; }
        public Dictionary<string, string> ErrorsList { get; set; }
        public Dictionary<string, string> Address { get; set; }

        public async Task<bool> RemoveEvent(string auth, string eventAuth)
        {
            this.auth = auth;
            this.eventAuth = eventAuth;
            return await Connect();
        }

        async Task<bool> Connect()
        {
            var uri = SERVER + "/api/v1/event/remove";
            var content = "auth=" + WebUtility.UrlEncode(auth) + "&event_auth=" + WebUtility.UrlEncode(eventAuth);

            HttpClient httpClient = new HttpClient();
            // The post starts before the try, so only awaiting it and reading the body fall under
            // the catch that turns failures into an empty body.
            var httpResponseMessage = httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, @"application/x-www-form-urlencoded"));
            try
            {
                ResultContent = (await httpResponseMessage).Content.ReadAsStringAsync().Result;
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
            // An empty body returns false without creating ErrorsList, so on a fresh instance
            // callers find it null after a network failure.
            if (resultContent != "")
            {
                if (((string)JObject.Parse(resultContent).Property("status").Value).Contains("OK"))
                {
                    return true;
                }
                else
                {
                    ErrorsList = new Dictionary<String, String>();
                    var eventResults = JObject.Parse(resultContent).Property("results").Value;
                    var firstProperty = eventResults.First;
                    List<JProperty> results = JObject.Parse(eventResults.ToString()).Properties().ToList();
                    // Each error property name in results becomes a key, paired with the
                    // description inside that property's value object, both walked in the same
                    // order.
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
