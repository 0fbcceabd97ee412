// Stand-in for the Owin and Microsoft.Owin libraries (not served by the package registry).
// It holds the application builder (IAppBuilder: Use<T>, Map, MapSignalR), the middleware base
// class (OwinMiddleware) and the request context handed to middleware (IOwinContext with the
// request query and a buffered response). The pipeline is built once by WebApp.Start and run for
// each HTTP request that the host in Hosting.cs reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    /// <summary>Builds the request pipeline; middleware runs in the order it was added.</summary>
    public interface IAppBuilder
    {
        /// <summary>Adds middleware of type T, created as new T(next, args...).</summary>
        IAppBuilder Use<T>(params object[] args);

        /// <summary>
        /// Runs a branch pipeline for requests whose path starts with pathMatch, by whole
        /// segments and ignoring case ("/lifetime" takes "/lifetime" and "/lifetime/x", not
        /// "/lifetimes"). The branch sees the rest of the path; it never falls back to the
        /// main pipeline.
        /// </summary>
        IAppBuilder Map(string pathMatch, Action<IAppBuilder> configuration);

        /// <summary>Serves the SignalR hubs of the loaded assemblies under "/signalr".</summary>
        IAppBuilder MapSignalR();
    }
}

namespace Microsoft.Owin
{
    /// <summary>Base of middleware classes: keeps the next middleware of the pipeline.</summary>
    public abstract class OwinMiddleware
    {
        protected OwinMiddleware(OwinMiddleware next)
        {
            Next = next;
        }

        protected OwinMiddleware Next { get; private set; }

        public abstract Task Invoke(IOwinContext context);
    }

    public interface IOwinContext
    {
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        /// <summary>Per-request values, keyed as in OWIN ("owin.RequestPath", "owin.RequestBody", "server.RemoteIpAddress", ...).</summary>
        IDictionary<string, object> Environment { get; }
    }

    public interface IOwinRequest
    {
        /// <summary>The URL query values, decoded.</summary>
        IReadableStringCollection Query { get; }
    }

    public interface IOwinResponse
    {
        string ContentType { get; set; }
        int StatusCode { get; set; }
        /// <summary>Appends UTF-8 text to the response body (sent when the pipeline ends).</summary>
        Task WriteAsync(string text);
    }

    public interface IReadableStringCollection
    {
        /// <summary>The first value for the key (case-insensitive), or null.</summary>
        string this[string key] { get; }
    }
}

namespace Owin.StandIn
{
    /// <summary>Decoded name/value pairs with case-insensitive keys (query strings, forms, headers).</summary>
    internal sealed class StringValues : IReadableStringCollection, Microsoft.AspNet.SignalR.INameValueCollection
    {
        private readonly Dictionary<string, List<string>> _values =
            new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public void Add(string key, string value)
        {
            List<string> list;
            if (!_values.TryGetValue(key, out list))
                _values[key] = list = new List<string>();
            list.Add(value);
        }

        public string this[string key]
        {
            get
            {
                List<string> list;
                return key != null && _values.TryGetValue(key, out list) ? list[0] : null;
            }
        }

        /// <summary>Parses "a=1&amp;b=x%20y" ('+' is a space).</summary>
        public static StringValues ParseUrlEncoded(string text)
        {
            var result = new StringValues();
            if (string.IsNullOrEmpty(text))
                return result;
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                result.Add(Decode(key), Decode(value));
            }
            return result;
        }

        private static string Decode(string s)
        {
            try { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
            catch (UriFormatException) { return s; }
        }
    }

    internal sealed class OwinRequest : IOwinRequest
    {
        internal OwinRequest(HttpRequestData raw)
        {
            Raw = raw;
            Query = StringValues.ParseUrlEncoded(raw.QueryString);
        }

        internal HttpRequestData Raw { get; private set; }
        public IReadableStringCollection Query { get; private set; }
    }

    internal sealed class OwinResponse : IOwinResponse
    {
        internal readonly MemoryStream Body = new MemoryStream();

        public string ContentType { get; set; }
        public int StatusCode { get; set; } = 200;

        public Task WriteAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            lock (Body)
                Body.Write(bytes, 0, bytes.Length);
            return Task.FromResult(0);
        }
    }

    internal sealed class OwinContext : IOwinContext
    {
        internal OwinContext(HttpRequestData raw)
        {
            Request = new OwinRequest(raw);
            Response = new OwinResponse();
            Path = raw.Path;
            PathBase = "";
            Environment = raw.CreateEnvironment();
        }

        public IOwinRequest Request { get; private set; }
        public IOwinResponse Response { get; private set; }
        public IDictionary<string, object> Environment { get; private set; }
        internal HttpRequestData Raw { get { return ((OwinRequest)Request).Raw; } }
        internal OwinResponse RawResponse { get { return (OwinResponse)Response; } }

        /// <summary>The path below the part matched by Map (decoded, "" or starting with '/').</summary>
        internal string Path { get; set; }
        internal string PathBase { get; set; }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<Func<OwinMiddleware, OwinMiddleware>> _factories =
            new List<Func<OwinMiddleware, OwinMiddleware>>();

        public IAppBuilder Use<T>(params object[] args)
        {
            _factories.Add(next =>
            {
                var ctorArgs = new object[1 + (args == null ? 0 : args.Length)];
                ctorArgs[0] = next;
                if (args != null)
                    Array.Copy(args, 0, ctorArgs, 1, args.Length);
                return (OwinMiddleware)Activator.CreateInstance(typeof(T), ctorArgs);
            });
            return this;
        }

        public IAppBuilder Map(string pathMatch, Action<IAppBuilder> configuration)
        {
            if (pathMatch == null)
                throw new ArgumentNullException("pathMatch");
            var branchBuilder = new AppBuilder();
            configuration(branchBuilder);
            var branch = branchBuilder.Build();
            _factories.Add(next => new MapMiddleware(next, pathMatch.TrimEnd('/'), branch));
            return this;
        }

        public IAppBuilder MapSignalR()
        {
            return Map("/signalr", branch =>
                ((AppBuilder)branch)._factories.Add(next => new Microsoft.AspNet.SignalR.StandIn.SignalREndpoint(next)));
        }

        internal OwinMiddleware Build()
        {
            OwinMiddleware pipeline = new NotFoundMiddleware();
            for (int i = _factories.Count - 1; i >= 0; i--)
                pipeline = _factories[i](pipeline);
            return pipeline;
        }
    }

    internal sealed class MapMiddleware : OwinMiddleware
    {
        private readonly string _pathMatch;
        private readonly OwinMiddleware _branch;

        public MapMiddleware(OwinMiddleware next, string pathMatch, OwinMiddleware branch) : base(next)
        {
            _pathMatch = pathMatch;
            _branch = branch;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var ctx = (OwinContext)context;
            string path = ctx.Path;
            bool matches = path.StartsWith(_pathMatch, StringComparison.OrdinalIgnoreCase)
                && (path.Length == _pathMatch.Length || path[_pathMatch.Length] == '/');
            if (!matches)
            {
                await Next.Invoke(context);
                return;
            }
            string pathBase = ctx.PathBase;
            ctx.PathBase = pathBase + path.Substring(0, _pathMatch.Length);
            ctx.Path = path.Substring(_pathMatch.Length);
            try
            {
                await _branch.Invoke(context);
            }
            finally
            {
                ctx.PathBase = pathBase;
                ctx.Path = path;
            }
        }
    }

    internal sealed class NotFoundMiddleware : OwinMiddleware
    {
        public NotFoundMiddleware() : base(null) { }

        public override Task Invoke(IOwinContext context)
        {
            context.Response.StatusCode = 404;
            return Task.FromResult(0);
        }
    }
}
