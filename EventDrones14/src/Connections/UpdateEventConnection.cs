/*
 * Sends an edited meetup to the server's edit endpoint and turns the JSON reply into a success
 * flag plus per-field error messages. UpdateEvent copies every argument into private fields and
 * then calls ConnectPremium, which reads those fields to build a multipart/form-data POST. Connect
 * builds the same text fields as a URL-encoded body instead. Both store the raw reply in
 * ResultContent and pass it to AnalizeResponse, so ErrorsList is meaningful only after a false
 * result. Each instance holds the state of its latest call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace EventDrones1._4.Connections
{
    class UpdateEventConnection
    {
        private string auth;
        private string eventAuth;
        private string email;
        private DateTime begin;
        private DateTime end;
        private string address;
        private int userLimit;
        private int droneLimit;
        private int power;
        private int transmitter;
        private int weldingPlatform;
        private int official;
        private int subscription;
        private string clubName;
        private string description;
        private FileData pdf;
        private ImageSource image;
        /// <summary>
        /// Raw reply body, or an empty string when reading it threw; AnalizeResponse treats empty
        /// as failure.
        /// </summary>
        public string ResultContent { get; set; }
        /// <summary>
        /// Maps field name to error description. It is rebuilt only when the status lacks OK, so
        /// after a success it still holds whatever an earlier call left.
        /// </summary>
        public Dictionary<string, string> ErrorsList { get; set; }
        public Dictionary<string, string> Address { get; set; }

        /// <summary>
        /// Returns true only when the reply's status contains OK. pdf and image may be null and are
        /// then left out of the upload; a null clubName or description is sent as an empty field.
        /// </summary>
        public async Task<bool> UpdateEvent(string auth, string eventAuth, string email, DateTime begin, DateTime end, string address, int userLimit, int droneLimit, int power, int transmitter, int weldingPlatform, int official, int subscription, string clubName, string description, FileData pdf, ImageSource image)
        {
            this.auth = auth;
            this.eventAuth = eventAuth;
            this.email = email;
            this.begin = begin;
            this.end = end;
            this.address = address;
            this.userLimit = userLimit;
            this.droneLimit = droneLimit;
            this.power = power;
            this.transmitter = transmitter;
            this.weldingPlatform = weldingPlatform;
            this.official = official;
            this.subscription = subscription;
            this.clubName = clubName;
            this.description = description;
            this.pdf = pdf;
            this.image = image;
            return await ConnectPremium();
        }

        /// <summary>
        /// Posts only the text fields as an application/x-www-form-urlencoded string, without the
        /// PDF or image, and waits synchronously on the result.
        /// </summary>
        private async Task<bool> Connect()
        {
            // String link with the path
            String url = "https://api.example" + "/api/v1/event/edit";

            // We add al the fields into a string for the connection
            var thingsToSend = "auth=" + auth
                + "&event_auth=" + eventAuth
                + "&email=" + email
                + "&begin=" + begin.ToString("yyyy-MM-dd HH:mm:ss")
                + "&end=" + end.ToString("yyyy-MM-dd HH:mm:ss")
                + "&address=" + address
                + "&user_limit=" + userLimit
                + "&drone_limit=" + droneLimit
                + "&power=" + power
                + "&transmitter=" + transmitter
                + "&welding_platform=" + weldingPlatform
                + "&official=" + official
                + "&subscription=" + subscription
                + "&club_name=" + clubName
                + "&description=" + description;
            
            {
                HttpClient httpClient = new HttpClient();
                var task = httpClient.PostAsync(url, new StringContent(thingsToSend, Encoding.UTF8, "application/x-www-form-urlencoded"));

                try
                {
                    // Any failure of the POST or of reading the body surfaces here through Result,
                    // leaving ResultContent empty so the call returns false.
                    ResultContent = task.Result.Content.ReadAsStringAsync().Result;
                }
                catch (Exception)
                {
                    ResultContent = "";
                }
            }
            return AnalizeResponse(ResultContent);
        }

        /// <summary>
        /// Writes the multipart body by hand in a fixed order: text fields, then the optional PDF
        /// and JPEG parts, then the closing boundary. Everything must be written before
        /// GetResponseAsync, because that call sends the request.
        /// </summary>
        private async Task<bool> ConnectPremium()
        {
            // We create the URL and the request
            string url = "https://api.example" + "/api/v1/event/edit";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";

            // Add the boundary and content type.
            var boundary = CreateFormDataBoundary();
            // This header and every part written below must use the same boundary string, or the
            // server cannot split the body.
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            // Write the request.
            using (var requestStream = await request.GetRequestStreamAsync())
            {
                // We add al the fields into a Dictionary for the connection
                var formDataFields = new Dictionary<string, string>();
                formDataFields.Add("auth", auth);
                formDataFields.Add("event_auth", eventAuth);
                formDataFields.Add("email", email);
                // Dates go out as 24-hour text with no time zone; 2 PM and 5 minutes becomes
                // 14:05:00.
                formDataFields.Add("begin", begin.ToString("yyyy-MM-dd HH:mm:ss"));
                formDataFields.Add("end", end.ToString("yyyy-MM-dd HH:mm:ss"));
                formDataFields.Add("address", address);
                formDataFields.Add("user_limit", userLimit.ToString());
                formDataFields.Add("drone_limit", droneLimit.ToString());
                formDataFields.Add("power", power.ToString());
                formDataFields.Add("transmitter", transmitter.ToString());
                formDataFields.Add("welding_platform", weldingPlatform.ToString());
                formDataFields.Add("official", official.ToString());
                formDataFields.Add("subscription", subscription.ToString());
                // Nulls become empty strings so both fields are always present.
                formDataFields.Add("club_name", clubName == null ? "" : clubName);
                formDataFields.Add("description", description == null ? "" : description);

                formDataFields.WriteMultipartFormData(requestStream, boundary);

                // The last argument is the form field name the server reads: pdf here, image
                // below.
                if (pdf != null)
                   pdf.WriteMultipartFormData(requestStream, boundary, "application/pdf", "pdf");

                if (image != null)
                {
                    image.WriteMultipartFormData(requestStream, boundary, "image/jpeg", "image");
                }

                // The closing delimiter must come last; with boundary X it reads --X--.
                var footer = Encoding.UTF8.GetBytes("--" + boundary + "--");
                requestStream.Write(footer, 0, footer.Length);
            }

            // No answer, or a non-success HTTP status, makes GetResponseAsync throw: ResultContent
            // becomes empty and the call returns false, as when reading the body fails.
            WebResponse response;
            try
            {
                response = await request.GetResponseAsync();
            }
            catch (WebException)
            {
                ResultContent = "";
                return AnalizeResponse(ResultContent);
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                try
                {
                    ResultContent = await reader.ReadToEndAsync();

                }
                catch (Exception)
                {
                    ResultContent = "";
                }
            }
            return AnalizeResponse(ResultContent);
        }

        /// <summary>
        /// Expects an object with a status string and, on failure, a results object whose
        /// properties are field names, each holding an object with a description. Example:
        /// {"status":"NO","results":{"email":{"description":"Taken"}}} returns false and sets
        /// ErrorsList["email"] to "Taken".
        /// </summary>
        private bool AnalizeResponse(string resultContent)
        {
            string status;
            if (resultContent != "")
            {
                status = JObject.Parse(resultContent).Property("status").Value.ToString();
                // Uses Contains, not equality, so any status text that includes OK counts as
                // success.
                if (status.Contains("OK"))
                {
                    return true;
                }
                else
                {
                    ErrorsList = new Dictionary<string, string>();
                    // We take the value of errors
                    var json = JObject.Parse(resultContent).Property("results").Value;

                    // jtErrors steps through the same properties in the same order as JPErrors, so
                    // index i and jtErrors always refer to the same field.
                    JToken jtErrors = json.First;
                    List<JProperty> JPErrors = JObject.Parse(json.ToString()).Properties().ToList();

                    // Count of results is its number of properties.
                    for (var i = 0; i < json.Count(); i++)
                    {
                        // We insert in the errors list
                        ErrorsList.Add(JPErrors[i].Name, JObject.Parse(jtErrors.First.ToString()).Property("description").Value.ToString());
                        jtErrors = jtErrors.Next;
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the current ticks in hex to a run of dashes. For example, ticks 255 give the dashes
        /// followed by ff.
        /// </summary>
        private static string CreateFormDataBoundary()
        {
            return "---------------------------" + DateTime.Now.Ticks.ToString("x");
        }
    }
}
