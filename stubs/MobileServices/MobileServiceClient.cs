// Stand-in for the Azure Mobile Services client (not served): only InvokeApiAsync, which calls a
// custom API over real HTTP. The call goes to {applicationUrl}api/{name} with the parameters in the
// query string and the application key in the X-ZUMO-APPLICATION header; the answer is parsed as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceClient
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly string _applicationUrl;
        private readonly string _applicationKey;

        public MobileServiceClient(string applicationUrl, string applicationKey)
        {
            _applicationUrl = applicationUrl.EndsWith("/") ? applicationUrl : applicationUrl + "/";
            _applicationKey = applicationKey;
        }

        /// <summary>
        /// Calls the custom API <paramref name="apiName"/>; a status other than success throws
        /// HttpRequestException, as the real client throws on a failed call.
        /// </summary>
        public async Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters)
        {
            string query = parameters == null ? "" : string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var request = new HttpRequestMessage(method, _applicationUrl + "api/" + apiName + (query.Length > 0 ? "?" + query : ""));
            request.Headers.Add("X-ZUMO-APPLICATION", _applicationKey);
            using (HttpResponseMessage response = await _http.SendAsync(request).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException((int)response.StatusCode + " " + body);
                return string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);
            }
        }
    }
}
