// Stand-in for the UserVoice API client (not served): only the constructor and Post. Post sends
// the body as JSON over real HTTP to the configured service: the base URL is the environment
// variable CAMV2_USERVOICE_URL, else https://{subdomain}.uservoice.com. The API key and secret go
// in headers; the answer is parsed as JSON.
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UserVoice
{
    public class Client
    {
        private static readonly HttpClient _http = new HttpClient();
        private readonly string _baseUrl;
        private readonly string _apiKey;
        private readonly string _apiSecret;

        public Client(string subdomainName, string apiKey, string apiSecret)
        {
            _baseUrl = (Environment.GetEnvironmentVariable("CAMV2_USERVOICE_URL") ?? "https://" + subdomainName + ".uservoice.com").TrimEnd('/');
            _apiKey = apiKey;
            _apiSecret = apiSecret;
        }

        /// <summary>
        /// Posts <paramref name="body"/> to <paramref name="path"/> and returns the parsed answer;
        /// a failed call throws.
        /// </summary>
        public JToken Post(string path, object body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + path);
            request.Headers.Add("API-Key", _apiKey);
            request.Headers.Add("API-Secret", _apiSecret);
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            HttpResponseMessage response = _http.SendAsync(request).Result;
            string answer = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException((int)response.StatusCode + " " + answer);
            return JToken.Parse(answer);
        }
    }
}
