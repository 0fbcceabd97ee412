// Part of the service stand-in (see Program.cs): the accounts, PCs, tickets and registered servers
// it holds, and the answers of the account web API and the Mobile Services custom APIs built from them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceStandIn
{
    public class Account
    {
        [JsonProperty("email")] public string Email;
        [JsonProperty("password")] public string Password;
        [JsonProperty("username")] public string UserName;
        [JsonProperty("facebook")] public string FacebookId;
        [JsonProperty("google")] public string GoogleId;
        [JsonProperty("sid")] public string Sid;
        [JsonProperty("token")] public string Token;
    }

    /// <summary>One PC of an account, with the field names of the custom APIs.</summary>
    public class Computer
    {
        [JsonProperty("id")] public string Id;
        [JsonProperty("email")] public string Email;
        [JsonProperty("ips")] public string Ips;
        [JsonProperty("hostname")] public string HostName;
        [JsonProperty("macaddr")] public string MacAddress;
        [JsonProperty("iptype")] public string IpType;
        [JsonProperty("netmask")] public string SubnetMask;
        [JsonProperty("linkstatus")] public string LinkStatus;
        [JsonProperty("hostnickname")] public string HostNickname;
    }

    /// <summary>A server connected to ProxyCommandHub that called RegisterServer.</summary>
    public class RegisteredServer
    {
        [JsonProperty("user")] public string User;
        [JsonProperty("ip")] public string Ip;
        [JsonIgnore] public string ConnectionId;
    }

    public class State
    {
        [JsonProperty("accounts")] public List<Account> Accounts = new List<Account>();
        [JsonProperty("computers")] public List<Computer> Computers = new List<Computer>();
        [JsonProperty("tickets")] public List<JObject> Tickets = new List<JObject>();
        [JsonProperty("servers")] public List<RegisteredServer> Servers = new List<RegisteredServer>();
    }

    public static class Store
    {
        private static readonly object _lock = new object();
        private static State _state = new State();
        private static int _lastId;
        private static HubConnectionContext _hubClients;
        private static readonly Dictionary<string, TaskCompletionSource<bool>> _aliveCalls = new Dictionary<string, TaskCompletionSource<bool>>();

        public static void Load(string json)
        {
            lock (_lock)
            {
                var state = JsonConvert.DeserializeObject<State>(json) ?? new State();
                state.Accounts = state.Accounts ?? new List<Account>();
                state.Computers = state.Computers ?? new List<Computer>();
                state.Tickets = state.Tickets ?? new List<JObject>();
                state.Servers = new List<RegisteredServer>();
                foreach (var computer in state.Computers.Where(c => c.Id == null))
                    computer.Id = NewId();
                _state = state;
            }
        }

        public static string Dump()
        {
            lock (_lock)
                return JsonConvert.SerializeObject(_state, Formatting.Indented);
        }

        private static string NewId()
        {
            return (++_lastId).ToString();
        }

        private static Account Find(string email)
        {
            return _state.Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        private static JObject Refused(string message)
        {
            return new JObject { { "status", 401 }, { "message", message } };
        }

        /// <summary>Issues the account's token (the same one until the stand-in ends).</summary>
        private static JObject SignedIn(Account account)
        {
            if (account.Sid == null)
                account.Sid = Guid.NewGuid().ToString("N");
            if (account.Token == null)
                account.Token = Guid.NewGuid().ToString("N");
            return new JObject { { "status", 200 }, { "token", account.Token }, { "sid", account.Sid } };
        }

        public static JObject Authenticate(string email, string password)
        {
            lock (_lock)
            {
                var account = Find(email);
                if (account == null || account.Password != password)
                    return Refused("Wrong email or password.");
                return SignedIn(account);
            }
        }

        /// <summary>provider: "facebook" or "google"; the account must hold that social id.</summary>
        public static JObject AuthenticateSocial(string provider, string email, string socialId)
        {
            lock (_lock)
            {
                var account = Find(email);
                string known = account == null ? null : provider == "facebook" ? account.FacebookId : account.GoogleId;
                if (string.IsNullOrEmpty(known) || known != socialId)
                    return Refused("No " + provider + " account " + email + " with this id.");
                return SignedIn(account);
            }
        }

        public static JObject GetUser(string sid, string token)
        {
            lock (_lock)
            {
                var account = _state.Accounts.FirstOrDefault(a => a.Sid == sid && a.Sid != null);
                if (account == null || account.Token == null || account.Token != token)
                    return Refused("Unknown user or token.");
                return new JObject { { "status", 200 }, { "username", account.UserName } };
            }
        }

        public static JObject InsertUser(string email, string password)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                    return new JObject { { "message", "Email and password are needed." } };
                if (Find(email) != null)
                    return new JObject { { "message", "The account already exists." } };
                _state.Accounts.Add(new Account { Email = email, Password = password, UserName = email.Split('@')[0] });
                return new JObject { { "message", "OK" } };
            }
        }

        public static JObject RegisterComputer(Computer computer)
        {
            lock (_lock)
            {
                if (Find(computer.Email) == null)
                    return new JObject { { "message", "Unknown account." } };
                computer.Id = NewId();
                _state.Computers.Add(computer);
                return new JObject { { "message", "OK" } };
            }
        }

        public static JArray ListComputers(string email)
        {
            lock (_lock)
                return JArray.FromObject(_state.Computers.Where(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Removes the account's PCs, or only those with hostName when it is given.</summary>
        public static JObject DeleteComputers(string email, string hostName)
        {
            lock (_lock)
            {
                int removed = _state.Computers.RemoveAll(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)
                    && (hostName == null || c.HostName == hostName));
                return new JObject { { "message", "OK" }, { "removed", removed } };
            }
        }

        /// <summary>Stores the posted {email, ticket} with an id and answers {ticket: what was stored}.</summary>
        public static JObject AddTicket(JObject body)
        {
            lock (_lock)
            {
                var ticket = (body["ticket"] as JObject ?? new JObject()).DeepClone() as JObject;
                ticket["id"] = NewId();
                ticket["email"] = body["email"];
                _state.Tickets.Add(ticket);
                return new JObject { { "ticket", ticket.DeepClone() } };
            }
        }

        public static bool HasAccount(string email)
        {
            lock (_lock)
                return Find(email) != null;
        }

        public static void RegisterServer(string user, string ip, string connectionId, HubConnectionContext clients)
        {
            lock (_lock)
            {
                _hubClients = clients;
                _state.Servers.RemoveAll(s => s.ConnectionId == connectionId || (s.User == user && s.Ip == ip));
                _state.Servers.Add(new RegisteredServer { User = user, Ip = ip, ConnectionId = connectionId });
            }
        }

        public static void UnregisterServer(string connectionId)
        {
            lock (_lock)
                _state.Servers.RemoveAll(s => s.ConnectionId == connectionId);
        }

        private static RegisteredServer FindServer(string user, string ip)
        {
            return _state.Servers.FirstOrDefault(s => string.Equals(s.User, user, StringComparison.OrdinalIgnoreCase) && s.Ip == ip);
        }

        /// <summary>Hands SendCommand(command, parameters) to the server registered for user at ip; false if none is.</summary>
        public static bool SendCommand(string user, string ip, string command, Dictionary<string, string> parameters)
        {
            lock (_lock)
            {
                var server = FindServer(user, ip);
                if (server == null)
                    return false;
                _hubClients.Client(server.ConnectionId).SendCommand(command, parameters);
                return true;
            }
        }

        /// <summary>
        /// Calls IsServerAlive(callid) on the server registered for user at ip and waits for its
        /// IsServerAlive_Response: null if no such server is registered, false if no answer came in time.
        /// </summary>
        public static async Task<bool?> AskIfAlive(string user, string ip, TimeSpan wait)
        {
            string callId = Guid.NewGuid().ToString("N");
            var answer = new TaskCompletionSource<bool>();
            lock (_lock)
            {
                var server = FindServer(user, ip);
                if (server == null)
                    return null;
                _aliveCalls[callId] = answer;
                _hubClients.Client(server.ConnectionId).IsServerAlive(callId);
            }
            bool answered = await Task.WhenAny(answer.Task, Task.Delay(wait)) == answer.Task;
            lock (_lock)
                _aliveCalls.Remove(callId);
            return answered && answer.Task.Result;
        }

        public static void AnswerAlive(string callId, bool alive)
        {
            lock (_lock)
            {
                TaskCompletionSource<bool> call;
                if (callId != null && _aliveCalls.TryGetValue(callId, out call))
                    call.TrySetResult(alive);
            }
        }
    }
}
