using System.Configuration;
using System.Net;
using Newtonsoft.Json.Linq;

namespace CAMV2.Hardware.Detect
{
    public static class CAMDataAPIService
    {
        /// <summary>
        /// Asks the service named by the ClientIPUrl setting which address this PC calls it from;
        /// a failed call throws.
        /// </summary>
        public static string GetClientIP()
        {
            using (WebClient wc = new WebClient())
            {
                var response = wc.DownloadString(ConfigurationManager.AppSettings["ClientIPUrl"]);
                return JObject.Parse(response).Value<string>("ip");
            }
        }
    }
}
