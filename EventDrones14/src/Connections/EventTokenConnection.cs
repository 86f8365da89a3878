using System;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EventDrones1._4.Connections
    {
    /// <summary>
    /// Connection with the SERVER to get the event auth. When an event is created we have to generate an id we have to send to the people we want to attend
    /// the event. Id is auth one user can create more than one event, and one event can be created by more than one user (administrator)
    /// </summary>
    class EventTokenConnection
        {

      /// <summary>
      /// PROPERTY
      /// Result of the message SERVER connection
      /// </summary>
      public string ResultContent { get; set; }

    /// <summary>
    /// PROPERTY
    /// The second authentification to be used when an user register to an event
    /// </summary>
    public string EventAuth { get; set; }


    private string auth;
    private string eventId;



    /// <summary>
    /// Method that performs the client server connection and analize the result
    /// </summary>
    /// <param name="auth"></param>
    /// <param name="eventId"></param>
    /// <returns></returns>
    public async Task<bool> RetrieveEventToken(string auth, string eventId)
      {
      this.auth = auth;
      this.eventId = eventId;
      return await Connect();
      }


    /// <summary>
    /// Method to connect to the SERVER
    /// </summary>
    /// <returns></returns>
    private async Task<bool>Connect()
      {
      string uri = "https://events-api.example" + "/api/v1/event/token/renew";
      string content = "auth=" + auth + "&event_id=" + eventId;
      var httpClient = new System.Net.Http.HttpClient();
      var result = httpClient.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded"));
      try
			{
       ResultContent = await (await result).Content.ReadAsStringAsync();
			}
      catch(Exception e)
        {
        ResultContent = "";
        }
      finally
        {
        httpClient.Dispose();
        }

      return AnalizeResponse(ResultContent);
      }


    /// <summary>
    /// Method to analize the response from the SERVER
    /// </summary>
    /// <param name="resultContent"></param>
    /// <returns></returns>
    private bool AnalizeResponse(string resultContent)
      {
      if (resultContent != "")
        {
        JObject obj = JObject.Parse(resultContent);
        if (((string)obj.Property("status").Value).Contains("OK"))
          {
          // CORRECT MESSAGE
          JToken items = JObject.Parse(obj.Property("results").Value.ToString()).Property("event_auth").Value;
          EventAuth = JObject.Parse(items.ToString()).Property("auth").Value.ToString();

          return true;
          }
        else
          {
          return false;
          }
        }

      return false;
      }


      }
    }
