/*
 * Logs a user in against the events server, either with a stored auth token or with email and
 * password, and exposes the returned profile on public properties. Each public Login overload
 * stores its arguments in fields, then a private method posts them as a form-encoded body to the
 * same login endpoint and hands the raw text to AnalizeResponse. Any exception during the request
 * or the read leaves ResultContent empty, which AnalizeResponse turns into false. On an OK status
 * the token and profile properties are filled; otherwise ErrorsList maps each error key in results
 * to its description.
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
    class LoginConnection
    {
        const string SERVER = "https://events-server.example";

        string email;
        string password;

        public string ResultContent { get; set; }
        public string Auth { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Rank { get; set; }
        public string Description { get; set; }
        public string Uuid { get; set; }
        public Dictionary<string,string> ErrorsList { get; set; }
        /// <summary>
        /// Token for the token-based login; Login(string) sets it before AuthConnect reads it.
        /// </summary>
        string auth;

        public async Task<bool> Login(string auth)
        {
            this.auth = auth;
            return await AuthConnect();
        }

        async Task<bool> AuthConnect()
        {
            var uri = SERVER + "/api/v1/user/login";
            // The token is URL-encoded so characters such as + or & inside it do not break the
            // form body.
            var content = "auth=" + WebUtility.UrlEncode(auth);

            HttpClient httpClient = new HttpClient();
            // The request is started here, outside the try, so only awaiting it and reading the
            // body fall under the catch.
            var httpResponseMessage = httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, @"application/x-www-form-urlencoded"));
            try
            {
                var response = await httpResponseMessage;
                ResultContent = response.Content.ReadAsStringAsync().Result;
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

        public async Task<bool> Login(string email, string password)
        {
            this.email = email;
            this.password = password;
            return await Connect();

        }

        async Task<bool> Connect()
        {
            var uri = SERVER + "/api/v1/user/login";
            // Both values are URL-encoded; a + in the email would otherwise be read as a space by
            // the form decoder.
            var content = "email=" + WebUtility.UrlEncode(email) + "&password=" + WebUtility.UrlEncode(password);

            HttpClient httpClient = new HttpClient();
            try
            {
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
            // An empty body means the request failed; the method returns false and leaves
            // ErrorsList and the profile properties as they were.
            if (resultContent != "")
            {
                // Contains rather than equality, so any status text holding OK counts as success.
                if (((string)JObject.Parse(resultContent).Property("status").Value).Contains("OK"))
                {
                    // results holds two objects: user_data with the profile and authentication
                    // with the session token.
                    var userDetails = JObject.Parse(JObject.Parse(resultContent).Property("results").Value.ToString()).Property("user_data").Value.ToString();
                    var userAuth = JObject.Parse(JObject.Parse(resultContent).Property("results").Value.ToString()).Property("authentication").Value.ToString();

                    Auth = JObject.Parse(userAuth).Property("auth").Value.ToString();
                    Name = JObject.Parse(userDetails).Property("name").Value.ToString();
                    Surname = JObject.Parse(userDetails).Property("surname").Value.ToString();
                    Email = JObject.Parse(userDetails).Property("email").Value.ToString();
                    Address = JObject.Parse(userDetails).Property("address").Value.ToString();
                    Phone = JObject.Parse(userDetails).Property("phone").Value.ToString();
                    Rank = JObject.Parse(userDetails).Property("rank").Value.ToString();
                    // Phone is overwritten with the URL-decoded prefix placed in front of the
                    // number read above; for prefix "%2B44" and phone "1234" it becomes "+441234".
                    Phone = WebUtility.UrlDecode(JObject.Parse(userDetails).Property("prefix").Value.ToString()) + Phone;
                    Uuid = WebUtility.UrlDecode(JObject.Parse(userDetails).Property("uuid").Value.ToString());

                    return true;
                }
                else {
                    ErrorsList = new Dictionary<String, String>();
                    var eventResults = JObject.Parse(resultContent).Property("results").Value;
                    // firstProperty walks the results properties in step with the results list:
                    // the name comes from results[i], the description from the value object of
                    // firstProperty. For results {"email":{"description":"taken"}} the entry is
                    // email -> taken.
                    var firstProperty = eventResults.First;
                    List<JProperty> results = JObject.Parse(eventResults.ToString()).Properties().ToList();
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
