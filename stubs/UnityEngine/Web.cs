// Stand-in of Unity's PlayerPrefs (saved to one file under STANDIN_DATA) and of WWW and WWWForm
// (real HTTP; with STANDIN_SERVER set, every http/https request goes to that base URL instead,
// keeping its path and query).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Changes stay in memory until Save writes them. Unity also saves PlayerPrefs by itself when
    /// the application quits, which nothing here does, so Reload drops whatever was not saved.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        public static string FilePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".scopa-standin");
                return Path.Combine(dir, "PlayerPrefs.json");
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }

        static string Get(string key, char type) { return Values.TryGetValue(key, out var v) && v.Length > 0 && v[0] == type ? v.Substring(2) : null; }

        public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v); }
        public static void SetInt(string key, int value) { Values[key] = "i:" + value; }
        public static string GetString(string key, string defaultValue = "") { return Get(key, 's') ?? defaultValue; }
        public static void SetString(string key, string value) { Values[key] = "s:" + value; }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        /// <summary>Forgets what is in memory, so the next read loads the file again (a new start).</summary>
        public static void Reload() { values = null; }
    }

    public class WWWForm
    {
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string fileName, string mime)> files = new List<(string, byte[], string, string)>();
        readonly string boundary = "----standin" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { fields.Add((fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Hashtable headers
        {
            get
            {
                return new Hashtable { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" } };
            }
        }

        public byte[] data
        {
            get
            {
                if (files.Count == 0)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(f.value))));
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n" + f.value + "\r\n");
                foreach (var f in files)
                {
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mime + "\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    Write("\r\n");
                }
                Write("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// One HTTP request: GET without post data, POST with it (as a urlencoded form unless the headers
    /// say otherwise). isDone waits for the answer, so a script that polls it sees the request
    /// finish in the frame it first asks.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All });
        readonly Task task;
        byte[] bytes_ = new byte[0];
        string error_;
        Texture2D texture_;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (string)e.Value)) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Route(url));
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    request.Content ??= new ByteArrayContent(new byte[0]);
                    request.Content.Headers.Remove(h.Key);
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            task = Send(request);
        }

        /// <summary>The URL the request really goes to: the same path and query on STANDIN_SERVER when it is set.</summary>
        public static string Route(string url)
        {
            var server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return url;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using var response = await client.SendAsync(request);
                bytes_ = await response.Content.ReadAsByteArrayAsync();
                if ((int)response.StatusCode >= 400) error_ = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { error_ = e.InnerException?.Message ?? e.Message; }
        }

        public string url { get; }
        /// <summary>
        /// Unity's isDone returns at once, but this one blocks for up to 30 seconds. A request
        /// still running after that reads as not done, with a null error and empty bytes.
        /// </summary>
        public bool isDone { get { task.Wait(TimeSpan.FromSeconds(30)); return task.IsCompleted; } }
        public string error { get { return isDone ? error_ : null; } }
        public byte[] bytes { get { return isDone ? bytes_ : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return texture_ ??= isDone ? Texture2D.Decode(bytes_) : null; } }
    }
}
