// Stand-in for FX AutoCut Pro's web server, for trying and testing the program on this machine.
// It listens on 127.0.0.1 at the port it is given and:
//  - serves the update manifests ("{channel}.json") and release files in its folder under /updates/;
//  - answers that a licence is required;
//  - as a stand-in for the licence server, refuses every sign-in, renewal and sign-out with a
//    message. It holds no licence key, so it can't issue a licence.
// Start: dotnet run --project stubs/Server -- <port> [folder]   (folder defaults to the current one)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FXAutoCutPro.Stubs
{
    public sealed class StubServer : IDisposable
    {
        public const string Refusal = "This is a stand-in server: it holds no licences, so it refuses every sign-in, renewal and sign-out.";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        public StubServer(int port, string folder)
        {
            _folder = Path.GetFullPath(folder);
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Loop);
        }

        public string Url { get; }

        public static void Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: StubServer <port> [folder]");
                return;
            }
            using var server = new StubServer(port, args.Length > 1 ? args[1] : ".");
            Console.WriteLine("Stand-in server on " + server.Url + " serving " + server._folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() { _listener.Close(); }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception ex) { Send(context.Response, 500, new { message = ex.Message }); }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var post = request.HttpMethod == "POST";
            if (!post && path.StartsWith("/updates/"))
            {
                var name = Uri.UnescapeDataString(path.Substring("/updates/".Length));
                var file = Path.Combine(_folder, name);
                // Plain file names only: nothing outside the folder is served.
                if (name.Length == 0 || Path.GetFileName(name) != name || !File.Exists(file))
                {
                    Send(context.Response, 404, new { message = "No such file: " + name });
                    return;
                }
                var bytes = File.ReadAllBytes(file);
                context.Response.ContentType = name.EndsWith(".json") ? "application/json" : "application/octet-stream";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            else if (!post && path == "/api/licence/required") Send(context.Response, 200, new { required = true });
            else if (post && path == "/api/device/start")
            {
                // A code is handed out so the program can show it; its approval is then refused.
                var origin = request.Url.GetLeftPart(UriPartial.Authority);
                Send(context.Response, 200, new
                {
                    deviceCode = Guid.NewGuid().ToString("N"),
                    userCode = Random.Shared.Next(1000, 10000) + "-" + Random.Shared.Next(1000, 10000),
                    verificationUrl = origin + "/device",
                    interval = 1,
                    expiresIn = 300,
                });
            }
            else if (post && path == "/api/device/poll") Send(context.Response, 200, new { status = "denied", message = Refusal });
            else if (post && (path == "/api/licence/refresh" || path == "/api/licence/signout")) Send(context.Response, 403, new { message = Refusal });
            else if (!post && path == "/device") Send(context.Response, 200, new { message = Refusal });
            else Send(context.Response, 404, new { message = "Not found: " + request.HttpMethod + " " + path });
        }

        private static void Send(HttpListenerResponse response, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
