using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EventDrones1._4.Connections
    {
    public class AdminConnections
        {
        public enum AdminMode
            {
            UPGRADE_PREMIUM, BAN, ACTIVATE, DEACTIVATE, MAKE_ADMIN, DOWNGRADE_USER
            }


        /// <summary>
        /// PROPERTY
        /// Variable with the will atore the SERVER connection result
        /// </summary>
        public string ResultContent { get; set; }

        /// <summary>
        /// Variable that has the filed Mail Error, if it does not exist we have to create a new use rathe register with the new mail
        /// </summary>
        public bool MailError { get; set; }

        private string server = "https://events-api.example";
        private string page;
        private string auth;
        private string email;

        //Dictionary that will contain all pages we could call
        private Dictionary<AdminMode, string> pages = new Dictionary<AdminMode, string>();


        public AdminConnections()
            {
            //Populate the connection page dictionary
            pages.Add(AdminMode.MAKE_ADMIN, "/api/v1/admin/user/admin");
            pages.Add(AdminMode.UPGRADE_PREMIUM, "/api/v1/admin/user/premium");
            pages.Add(AdminMode.DOWNGRADE_USER, "/api/v1/admin/user/normal");
            pages.Add(AdminMode.BAN, "/api/v1/admin/user/ban");
            pages.Add(AdminMode.ACTIVATE, "/api/v1/admin/user/activate");
            pages.Add(AdminMode.DEACTIVATE, "/api/v1/admin/user/deactivate");

            }


        /// <summary>
        /// Method to connecto to the server in order to make the administrator functions
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="email"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public async Task<bool> AdminFunction(string auth, string email, AdminMode mode)
            {
            this.auth = auth;
            this.email = email;
            page = server + pages[mode];

            return await Connect();
            }


        private async Task<bool> Connect()
            {
            string content = "auth=" + auth;
            if (email != null)
              content += "&email=" + System.Net.WebUtility.UrlEncode(email);

            var client = new System.Net.Http.HttpClient();
            var p = client.PostAsync(page, new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded"));

            try
              {
              ResultContent = await (await p).Content.ReadAsStringAsync();
              }
            catch (Exception e)
              {
              ResultContent = "";
              }
            finally
              {
              client.Dispose();
              }



            return AnalizeResponse();
            }

        /// <summary>
        /// Method to analize the response
        /// </summary>
        public bool AnalizeResponse()
            {
            if (ResultContent != null && ResultContent != "")
              {
              // Avalizo la informaion recibida para determinar que paso
              JObject json = JObject.Parse(ResultContent);

              if ((json.Property("status").Value.ToString()).Contains("OK"))
                {
                MailError = false;
                return true;
                }
              else
                {
                MailError = true;
                return false;
                }
              }

            // Si no recibo nada de informacion es error tambien !!
            MailError = false;
            return false;
            }



        }
    }
