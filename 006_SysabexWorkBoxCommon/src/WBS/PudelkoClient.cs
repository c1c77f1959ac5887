/*
 * Calls the box-functions service over HTTP, using one WebClient per call with UTF-8 text:
 * GetFunctionList is a GET of the list, and Ask is a form-encoded POST. The address is read once
 * in the constructor and each operation name is appended to it directly, so the address must end
 * with a slash.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Sysabex.WorkBox.Common.WBS
{
    /// <summary>
    /// Client of the box-functions service: GetFunctionList answers the &lt;Functions&gt; XML,
    /// Ask runs a function with named arguments and answers its text. The service's address is
    /// the appSetting WBS.PudelkoClient.Address (default http://127.0.0.1:8733/Pudelko/).
    /// </summary>
    public class PudelkoClient
    {
        private readonly string address;

        public PudelkoClient()
        {
            address = ConfigurationManager.AppSettings["WBS.PudelkoClient.Address"] ?? "http://127.0.0.1:8733/Pudelko/";
        }

        public string GetFunctionList()
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(address + "GetFunctionList");
            }
        }

        public object Ask(string functionName, Dictionary<object, object> arguments)
        {
            // fn comes first, then each argument as key=value, both converted with
            // Convert.ToString and URL-encoded; Ask("Sum", {a: 1, b: "x y"}) posts
            // "fn=Sum&a=1&b=x+y".
            var query = new StringBuilder("fn=" + HttpUtility.UrlEncode(functionName));
            foreach (KeyValuePair<object, object> argument in arguments)
            {
                query.Append('&').Append(HttpUtility.UrlEncode(Convert.ToString(argument.Key))).Append('=').Append(HttpUtility.UrlEncode(Convert.ToString(argument.Value)));
            }
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(address + "Ask", query.ToString());
            }
        }

        /// <summary>
        /// There is nothing to release here, because each call disposes its own client.
        /// </summary>
        public void Close()
        {
        }
    }
}
