using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// The program's web server: its address, and the JSON calls that the licence service and the
    /// updater share. A refusal throws with the server's own message.
    /// </summary>
    public static class PlatformClient
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// ServerUrl of the settings in use, read on each call, without a trailing slash.
        /// </summary>
        public static string Server
        {
            get { return (SettingsManager.Current.ServerUrl ?? "").Trim().TrimEnd('/'); }
        }

        /// <summary>
        /// True for the server itself and the addresses below its "/"; a host that only starts
        /// with the same text does not pass.
        /// </summary>
        public static bool IsAllowedServer(string url)
        {
            var server = Server;
            if (string.IsNullOrEmpty(url) || server.Length == 0) return false;
            return string.Equals(url, server, StringComparison.OrdinalIgnoreCase)
                || url.StartsWith(server + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static async Task<T> GetAsync<T>(string path, CancellationToken token = default)
        {
            using var response = await Http.GetAsync(Server + path, token).ConfigureAwait(false);
            return await ReadAsync<T>(response, token).ConfigureAwait(false);
        }

        internal static async Task<T> PostAsync<T>(string path, object body, CancellationToken token = default)
        {
            using var response = await Http.PostAsJsonAsync(Server + path, body, Json, token).ConfigureAwait(false);
            return await ReadAsync<T>(response, token).ConfigureAwait(false);
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken token)
        {
            var text = await response.Content.ReadAsStringAsync(token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string message = null;
                try
                {
                    using var doc = JsonDocument.Parse(text);
                    if (doc.RootElement.TryGetProperty("message", out var m)) message = m.GetString();
                }
                catch (JsonException) { }
                throw new InvalidOperationException(message ?? "The server answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ".");
            }
            return JsonSerializer.Deserialize<T>(text, Json);
        }
    }
}
