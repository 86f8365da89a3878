using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using EventDrones1._4.Model;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Net;

namespace EventDrones1._4.Connections
    {

    /// <summary>
    /// Class where we create event in the server
    /// </summary>
    class AddEventConnection
        {


      public string ResultContent { get; set; }
      public Dictionary<string, string> ErrorsList { get; set; }
      public Dictionary<string, string> Address { get; set; }



      private string auth;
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
      /// Method that we call in our program, where we build full http message and compare resulting json with server errors list
      /// </summary>
      /// <param name="auth"></param>
      /// <param name="email"></param>
      /// <param name="begin"></param>
      /// <param name="end"></param>
      /// <param name="address"></param>
      /// <param name="userLimit"></param>
      /// <param name="droneLimit"></param>
      /// <param name="power"></param>
      /// <param name="transmitter"></param>
      /// <param name="weldingPlatform"></param>
      /// <param name="official"></param>
      /// <param name="subscription"></param>
      /// <param name="clubName"></param>
      /// <param name="description"></param>
      /// <param name="pdf"></param>
      /// <param name="image"></param>
      /// <returns></returns>
      public async Task<bool> AddEvent(string auth, string email, DateTime begin, DateTime end, string address, int userLimit, int droneLimit, int power, int transmitter, int weldingPlatform, int official, int subscription,
                                                    string clubName, string description, FileData pdf, ImageSource image)
        {
        this.auth = auth;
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
      /// Method to send the event as an url-encoded message, without files, and analyze the resulting JSON
      /// </summary>
      /// <returns></returns>
      private async Task<bool> Connect()
        {

        string uri = "https://events-api.example" + "/api/v1/event/add";

        string content = "auth=" + auth + "&email=" + email +
                       "&begin=" + begin.ToString("yyyy-MM-dd HH:mm:ss") + "&end=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "&address=" + address +
                       "&user_limit=" + userLimit + "&drone_limit=" + droneLimit + "&power=" + power + "&transmitter=" + transmitter +
                       "&welding_platform=" + weldingPlatform + "&official=" + official + "&subscription=" + subscription + "&club_name=" + clubName +
                       "&description=" + description;

        var httpClient = new System.Net.Http.HttpClient();
        var result = httpClient.PostAsync(uri, new System.Net.Http.StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded"));

        try
          {
          ResultContent = result.Result.Content.ReadAsStringAsync().Result;
          }
        catch (Exception e)
          {
          ResultContent = "";
          }


        return AnalizeResponse(ResultContent);
        }


    private async Task<bool> ConnectPremium()
        {


        string uri = "https://events-api.example" + "/api/v1/event/add";


        ///We build full message
        var request = (HttpWebRequest)WebRequest.Create(uri);
        request.Method = "POST";
        var boundary = CreateFormDataBoundary();
        request.ContentType = "multipart/form-data; boundary=" + boundary;
        Stream postData = await request.GetRequestStreamAsync();


        // Write the form contents
        Dictionary<string, string> post = new Dictionary<string, string>();
        post.Add("auth", auth);
        post.Add("email", email);
        post.Add("begin", begin.ToString("yyyy-MM-dd HH:mm:ss"));
        post.Add("end", end.ToString("yyyy-MM-dd HH:mm:ss"));
        post.Add("address", address);
        post.Add("user_limit", userLimit.ToString());
        post.Add("drone_limit", droneLimit.ToString());
        post.Add("power", power.ToString());
        post.Add("transmitter", transmitter.ToString());
        post.Add("welding_platform", weldingPlatform.ToString());
        post.Add("official", official.ToString());
        post.Add("subscription", subscription.ToString());
        post.Add("club_name", clubName == null ? "" : clubName);
        post.Add("description", description == null ? "" : description);

        /// We write the message here
        post.WriteMultipartFormData(postData, boundary);


        /// Here we have to insert the two files, if they exist
        if (pdf != null)
          pdf.WriteMultipartFormData(postData, boundary, "application/pdf", "pdf");
        if (image != null)
          image.WriteMultipartFormData(postData, boundary, "image/jpeg", "image");

        var footer = Encoding.UTF8.GetBytes("--" + boundary + "--");
        postData.Write(footer, 0, footer.Length);
        postData.Dispose();


        WebResponse response;
        try
          {
          response = await request.GetResponseAsync();
          }
        catch (WebException e)
          {
          ResultContent = "";
          return AnalizeResponse(ResultContent);
          }
        using (response)
          {
          using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
            try
              {
              ResultContent = await reader.ReadToEndAsync();
              }
            catch (Exception e)
              {
              ResultContent = "";
              }
            }
          }

        return AnalizeResponse(ResultContent);
        }


    /// <summary>
    /// Method to analyze the response that comes from the SERVER and return the resulting STRING
    /// </summary>
    /// <param name="resultContent"></param>
    /// <returns></returns>
    private bool AnalizeResponse(string resultContent)
        {
        if (resultContent != "")
          {
          JObject obj = JObject.Parse(resultContent);

          if ((obj.Property("status").Value.ToString()).Contains("OK"))
            {
            return true;
            }
          else
            {
            // Crreate the error array list
            ErrorsList = new Dictionary<string, string>();

            // Retrieving the first line of the json array file
            JToken errorNodes = obj.Property("results").Value;
            JToken line = errorNodes.First;
            List<JProperty> results = JObject.Parse(errorNodes.ToString()).Properties().ToList(); // list with the properties of the elemento

            // We make the loop to read for each line the property : Name and code
            for (int n = 0; n < errorNodes.Count(); n++)
              {
              ErrorsList.Add(results[n].Name, JObject.Parse(line.First.ToString()).Property("description").Value.ToString());

              line = line.Next;
              }
            return false;
            }
          }

        return false;
        }


    /// <summary>
    /// Method to create the string with the code message
    /// </summary>
    /// <returns></returns>
    private static string CreateFormDataBoundary()
        {
        return "---------------------------" + DateTime.Now.Ticks.ToString("x");
        }


        }
    }
