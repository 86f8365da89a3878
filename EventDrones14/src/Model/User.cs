/*
 * Static holders for the signed-in user's profile and the map's last viewed position, shared by
 * every page that reads them.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using EventDrones1._4.Page;

namespace EventDrones1._4.Model
{
    /*Quick class to save the current user info
     */
    public static class User
    {
        public static String Auth { get; set; }
        public static String Name { get; set; }
        public static String Surname { get; set; }
        public static String Email { get; set; }
        public static String Password { get; set; }
        public static String Address { get; set; }
        public static String Phone { get; set; }
        public static String Rank { get; set; }
        public static String UUID { get; set; }

        /// <summary>
        /// Despite the name, the result is a URL-encoded form body such as
        /// "name=Ann&amp;surname=Lee&amp;...". It leaves out Auth, Rank and UUID.
        /// </summary>
        public static string GetJsonInfo()
        {
            return "name="+WebUtility.UrlEncode(Name)+"&surname="+WebUtility.UrlEncode(Surname)+"&email="+WebUtility.UrlEncode(Email)+"&password="+WebUtility.UrlEncode(Password)+"&address="+WebUtility.UrlEncode(Address)+"&phone="+WebUtility.UrlEncode(Phone);
        }
    }

    public static class MapLastLocation
    {
        public static Position lastPosition { get; set; }

    }
}
