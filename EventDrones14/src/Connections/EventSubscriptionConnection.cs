using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using EventDrones1._4.Model;

namespace EventDrones1._4.Connections
  {
  public class EventSubscriptionConnection
    {
    /// <summary>
    /// Enum to know which mode is the connection in subscribe/unsubscribe
    /// </summary>
    public enum SubscriptionMode
      {
      SUBSCRIBE, UNSUBSCRIBE, GETSUBSCRIBERS
      }


    private string server;
    private Dictionary<SubscriptionMode, string> pages;


    /// <summary>
    /// PROPERTY
    /// Contains the list of errors returned by the server
    /// </summary>
    public Dictionary<string,string> ErrorList { get; private set; }

    /// <summary>
    /// PROPERTY
    /// List of subscribers to the event
    /// </summary>
    public List<string> Subscribers { get; set; }

    public string totalSubscribers { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public EventSubscriptionConnection()
      {
      server = "https://events-api.example";

      // To connect to subscribe/unsubscribe
      pages = new Dictionary<SubscriptionMode, string>
        {
          { SubscriptionMode.SUBSCRIBE, "/api/v1/event/subscribe" },
          { SubscriptionMode.UNSUBSCRIBE, "/api/v1/event/unsubscribe" },
          { SubscriptionMode.GETSUBSCRIBERS,"/api/v1/event/subscribers" }
        };
      }





    /// <summary>
    /// Method to subscribe to the event
    /// </summary>
    /// <param name="auth"></param>
    /// <param name="eventid"></param>
    /// <returns></returns>
    public async Task<bool> Subscribe(string auth, string eventid)
      {
      return await Connect(auth, eventid, SubscriptionMode.SUBSCRIBE);
      }


    /// <summary>
    /// Method to unsubscribe from the event
    /// </summary>
    /// <param name="auth"></param>
    /// <param name="eventid"></param>
    /// <returns></returns>
    public async Task<bool> UnSubscribe(string auth, string eventid)
      {
      return await Connect(auth, eventid, SubscriptionMode.UNSUBSCRIBE);
      }


    /// <summary>
    /// Method to read the subscribers of the event
    /// </summary>
    /// <param name="auth"></param>
    /// <param name="eventid"></param>
    /// <returns></returns>
    public async Task<bool> GetSubscribers(string auth, string eventid)
      {
      return await Connect(auth, eventid, SubscriptionMode.GETSUBSCRIBERS);
      }

    /// <summary>
    /// Method to connect to the server
    /// </summary>
    /// <param name="auth"></param>
    /// <returns></returns>
    public async Task<bool> Connect(string auth, string eventid, SubscriptionMode mode)
      {
      string text = "auth=" + auth + "&event_id=" + eventid;


      string resultContent;
      try
        {
        // Clien coonection and postion
        using (var httpClient = new HttpClient())
          {
          var requestResult = await httpClient.PostAsync(server + pages[mode], new StringContent(text, Encoding.UTF8, "application/x-www-form-urlencoded"));
          resultContent = await requestResult.Content.ReadAsStringAsync(); // In case connection fails lets controole this excepctio
          }
        }
      catch (Exception e)
        {
        resultContent = "";
        }

      return AnalizeResponse(resultContent, mode);
      }


    /// <summary>
    /// Method to analize the result
    /// </summary>
    /// <param name="resultContent"></param>
    private bool AnalizeResponse(string resultContent, SubscriptionMode mode)
      {
      if (resultContent != "")
        {
        JObject json = JObject.Parse(resultContent);

        if ((json.Property("status").Value).ToString().Equals("OK"))
          {
          // If there is a mode, that means that we have to read the list of subscribers
          if (mode.Equals(SubscriptionMode.GETSUBSCRIBERS))
            {
            JToken subscribers = json.Property("results").First.SelectToken("subscribers");
            totalSubscribers = (subscribers.SelectToken("total")).ToString();
            JArray users = (JArray)subscribers.SelectToken("users");
            Subscribers = new List<string>();
            foreach (JToken item in users)
              Subscribers.Add((item.SelectToken("name")).ToString() + " " + item.SelectToken("surname"));
            }


          // Todo en orden, no hay hafe para eventBoard
          return true;
          }
        else
          {
          // Reiniciamos la lista con errores y lo llenamos desde el archico obtenido
          ErrorList = new Dictionary<string, string>();
          //Get the list of every result in the results node
          foreach (JToken item in  json.Property("results").Value.Values().ToList())
            {
            ErrorList.Add((item.SelectToken("code")).ToString(), (item.SelectToken("description")).ToString());
            }

          return false;
          }
        }
      else
        {
        ErrorList = new Dictionary<string, string> { { "Connection error", "Could not connect to the server" } };
        return false;
        }
      }
    }
  }
