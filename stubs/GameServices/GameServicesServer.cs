// Stand-in for the game-services server: a small HTTP server on 127.0.0.1 that answers the game's api routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace GameServices
{
    public sealed class GameServicesServer : IDisposable
    {
        const string ApiPath = "/standalone/api/";
        readonly HttpListener listener = new HttpListener();
        readonly string registerKey, loginKey, levelDataKey;
        readonly Dictionary<string, int> players = new Dictionary<string, int>();
        readonly List<string> served = new List<string>();

        /// <summary>Starts on a free port; the keys name the register, login and level-data routes.</summary>
        public GameServicesServer(string registerKey, string loginKey, string levelDataKey)
        {
            this.registerKey = registerKey;
            this.loginKey = loginKey;
            this.levelDataKey = levelDataKey;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            ApiUri = $"http://127.0.0.1:{port}{ApiPath}";
            Task.Run(Serve);
        }

        /// <summary>The api address, for IE_DataServices.s_ApiUri.</summary>
        public string ApiUri { get; }

        /// <summary>One line per request served: method, route and query.</summary>
        public string[] Served()
        {
            lock (served) return served.ToArray();
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string route = request.Url.AbsolutePath;
            string query = request.HttpMethod == "POST"
                ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()
                : request.Url.Query.TrimStart('?');
            query = Uri.UnescapeDataString(query);
            string line = $"{request.HttpMethod} {route} {query}";
            lock (served) served.Add(line);
            Console.WriteLine("[server] " + line);

            var (status, body) = Route(route.StartsWith(ApiPath) ? route.Substring(ApiPath.Length) : null, query, request.Headers["eduKey"]);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        (int, string) Route(string key, string query, string eduKey)
        {
            if (string.IsNullOrEmpty(eduKey)) return (403, "");
            if (key == "ping") return (200, "OK");
            if (key == registerKey)
            {
                string device = HttpUtility.ParseQueryString(query)["b"] ?? "";
                lock (players)
                {
                    if (!players.TryGetValue(device, out int id)) players[device] = id = players.Count + 1;
                    return (200, "{\"e\":\"" + id + "\"}");
                }
            }
            if (key == loginKey || key == levelDataKey) return (200, "OK");
            return (404, "");
        }

        public void Dispose() => listener.Close();
    }
}
