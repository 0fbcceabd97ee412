// Stand-in for the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR, not served by the package
// registry): the wire side. It speaks the SignalR 2 long-polling protocol under the path given to
// MapSignalR ("/signalr"): negotiate, connect, start, send, poll, reconnect, abort and ping.
// Negotiate answers TryWebSockets:false and every other transport is refused (400), so clients fall
// back to long polling. Hubs are found by reflection over the loaded assemblies; a hub call
// {"H","M","A","I"} runs the public method of that name on a new hub instance, with the JSON
// arguments converted to the parameter types by Newtonsoft.Json, and is answered {"I","R"} or
// {"I","E"}. Client-method calls made with Clients.Client(id).X(...) are queued per connection and
// handed out by the polls as {"C":cursor,"M":[{"H","M","A"}]}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin.StandIn;

namespace Microsoft.AspNet.SignalR.StandIn
{
    internal static class Limits
    {
        /// <summary>How long a poll waits for messages before it answers with none.</summary>
        public static readonly TimeSpan PollWait = TimeSpan.FromSeconds(5);
        /// <summary>A connection with no poll for this long is dropped (OnDisconnected(false)).</summary>
        public static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);
        /// <summary>Told to clients as the time they allow for connect (OnConnected may be slow).</summary>
        public static readonly TimeSpan TransportConnectTimeout = TimeSpan.FromSeconds(30);
    }

    internal static class Json
    {
        public static readonly JsonSerializer Serializer = new JsonSerializer();

        public static JToken ToToken(object value)
        {
            return value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        }
    }

    /// <summary>What Clients.Client(id) returns: any method call on it becomes a client-method message.</summary>
    internal sealed class ClientProxy : DynamicObject
    {
        private readonly string _hubName;
        private readonly string _connectionId;

        public ClientProxy(string hubName, string connectionId)
        {
            _hubName = hubName;
            _connectionId = connectionId;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            try
            {
                var message = new JObject
                {
                    { "H", _hubName },
                    { "M", binder.Name },
                    { "A", new JArray(args.Select(Json.ToToken).ToArray()) },
                };
                Connections.Send(_connectionId, message);
                result = Task.FromResult(0);
            }
            catch (Exception error)
            {
                var failed = new TaskCompletionSource<object>();
                failed.SetException(error);
                result = failed.Task;
            }
            return true;
        }
    }

    internal sealed class HubRequest : IRequest
    {
        public HubRequest(OwinContext context)
        {
            Headers = context.Raw.Headers;
            QueryString = StringValues.ParseUrlEncoded(context.Raw.QueryString);
            Environment = context.Environment;
        }

        public INameValueCollection Headers { get; private set; }
        public INameValueCollection QueryString { get; private set; }
        public IDictionary<string, object> Environment { get; private set; }
    }

    /// <summary>One client connection: its hubs, its message queue and its liveness.</summary>
    internal sealed class Connection
    {
        private readonly object _lock = new object();
        private readonly List<KeyValuePair<long, JToken>> _messages = new List<KeyValuePair<long, JToken>>();
        private long _lastId;
        private TaskCompletionSource<bool> _signal;
        private int _closed;

        public Connection()
        {
            Id = Guid.NewGuid().ToString();
            Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            Touch();
        }

        public string Id { get; private set; }
        public string Token { get; private set; }
        /// <summary>Names (as registered) of the hubs the client subscribed to.</summary>
        public string[] HubNames = new string[0];
        /// <summary>True once every OnConnected succeeded.</summary>
        public volatile bool Connected;
        /// <summary>The latest request, used as Context when the connection times out.</summary>
        public volatile IRequest LastRequest;
        public int ActivePolls;
        private long _lastSeenTicks;

        public bool Closed { get { return Volatile.Read(ref _closed) != 0; } }

        private int _disconnectedRaised;

        /// <summary>True once, for the one caller that runs OnDisconnected of a connected connection.</summary>
        public bool TakeDisconnected()
        {
            return Connected && Interlocked.Exchange(ref _disconnectedRaised, 1) == 0;
        }

        public void Touch() { Interlocked.Exchange(ref _lastSeenTicks, DateTime.UtcNow.Ticks); }

        public TimeSpan Idle { get { return new TimeSpan(DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastSeenTicks)); } }

        /// <summary>Marks the connection closed and wakes its poll; true only for the first call.</summary>
        public bool Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return false;
            Wake();
            return true;
        }

        public void Enqueue(JToken message)
        {
            lock (_lock)
            {
                if (Closed)
                    return;
                _messages.Add(new KeyValuePair<long, JToken>(++_lastId, message));
                int overflow = _messages.Count - GlobalHost.Configuration.DefaultMessageBufferSize;
                if (overflow > 0)
                    _messages.RemoveRange(0, overflow);
            }
            Wake();
        }

        private void Wake()
        {
            TaskCompletionSource<bool> signal;
            lock (_lock)
            {
                signal = _signal;
                _signal = null;
            }
            if (signal != null)
                signal.TrySetResult(true);
        }

        /// <summary>
        /// Drops the messages up to the cursor the client acknowledged, then answers with the ones
        /// after it, waiting up to 'wait' for the first one (a closed connection answers at once).
        /// </summary>
        public async Task<JObject> ReceiveAsync(long acknowledged, TimeSpan wait)
        {
            var deadline = Task.Delay(wait);
            while (true)
            {
                Task signal;
                lock (_lock)
                {
                    _messages.RemoveAll(m => m.Key <= acknowledged);
                    if (_messages.Count > 0 || Closed || deadline.IsCompleted)
                    {
                        long cursor = _messages.Count > 0 ? _messages[_messages.Count - 1].Key : Math.Min(acknowledged, _lastId);
                        return new JObject
                        {
                            { "C", cursor.ToString(CultureInfo.InvariantCulture) },
                            { "M", new JArray(_messages.Select(m => m.Value).ToArray()) },
                        };
                    }
                    if (_signal == null)
                        _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    signal = _signal.Task;
                }
                await Task.WhenAny(signal, deadline).ConfigureAwait(false);
            }
        }
    }

    /// <summary>The table of live connections (thread-safe), and the timer that drops silent ones.</summary>
    internal static class Connections
    {
        private static readonly ConcurrentDictionary<string, Connection> _byToken = new ConcurrentDictionary<string, Connection>();
        private static readonly ConcurrentDictionary<string, Connection> _byId = new ConcurrentDictionary<string, Connection>();
        private static readonly Timer _sweeper = new Timer(Sweep, null, 2000, 2000);

        public static Connection Create()
        {
            var connection = new Connection();
            _byId[connection.Id] = connection;
            _byToken[connection.Token] = connection;
            return connection;
        }

        public static Connection FindByToken(string token)
        {
            Connection connection;
            return token != null && _byToken.TryGetValue(token, out connection) ? connection : null;
        }

        public static void Send(string connectionId, JToken message)
        {
            Connection connection;
            if (connectionId != null && _byId.TryGetValue(connectionId, out connection))
                connection.Enqueue(message);
        }

        /// <summary>Removes and closes the connection; true if this call did it.</summary>
        public static bool Remove(Connection connection)
        {
            Connection ignored;
            _byToken.TryRemove(connection.Token, out ignored);
            _byId.TryRemove(connection.Id, out ignored);
            return connection.Close();
        }

        private static void Sweep(object state)
        {
            foreach (var connection in _byId.Values)
            {
                if (Volatile.Read(ref connection.ActivePolls) == 0 && connection.Idle > Limits.DisconnectTimeout
                    && Remove(connection) && connection.TakeDisconnected())
                {
                    var ignored = HubDispatcher.OnOwnThread(() => HubDispatcher.DisconnectedAsync(connection, connection.LastRequest, false));
                }
            }
        }
    }

    /// <summary>Finds hubs and their methods, creates hub instances and runs calls and events.</summary>
    internal static class HubDispatcher
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, Type> _hubs;
        private static readonly ConcurrentDictionary<Type, MethodInfo[]> _methods = new ConcurrentDictionary<Type, MethodInfo[]>();

        public static string NameOf(Type hubType)
        {
            var attribute = (HubNameAttribute)Attribute.GetCustomAttribute(hubType, typeof(HubNameAttribute), false);
            return attribute != null ? attribute.HubName : hubType.Name;
        }

        /// <summary>The hub type for a name (ignoring case), scanning the loaded assemblies again on a miss.</summary>
        public static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (_lock)
            {
                Type type;
                if (_hubs != null && _hubs.TryGetValue(name, out type))
                    return type;
                _hubs = Scan();
                return _hubs.TryGetValue(name, out type) ? type : null;
            }
        }

        private static Dictionary<string, Type> Scan()
        {
            var hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            string hubAssembly = typeof(Hub).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only assemblies built against this library can hold hubs; the others are not
                // inspected, since loading their types may need dependencies that are absent.
                if (!assembly.GetReferencedAssemblies().Any(reference => reference.Name == hubAssembly))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException error) { types = error.Types; }
                catch (Exception) { continue; }
                foreach (var type in types)
                {
                    if (type != null && type.IsClass && !type.IsAbstract && typeof(Hub).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                        hubs[NameOf(type)] = type;
                }
            }
            return hubs;
        }

        /// <summary>
        /// Runs hub code on a thread of its own: hub methods and events may block (sleep, file I/O),
        /// and on the thread pool (which starts with one thread per core) they would hold up the polls.
        /// </summary>
        public static Task OnOwnThread(Func<Task> hubCode)
        {
            return Task.Factory.StartNew(hubCode, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }

        public static Task<T> OnOwnThread<T>(Func<Task<T>> hubCode)
        {
            return Task.Factory.StartNew(hubCode, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
        }

        private static Hub Create(Type hubType, Connection connection, IRequest request)
        {
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(request, connection.Id);
            hub.Clients = new HubConnectionContext(NameOf(hubType));
            return hub;
        }

        /// <summary>Runs OnConnected of each hub of the connection; an exception refuses the connection.</summary>
        public static async Task ConnectedAsync(Connection connection, IRequest request)
        {
            foreach (var name in connection.HubNames)
                await Create(Find(name), connection, request).OnConnected().ConfigureAwait(false);
        }

        public static async Task ReconnectedAsync(Connection connection, IRequest request)
        {
            foreach (var name in connection.HubNames)
            {
                try { await Create(Find(name), connection, request).OnReconnected().ConfigureAwait(false); }
                catch (Exception error) { Trace.TraceError("SignalR stand-in: OnReconnected of {0} threw {1}", name, error); }
            }
        }

        public static async Task DisconnectedAsync(Connection connection, IRequest request, bool stopCalled)
        {
            foreach (var name in connection.HubNames)
            {
                try { await Create(Find(name), connection, request).OnDisconnected(stopCalled).ConfigureAwait(false); }
                catch (Exception error) { Trace.TraceError("SignalR stand-in: OnDisconnected of {0} threw {1}", name, error); }
            }
        }

        /// <summary>The public instance methods a client may call: those not inherited from Hub or object.</summary>
        private static MethodInfo[] MethodsOf(Type hubType)
        {
            return _methods.GetOrAdd(hubType, type => type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition)
                .Where(m =>
                {
                    var declaring = m.GetBaseDefinition().DeclaringType;
                    return declaring != typeof(object) && declaring != typeof(Hub);
                })
                .ToArray());
        }

        /// <summary>Runs a hub call {"H","M","A","I"} and builds its answer {"I","R"} or {"I","E"}.</summary>
        public static async Task<JObject> InvokeAsync(JObject call, Connection connection, IRequest request)
        {
            var reply = new JObject { { "I", (string)call["I"] } };
            string hubName = (string)call["H"];
            string methodName = (string)call["M"];
            try
            {
                var args = call["A"] as JArray ?? new JArray();
                var hubType = Find(hubName);
                if (hubType == null)
                    throw new InvalidOperationException("'" + hubName + "' Hub could not be resolved.");

                MethodInfo method = null;
                object[] values = null;
                Exception conversionError = null;
                foreach (var candidate in MethodsOf(hubType).Where(m =>
                    string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count))
                {
                    try
                    {
                        values = candidate.GetParameters()
                            .Select((p, i) => args[i].ToObject(p.ParameterType, Json.Serializer))
                            .ToArray();
                        method = candidate;
                        break;
                    }
                    catch (JsonException error)
                    {
                        conversionError = error;
                    }
                }
                if (method == null)
                {
                    throw conversionError != null
                        ? new InvalidOperationException("The arguments of '" + methodName + "' could not be converted: " + conversionError.Message)
                        : new InvalidOperationException("'" + methodName + "' method could not be resolved on hub '" + hubName + "' with " + args.Count + " argument(s).");
                }

                object result;
                try
                {
                    result = method.Invoke(Create(hubType, connection, request), values);
                }
                catch (TargetInvocationException error)
                {
                    throw error.InnerException;
                }
                var task = result as Task;
                if (task != null)
                {
                    await task.ConfigureAwait(false);
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                }
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                    reply["R"] = Json.ToToken(result);
            }
            catch (Exception error)
            {
                while (error is AggregateException && error.InnerException != null)
                    error = error.InnerException;
                Trace.TraceError("SignalR stand-in: {0}.{1} threw {2}", hubName, methodName, error);
                reply["E"] = error.Message;
            }
            return reply;
        }
    }

    /// <summary>The middleware MapSignalR puts under "/signalr".</summary>
    internal sealed class SignalREndpoint : OwinMiddleware
    {
        private const string LongPolling = "longPolling";

        public SignalREndpoint(OwinMiddleware next) : base(next) { }

        public override async Task Invoke(IOwinContext owinContext)
        {
            var context = (OwinContext)owinContext;
            var query = StringValues.ParseUrlEncoded(context.Raw.QueryString);
            string action = context.Path.Trim('/').ToLowerInvariant();
            var response = context.Response;

            if (action == "negotiate")
            {
                await Negotiate(context, query);
                return;
            }
            if (action == "ping")
            {
                await WriteJson(response, new JObject { { "Response", "pong" } });
                return;
            }
            if (!new[] { "connect", "reconnect", "poll", "send", "start", "abort" }.Contains(action))
            {
                await WriteError(response, 400, "Protocol error: unknown SignalR request '" + action + "'.");
                return;
            }
            if (!string.Equals(query["transport"], LongPolling, StringComparison.OrdinalIgnoreCase))
            {
                await WriteError(response, 400, "Protocol error: unsupported transport '" + query["transport"] + "' (only longPolling is served).");
                return;
            }

            // A token unknown here (never negotiated, aborted, timed out, or from before a restart)
            // is refused; the 2.4.2 client then retries until its DisconnectTimeout and closes.
            // ("D":1 in a poll answer would not close it: that client takes it as "connect again".)
            var request = new HubRequest(context);
            var connection = Connections.FindByToken(query["connectionToken"]);
            if (connection == null || (action != "connect" && action != "abort" && !connection.Connected))
            {
                if (action != "abort")
                    await WriteError(response, 400, "Unknown, unconnected or closed connection (connectionToken).");
                return;
            }
            connection.Touch();
            connection.LastRequest = request;

            switch (action)
            {
                case "connect":
                    await Connect(context, query, connection, request);
                    break;
                case "start":
                    await WriteJson(response, new JObject { { "Response", "started" } });
                    break;
                case "send":
                    var form = StringValues.ParseUrlEncoded(Encoding.UTF8.GetString(context.Raw.Body));
                    JObject call;
                    try { call = JObject.Parse(form["data"] ?? query["data"] ?? ""); }
                    catch (JsonException) { await WriteError(response, 400, "Protocol error: send needs data={hub call}."); return; }
                    await WriteJson(response, await HubDispatcher.OnOwnThread(() => HubDispatcher.InvokeAsync(call, connection, request)));
                    break;
                case "abort":
                    Connections.Remove(connection);
                    if (connection.TakeDisconnected())
                        await HubDispatcher.OnOwnThread(() => HubDispatcher.DisconnectedAsync(connection, request, true));
                    break;
                default: // poll, reconnect
                    if (action == "reconnect")
                        await HubDispatcher.OnOwnThread(() => HubDispatcher.ReconnectedAsync(connection, request));
                    var body = StringValues.ParseUrlEncoded(Encoding.UTF8.GetString(context.Raw.Body));
                    long acknowledged;
                    long.TryParse(body["messageId"] ?? query["messageId"], NumberStyles.None, CultureInfo.InvariantCulture, out acknowledged);
                    Interlocked.Increment(ref connection.ActivePolls);
                    JObject reply;
                    // reconnect answers at once: the client is "Reconnecting" until this reply comes
                    try { reply = await connection.ReceiveAsync(acknowledged, action == "reconnect" ? TimeSpan.Zero : Limits.PollWait); }
                    finally
                    {
                        connection.Touch();
                        Interlocked.Decrement(ref connection.ActivePolls);
                    }
                    await WriteJson(response, reply);
                    break;
            }
        }

        private static async Task Negotiate(OwinContext context, StringValues query)
        {
            string[] hubNames;
            string error = ResolveHubs(query, out hubNames);
            if (error != null)
            {
                await WriteError(context.Response, 500, error);
                return;
            }
            var connection = Connections.Create();
            await WriteJson(context.Response, new JObject
            {
                { "Url", context.PathBase },
                { "ConnectionToken", connection.Token },
                { "ConnectionId", connection.Id },
                { "KeepAliveTimeout", null },
                { "DisconnectTimeout", Limits.DisconnectTimeout.TotalSeconds },
                { "ConnectionTimeout", Limits.PollWait.TotalSeconds },
                { "TryWebSockets", false },
                // The 2.4.2 .NET client asks clientProtocol=2.1; the answer echoes the client's version.
                { "ProtocolVersion", query["clientProtocol"] ?? "1.5" },
                { "TransportConnectTimeout", Limits.TransportConnectTimeout.TotalSeconds },
                { "LongPollDelay", 0.0 },
            });
        }

        private static async Task Connect(OwinContext context, StringValues query, Connection connection, IRequest request)
        {
            if (connection.Connected)
            {
                await WriteError(context.Response, 400, "The connection is already connected.");
                return;
            }
            string[] hubNames;
            string error = ResolveHubs(query, out hubNames);
            if (error == null)
            {
                connection.HubNames = hubNames;
                Interlocked.Increment(ref connection.ActivePolls); // not swept while OnConnected runs
                try
                {
                    await HubDispatcher.OnOwnThread(() => HubDispatcher.ConnectedAsync(connection, request));
                    connection.Connected = true;
                    Thread.MemoryBarrier(); // Connected is set before Closed is read (abort: the reverse)
                }
                catch (Exception failure)
                {
                    while (failure is AggregateException && failure.InnerException != null)
                        failure = failure.InnerException;
                    error = "The connection was refused: " + failure.Message;
                }
                finally
                {
                    connection.Touch();
                    Interlocked.Decrement(ref connection.ActivePolls);
                }
                if (error == null && connection.Closed)
                {
                    // aborted or swept while OnConnected ran: it did connect, so it gets its OnDisconnected
                    if (connection.TakeDisconnected())
                        await HubDispatcher.OnOwnThread(() => HubDispatcher.DisconnectedAsync(connection, request, true));
                    error = "The connection was aborted.";
                }
            }
            if (error != null)
            {
                Connections.Remove(connection);
                await WriteError(context.Response, 500, error);
                return;
            }
            // "S":1 is the init message; the queued messages follow in the polls from cursor 0.
            await WriteJson(context.Response, new JObject { { "C", "0" }, { "S", 1 }, { "M", new JArray() } });
        }

        /// <summary>Reads connectionData=[{"Name":"hub"},...]; null when every hub exists, else the error.</summary>
        private static string ResolveHubs(StringValues query, out string[] hubNames)
        {
            hubNames = new string[0];
            string data = query["connectionData"];
            if (string.IsNullOrEmpty(data))
                return null;
            JArray hubs;
            try { hubs = JArray.Parse(data); }
            catch (JsonException) { return "Protocol error: connectionData is not a JSON array."; }
            var names = new List<string>();
            foreach (var hub in hubs.OfType<JObject>())
            {
                var nameToken = hub.Properties().FirstOrDefault(p => string.Equals(p.Name, "name", StringComparison.OrdinalIgnoreCase));
                string name = nameToken == null ? null : (string)nameToken.Value;
                var type = HubDispatcher.Find(name);
                if (type == null)
                    return "'" + name + "' Hub could not be resolved.";
                names.Add(HubDispatcher.NameOf(type));
            }
            hubNames = names.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return null;
        }

        private static Task WriteJson(IOwinResponse response, JToken body)
        {
            response.StatusCode = 200;
            response.ContentType = "application/json; charset=UTF-8";
            return response.WriteAsync(body.ToString(Formatting.None));
        }

        private static Task WriteError(IOwinResponse response, int status, string message)
        {
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=UTF-8";
            return response.WriteAsync(message);
        }
    }
}
