// Stand-in for Microsoft.Owin.Hosting (not served by the package registry): WebApp.Start<TStartup>
// builds the pipeline with new TStartup().Configuration(app) and serves it over HTTP/1.1.
//
// The server is a small HTTP/1.1 server on TcpListener, not System.Net.HttpListener: under Mono 6.8
// HttpListener cuts the Host header at its first ':' and answers "400 Invalid url" to every client
// that connects to an IPv6 literal (http://[::1]:9143/), and its "http://*:port/" and
// "http://+:port/" prefixes bind IPv4 only. Here each accepted socket keeps its own remote
// address, so "server.RemoteIpAddress" is "::1" over IPv6 loopback and "127.0.0.1" over IPv4.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Owin.StandIn;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Starts serving. url is "http://HOST:PORT/" where HOST is
        ///   "*" or "+"    every local address: IPv4 0.0.0.0 and IPv6 :: (the server uses "http://*:9143/"),
        ///   "localhost"   127.0.0.1 and ::1,
        ///   an address    that address only ("http://127.0.0.1:9143/", "http://[::1]:9143/").
        /// The Host header of a request is not checked; a path in url is ignored; https is not offered.
        /// Dispose the result to stop.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            var startup = Activator.CreateInstance(typeof(TStartup));
            var configuration = typeof(TStartup).GetMethod("Configuration", new[] { typeof(global::Owin.IAppBuilder) });
            if (configuration == null)
                throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");
            configuration.Invoke(startup, new object[] { app });
            var pipeline = app.Build();
            return new HttpServer(url, async raw =>
            {
                var context = new OwinContext(raw);
                await pipeline.Invoke(context);
                return context.RawResponse;
            });
        }
    }
}

namespace Owin.StandIn
{
    /// <summary>One parsed HTTP request.</summary>
    internal sealed class HttpRequestData
    {
        public string Method;
        public string Version;       // "HTTP/1.1"
        public string Path;          // decoded, starts with '/'
        public string QueryString;   // raw, without '?'
        public StringValues Headers = new StringValues();
        public byte[] Body = new byte[0];
        public IPEndPoint RemoteEndPoint;
        public IPEndPoint LocalEndPoint;

        /// <summary>
        /// The environment holds only these eight keys. A Microsoft.Owin host also supplies
        /// owin.RequestHeaders, owin.RequestScheme, owin.RequestPathBase, owin.ResponseBody,
        /// owin.ResponseHeaders and owin.Version, so middleware that looks them up finds no entry
        /// here.
        /// </summary>
        public IDictionary<string, object> CreateEnvironment()
        {
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "owin.RequestMethod", Method },
                { "owin.RequestPath", Path },
                { "owin.RequestQueryString", QueryString },
                { "owin.RequestBody", new MemoryStream(Body, false) },
                { "server.RemoteIpAddress", RemoteEndPoint.Address.ToString() },
                { "server.RemotePort", RemoteEndPoint.Port.ToString(CultureInfo.InvariantCulture) },
                { "server.LocalIpAddress", LocalEndPoint.Address.ToString() },
                { "server.LocalPort", LocalEndPoint.Port.ToString(CultureInfo.InvariantCulture) },
            };
        }
    }

    internal sealed class HttpServer : IDisposable
    {
        private const int MaxHeaderBytes = 64 * 1024;
        private const int MaxBodyBytes = 64 * 1024 * 1024;

        private readonly Func<HttpRequestData, Task<OwinResponse>> _handler;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();
        private volatile bool _stopped;

        public HttpServer(string url, Func<HttpRequestData, Task<OwinResponse>> handler)
        {
            _handler = handler;
            string host;
            int port;
            ParseUrl(url, out host, out port);
            try
            {
                foreach (var address in AddressesFor(host))
                {
                    var listener = new TcpListener(address, port);
                    try
                    {
                        if (address.AddressFamily == AddressFamily.InterNetworkV6)
                            listener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                        listener.Start();
                    }
                    catch (SocketException) when ((host == "*" || host == "+" || host == "localhost")
                                                  && address.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        continue; // no IPv6 on this machine: IPv4 alone
                    }
                    _listeners.Add(listener);
                }
                if (_listeners.Count == 0)
                    throw new SocketException((int)SocketError.AddressNotAvailable);
            }
            catch
            {
                Dispose();
                throw;
            }
            foreach (var listener in _listeners)
                Task.Run(() => AcceptLoop(listener));
        }

        public void Dispose()
        {
            _stopped = true;
            foreach (var listener in _listeners)
                listener.Stop();
            foreach (var client in _clients.Keys)
                client.Close();
        }

        private static void ParseUrl(string url, out string host, out int port)
        {
            const string scheme = "http://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Expected http://HOST:PORT/, got: " + url, "url");
            string authority = url.Substring(scheme.Length);
            int slash = authority.IndexOf('/');
            if (slash >= 0)
                authority = authority.Substring(0, slash);
            int colon = authority.LastIndexOf(':');
            if (colon < 0 || authority.EndsWith("]", StringComparison.Ordinal))
            {
                host = authority;
                port = 80;
            }
            else
            {
                host = authority.Substring(0, colon);
                port = int.Parse(authority.Substring(colon + 1), CultureInfo.InvariantCulture);
            }
            host = host.Trim('[', ']').ToLowerInvariant();
        }

        private static IEnumerable<IPAddress> AddressesFor(string host)
        {
            if (host == "*" || host == "+")
                return new[] { IPAddress.Any, IPAddress.IPv6Any };
            if (host == "localhost")
                return new[] { IPAddress.Loopback, IPAddress.IPv6Loopback };
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
                return new[] { address };
            return Dns.GetHostAddresses(host);
        }

        private async Task AcceptLoop(TcpListener listener)
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                _clients[client] = true;
                var ignored = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            try
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                var reader = new BufferedReader(stream);
                while (!_stopped)
                {
                    var request = await ReadRequest(reader, stream, client).ConfigureAwait(false);
                    if (request == null)
                        return;
                    OwinResponse response;
                    try
                    {
                        response = await _handler(request).ConfigureAwait(false);
                    }
                    catch (Exception error)
                    {
                        response = new OwinResponse { StatusCode = 500, ContentType = "text/plain; charset=utf-8" };
                        await response.WriteAsync(Unwrap(error).Message);
                    }
                    bool keepAlive = !_stopped && KeepAlive(request);
                    await WriteResponse(stream, response, keepAlive, request.Method == "HEAD").ConfigureAwait(false);
                    if (!keepAlive)
                        return;
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidDataException) { }
            finally
            {
                bool ignored;
                _clients.TryRemove(client, out ignored);
                client.Close();
            }
        }

        private static Exception Unwrap(Exception error)
        {
            while ((error is AggregateException || error is System.Reflection.TargetInvocationException) && error.InnerException != null)
                error = error.InnerException;
            return error;
        }

        private static bool KeepAlive(HttpRequestData request)
        {
            string connection = (request.Headers["Connection"] ?? "").ToLowerInvariant();
            return request.Version == "HTTP/1.0" ? connection.Contains("keep-alive") : !connection.Contains("close");
        }

        /// <summary>Reads one request; null at the end of the connection.</summary>
        private static async Task<HttpRequestData> ReadRequest(BufferedReader reader, NetworkStream stream, TcpClient client)
        {
            string requestLine;
            do
            {
                requestLine = await reader.ReadLineAsync(MaxHeaderBytes).ConfigureAwait(false);
                if (requestLine == null)
                    return null;
            } while (requestLine.Length == 0);

            var parts = requestLine.Split(' ');
            if (parts.Length != 3)
                throw new InvalidDataException("bad request line");
            var request = new HttpRequestData
            {
                Method = parts[0].ToUpperInvariant(),
                RemoteEndPoint = Normalize((IPEndPoint)client.Client.RemoteEndPoint),
                LocalEndPoint = Normalize((IPEndPoint)client.Client.LocalEndPoint),
            };
            string target = parts[1];
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                int pathStart = target.IndexOf('/', "http://".Length);
                target = pathStart < 0 ? "/" : target.Substring(pathStart);
            }
            int question = target.IndexOf('?');
            string rawPath = question < 0 ? target : target.Substring(0, question);
            request.QueryString = question < 0 ? "" : target.Substring(question + 1);
            request.Path = Uri.UnescapeDataString(rawPath);
            request.Version = parts[2].ToUpperInvariant();

            int headerBytes = requestLine.Length;
            string line;
            while ((line = await reader.ReadLineAsync(MaxHeaderBytes).ConfigureAwait(false)) != "")
            {
                if (line == null)
                    return null;
                headerBytes += line.Length;
                if (headerBytes > MaxHeaderBytes)
                    throw new InvalidDataException("headers too long");
                int colon = line.IndexOf(':');
                if (colon > 0)
                    request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }

            if ((request.Headers["Expect"] ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                await stream.WriteAsync(cont, 0, cont.Length).ConfigureAwait(false);
            }

            if ((request.Headers["Transfer-Encoding"] ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var body = new MemoryStream();
                while (true)
                {
                    string sizeLine = await reader.ReadLineAsync(MaxHeaderBytes).ConfigureAwait(false);
                    if (sizeLine == null)
                        return null;
                    int semicolon = sizeLine.IndexOf(';');
                    int size = int.Parse(semicolon < 0 ? sizeLine.Trim() : sizeLine.Substring(0, semicolon).Trim(), NumberStyles.HexNumber);
                    if (size == 0)
                    {
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync(MaxHeaderBytes).ConfigureAwait(false))) { }
                        break;
                    }
                    if (body.Length + size > MaxBodyBytes)
                        throw new InvalidDataException("body too long");
                    var chunk = new byte[size];
                    await reader.ReadExactlyAsync(chunk).ConfigureAwait(false);
                    body.Write(chunk, 0, size);
                    await reader.ReadLineAsync(MaxHeaderBytes).ConfigureAwait(false);
                }
                request.Body = body.ToArray();
            }
            else
            {
                long length;
                if (long.TryParse(request.Headers["Content-Length"], NumberStyles.None, CultureInfo.InvariantCulture, out length) && length > 0)
                {
                    if (length > MaxBodyBytes)
                        throw new InvalidDataException("body too long");
                    request.Body = new byte[length];
                    await reader.ReadExactlyAsync(request.Body).ConfigureAwait(false);
                }
            }
            return request;
        }

        private static IPEndPoint Normalize(IPEndPoint endPoint)
        {
            return endPoint.Address.IsIPv4MappedToIPv6 ? new IPEndPoint(endPoint.Address.MapToIPv4(), endPoint.Port) : endPoint;
        }

        /// <summary>
        /// The whole body is buffered and sent once, with a Content-Length, after the pipeline
        /// ends, so the client sees nothing until then. Under the Microsoft.Owin HttpListener host,
        /// response writes go out on the connection while the middleware is still running.
        /// </summary>
        private static async Task WriteResponse(NetworkStream stream, OwinResponse response, bool keepAlive, bool headOnly)
        {
            byte[] body;
            lock (response.Body)
                body = response.Body.ToArray();
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.StatusCode.ToString(CultureInfo.InvariantCulture)).Append(' ')
                .Append(Reason(response.StatusCode)).Append("\r\n");
            if (response.ContentType != null)
                head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(body.Length.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            // Every response from this stub carries Cache-Control: no-cache, whatever the
            // middleware set. The Microsoft.Owin host adds no such header by itself.
            head.Append("Cache-Control: no-cache\r\n");
            head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            var headBytes = Encoding.ASCII.GetBytes(head.ToString());
            await stream.WriteAsync(headBytes, 0, headBytes.Length).ConfigureAwait(false);
            if (!headOnly && body.Length > 0)
                await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 204: return "No Content";
                case 400: return "Bad Request";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                // Codes missing from this table get the reason phrase "Status" in this stub.
                // HttpListener sends the standard phrase for each code, for example "Unauthorized"
                // for 401.
                default: return "Status";
            }
        }

        /// <summary>Reads lines (CRLF or LF) and byte blocks from a stream through one buffer.</summary>
        private sealed class BufferedReader
        {
            private readonly Stream _stream;
            private readonly byte[] _buffer = new byte[8192];
            private int _pos, _len;

            public BufferedReader(Stream stream) { _stream = stream; }

            private async Task<bool> Fill()
            {
                _pos = 0;
                _len = await _stream.ReadAsync(_buffer, 0, _buffer.Length).ConfigureAwait(false);
                return _len > 0;
            }

            /// <summary>A line without its end; null when the stream ends first.</summary>
            public async Task<string> ReadLineAsync(int maxBytes)
            {
                var line = new MemoryStream();
                while (true)
                {
                    if (_pos == _len && !await Fill().ConfigureAwait(false))
                        return null;
                    int newline = Array.IndexOf(_buffer, (byte)'\n', _pos, _len - _pos);
                    int end = newline < 0 ? _len : newline;
                    line.Write(_buffer, _pos, end - _pos);
                    _pos = newline < 0 ? _len : newline + 1;
                    if (line.Length > maxBytes)
                        throw new InvalidDataException("line too long");
                    if (newline >= 0)
                    {
                        var text = Encoding.UTF8.GetString(line.GetBuffer(), 0, (int)line.Length);
                        return text.EndsWith("\r", StringComparison.Ordinal) ? text.Substring(0, text.Length - 1) : text;
                    }
                }
            }

            public async Task ReadExactlyAsync(byte[] target)
            {
                int done = 0;
                while (done < target.Length)
                {
                    if (_pos == _len && !await Fill().ConfigureAwait(false))
                        throw new IOException("connection closed inside a request body");
                    int n = Math.Min(target.Length - done, _len - _pos);
                    Buffer.BlockCopy(_buffer, _pos, target, done, n);
                    _pos += n;
                    done += n;
                }
            }
        }
    }
}
