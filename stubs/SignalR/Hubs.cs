// Stand-in for the ASP.NET SignalR 2 server library, Microsoft.AspNet.SignalR (not served by the
// package registry): the public types a hub is written against. Hub (Context, Clients and the
// connection events), HubNameAttribute, the caller context (connection id, headers, query string,
// OWIN environment) and GlobalHost.Configuration. Protocol.cs serves them over the wire.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.StandIn;

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>The name clients use for the hub (default: the class name). Names match ignoring case.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            if (string.IsNullOrEmpty(hubName))
                throw new ArgumentNullException("hubName");
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly HostConfiguration _configuration = new HostConfiguration();

        public static HostConfiguration Configuration { get { return _configuration; } }
    }

    public sealed class HostConfiguration
    {
        private int _bufferSize = 1000;

        /// <summary>
        /// How many undelivered messages are kept per connection; past it the oldest are dropped.
        /// </summary>
        public int DefaultMessageBufferSize
        {
            get { return _bufferSize; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value");
                _bufferSize = value;
            }
        }
    }

    public interface INameValueCollection
    {
        /// <summary>The first value for the key (case-insensitive), or null.</summary>
        string this[string key] { get; }
    }

    /// <summary>The HTTP request a hub call or connection event came with.</summary>
    public interface IRequest
    {
        INameValueCollection Headers { get; }
        INameValueCollection QueryString { get; }
        /// <summary>OWIN keys: "server.RemoteIpAddress" (string, e.g. "::1" or "127.0.0.1"), ...</summary>
        IDictionary<string, object> Environment { get; }
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
        public IRequest Request { get; private set; }
        /// <summary>Request headers, including those the client added to HubConnection.Headers.</summary>
        public INameValueCollection Headers { get { return Request.Headers; } }
        /// <summary>URL query values, including those given to the HubConnection constructor.</summary>
        public INameValueCollection QueryString { get { return Request.QueryString; } }
    }

    /// <summary>Reaches the clients of one hub. Usable from any thread, also after the hub call returned.</summary>
    public class HubConnectionContext
    {
        private readonly string _hubName;

        internal HubConnectionContext(string hubName)
        {
            _hubName = hubName;
        }

        /// <summary>
        /// The client with this connection id: Client(id).Method(args...) queues a call of the
        /// client method and returns a completed Task (a failure to serialize the arguments makes
        /// it a faulted Task). Unknown or closed connection ids are ignored.
        /// </summary>
        public dynamic Client(string connectionId)
        {
            return new ClientProxy(_hubName, connectionId);
        }
    }

    /// <summary>
    /// Base of hub classes. Each hub method call and each connection event runs on a new instance
    /// with Context and Clients set; the public methods of the derived classes can be called by
    /// clients by name.
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }
        public HubConnectionContext Clients { get; set; }

        public virtual Task OnConnected() { return Task.FromResult(0); }

        /// <summary>stopCalled: true when the client stopped, false when it went away (timeout).</summary>
        public virtual Task OnDisconnected(bool stopCalled) { return Task.FromResult(0); }

        public virtual Task OnReconnected() { return Task.FromResult(0); }
    }
}
