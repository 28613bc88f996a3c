// Stand-in for the world time API's server: HTTP on 127.0.0.1, answering GET /api/ip with the
// API's JSON, whose utc_datetime is this machine's clock plus the offset a run sets; it can also
// be told to answer another status.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace CALDATO.Xamarin.Common.StandIns
{
    /// <summary>
    /// Answers GET /api/ip on a loopback port from a loop the constructor starts: other requests
    /// get 404, a non-OK Status is sent without a body, and otherwise JSON timed at this clock plus
    /// Offset is sent, until Dispose closes the listener.
    /// </summary>
    public sealed class WorldTimeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public WorldTimeServer(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/api/ip";
        public TimeSpan Offset { get; set; }
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var response = context.Response;
                if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/api/ip")
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                else if (Status != HttpStatusCode.OK)
                    response.StatusCode = (int)Status;
                else
                {
                    var utc = DateTimeOffset.UtcNow.Add(Offset);
                    var body = Encoding.UTF8.GetBytes("{\"abbreviation\":\"UTC\",\"client_ip\":\"127.0.0.1\"," +
                        $"\"datetime\":\"{utc:yyyy-MM-ddTHH:mm:ss.ffffff}+00:00\",\"timezone\":\"Etc/UTC\"," +
                        $"\"unixtime\":{utc.ToUnixTimeSeconds()},\"utc_datetime\":\"{utc:yyyy-MM-ddTHH:mm:ss.ffffff}+00:00\",\"utc_offset\":\"+00:00\"}}");
                    response.ContentType = "application/json; charset=utf-8";
                    await response.OutputStream.WriteAsync(body);
                }
                response.Close();
            }
        }

        /// <summary>A loopback port that is free now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }
}
