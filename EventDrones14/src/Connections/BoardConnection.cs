using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using EventDrones1._4.Model;
using System.Net;
using System.Collections.ObjectModel;
using System.Linq;

namespace EventDrones1._4.Connections
    {
    public class BoardConnection
        {
        private enum ConnectionMode
            {
            WRITE, READ
            }


        /// <summary>
        /// Variables
        /// </summary>
        private string server;
        private Dictionary<ConnectionMode, string> pages;

        /// <summary>
        /// Properties
        /// </summary>
        public Dictionary<string, string> ErrorList;
        public ObservableCollection<Message> messagesList;
        public bool newMessages;


        /// <summary>
        /// Method called by the user to connect to the server
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="event_id"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> SendMessage(string auth, string event_id, string message)
            {
            return await Connect(auth, event_id, WebUtility.UrlEncode(message), ConnectionMode.WRITE);
            }

        public async Task<bool> LoadMessages(string auth, string event_id)
            {
            return await Connect(auth, event_id, null, ConnectionMode.READ);
            }


        /// <summary>
        /// Method to connect to the server
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="event_id"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> Connect(string auth, string event_id, string message, ConnectionMode mode)
            {
            string text;
            if (mode == ConnectionMode.WRITE)
              text = "auth=" + auth + "&event_id=" + event_id + "&title=UselessTitle&description=" + message;
            else
              text = "auth=" + auth + "&event_id=" + event_id; 



            string responseMessage;
            try
              {
              // Clien coonection and postion
              using (var httpClient = new HttpClient())
                {
                var requestResult = await httpClient.PostAsync(server + pages[mode], new StringContent(text, Encoding.UTF8, "application/x-www-form-urlencoded"));
                responseMessage = await requestResult.Content.ReadAsStringAsync(); // In case connection fails lets controole this excepctio
                }
              }
            catch
              {
              responseMessage = "";
              }

          return AnalizeResponse(responseMessage, mode);
          }



        /// <summary>
        /// Method to analize the result
        /// /// </summary>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        private bool AnalizeResponse(string responseMessage, ConnectionMode mode)
            {
            if (mode.Equals(ConnectionMode.WRITE))
              return AnalizeResponseSendMessage(responseMessage);
            else
              return AnalizeResponseReadMessage(responseMessage);
            }



        /// <summary>
        /// Method to analize the response file from the server
        /// </summary>
        /// <param name="responseMessage"></param>
        private bool AnalizeResponseSendMessage(string responseMessage)
            {
            if (responseMessage != "")
              {
              JObject json = JObject.Parse(responseMessage);

              if (((json.Property("status").Value.ToString()).Equals("OK")))
                {
                // Todo en orden, no hay hafe para eventBoard
                return true;
                }
              else
                {
                // Reiniciamos la lista con errores y lo llenamos desde el archico obtenido
                ErrorList = new Dictionary<string, string>();
                //Get the list of every result in the results node
                foreach (JToken item in json.Property("results").Value.Values().ToList())
                  {
                  ErrorList.Add((item.SelectToken("code")).ToString().Replace("_", " ").ToUpper(), (item.SelectToken("description")).ToString());
                  }

                return false;
                }
              }

          else
            {
            ErrorList = new Dictionary<string, string> { { "Connection Error", "Please check your internet connection and try again" } };
            return false;
            }
          }


    private bool AnalizeResponseReadMessage(string responseMessage)
      {
      if (responseMessage != "")
        {
        JObject json = JObject.Parse(responseMessage);

        if (((json.Property("status").Value.ToString()).Equals("OK")))
          {
          // Recogemos la lista de mensajes que ha recibido
          JArray auxList = (JArray)json.Property("results").First.SelectToken("event_board_read").SelectToken("board");

          ObservableCollection<Message> list = new ObservableCollection<Message>();
          newMessages = false;
          foreach (JToken item in auxList.ToList())
            {
            list.Add(new Message((item.SelectToken("msg_id")).ToString(), (item.SelectToken("event_id")).ToString(), (item.SelectToken("title")).ToString(),
                                                 (item.SelectToken("description")).ToString(), System.Convert.ToBoolean(System.Convert.ToInt32((item.SelectToken("visible")).ToString())),
                                                 (item.SelectToken("name")).ToString(), (item.SelectToken("surname")).ToString()));
            }

          if (messagesList != null)
            {
            if (list.Count != messagesList.Count)
              newMessages = true;
            }
          else if (list.Count > 0)
            newMessages = true;

          messagesList = list;
          return true;
          }
          else
            {
            // Reiniciamos la lista con errores y lo llenamos desde el archico obtenido
            ErrorList = new Dictionary<string, string>();
            //Get the list of every result in the results node
            foreach (JToken item in json.Property("results").Value.Values().ToList())
              {
              ErrorList.Add((item.SelectToken("code")).ToString().Replace("_", " ").ToUpper(), (item.SelectToken("description")).ToString());
              }

            return false;
            }
          }

      else
        {
        ErrorList = new Dictionary<string, string> { { "Connection error", "Please check your internet connection. Trying again automatically in a fiew sec." } };
        return false;
        }
      }



    /// <summary>
    /// Constructor
    /// </summary>
    public BoardConnection()
        {
        server = "https://events-api.example";

        // To connect to every page
        pages = new Dictionary<ConnectionMode, string>
          {
          { ConnectionMode.WRITE, "/api/v1/event/board/write" },
          { ConnectionMode.READ, "/api/v1/event/board/read" }
          };

        // To start new messages as True
        newMessages = true;
        }


        }
    }
