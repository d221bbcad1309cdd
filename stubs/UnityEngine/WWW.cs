// Stand-in for the Unity engine's WWW and WWWForm: real HTTP requests made in the background.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        static int pending;
        volatile bool done;
        string body = "";
        Dictionary<string, string> headers = new Dictionary<string, string>();

        /// <summary>How many requests are still waiting for an answer.</summary>
        public static int Pending => Volatile.Read(ref pending);

        /// <summary>GET, or POST of postData, with the given headers.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Interlocked.Increment(ref pending);
            Send(url, postData, headers);
        }

        public bool isDone => done;
        public string text => body;
        public Dictionary<string, string> responseHeaders => headers;

        async void Send(string url, byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (var h in requestHeaders ?? new Dictionary<string, string>()) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await client.SendAsync(request);
                var answer = await response.Content.ReadAsStringAsync();
                var received = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
                received["STATUS"] = $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}";
                body = answer;
                headers = received;
            }
            catch (Exception)
            {
                // A failed connection leaves empty text and no headers.
                body = "";
                headers = new Dictionary<string, string>();
            }
            finally
            {
                done = true;
                Interlocked.Decrement(ref pending);
            }
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }
}
