// Part of the service stand-in (see Program.cs): the HTTP paths other than the hub. Parameters come
// in the query string (a ticket and the command parameters of /standin/sendcommand as JSON bodies);
// answers are JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    public class ServiceApi : OwinMiddleware
    {
        private static readonly TimeSpan AliveWait = TimeSpan.FromSeconds(10);

        public ServiceApi(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            string path = (string)context.Environment["owin.RequestPath"];
            var query = context.Request.Query;
            JToken answer = null;
            int status = 200;

            if (path == "/v1/auth")
                answer = Store.Authenticate(query["email"], query["password"]);
            else if (path == "/v1/facebook_auth")
                answer = Store.AuthenticateSocial("facebook", query["email"], query["social_id"]);
            else if (path == "/v1/google_auth")
                answer = Store.AuthenticateSocial("google", query["email"], query["social_id"]);
            else if (path.StartsWith("/v1/users/", StringComparison.Ordinal))
                answer = Store.GetUser(path.Substring("/v1/users/".Length), query["token"]);
            else if (path == "/v1/client_ip")
                answer = new JObject { { "status", 200 }, { "ip", (string)context.Environment["server.RemoteIpAddress"] } };
            else if (path == "/api/insertuser")
                answer = Store.InsertUser(query["email"], query["password"]);
            else if (path == "/api/registercomputer5")
                answer = Store.RegisterComputer(new Computer
                {
                    Email = query["email"],
                    Ips = query["ips"],
                    HostName = query["hostname"],
                    MacAddress = query["macaddr"],
                    IpType = query["iptype"],
                    SubnetMask = query["netmask"],
                    LinkStatus = query["linkstatus"],
                    HostNickname = query["hostnickname"]
                });
            else if (path == "/api/listcomputers")
                answer = Store.ListComputers(query["email"]);
            else if (path == "/api/deleteusercomputers2")
                answer = Store.DeleteComputers(query["email"], null);
            else if (path == "/api/deleteusercomputer2")
                answer = Store.DeleteComputers(query["email"], query["hostname"] ?? "");
            else if (path == "/api/v1/tickets.json")
                answer = Store.AddTicket(JObject.Parse(ReadBody(context)));
            else if (path == "/standin/state")
                answer = JToken.Parse(Store.Dump());
            else if (path == "/standin/sendcommand")
            {
                var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(ReadBody(context));
                bool sent = Store.SendCommand(query["user"], query["ip"], query["command"], parameters);
                status = sent ? 200 : 404;
                answer = sent ? "sent" : "no server registered for this user and ip";
            }
            else if (path == "/standin/isserveralive")
            {
                bool? alive = await Store.AskIfAlive(query["user"], query["ip"], AliveWait);
                status = alive == null ? 404 : 200;
                answer = alive == null ? (JToken)"no server registered for this user and ip" : alive.Value;
            }
            else
                status = 404;

            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            if (answer != null)
                await context.Response.WriteAsync(answer.ToString(Formatting.None));
        }

        private static string ReadBody(IOwinContext context)
        {
            using (var reader = new StreamReader((Stream)context.Environment["owin.RequestBody"]))
                return reader.ReadToEnd();
        }
    }
}
