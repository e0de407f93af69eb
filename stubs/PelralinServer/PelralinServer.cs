// Stand-in for the Pelralin image-analysis service, which cannot be had here: a small working
// replacement on HttpListener. It serves the paths that app.config names (sign in, API key, session
// links, upload, server log), keeps uploaded JPEG images in memory and serves them back as result
// pages. No image is analysed.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuabeVan.Utilities;

namespace PelralinServer
{
    public class StoredUpload
    {
        public byte[] Image { get; set; }
        public NameValueCollection Metadata { get; set; }
    }

    public class PelralinServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _apiKeys = new Dictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly TextWriter _output;

        public string Address { get; }
        public ConcurrentDictionary<string, StoredUpload> Uploads { get; } = new ConcurrentDictionary<string, StoredUpload>();

        /// <param name="address">Prefix to listen on, ending in a slash, e.g. http://127.0.0.1:5080/</param>
        /// <param name="users">Accepted logins as user:password.</param>
        public PelralinServer(string address, IEnumerable<string> users, TextWriter output)
        {
            Address = address;
            _output = output;
            foreach (var user in users.Select(u => u.Split(new[] { ':' }, 2)))
            {
                _passwords[user[0]] = user[1];
                _apiKeys[user[0]] = Guid.NewGuid().ToString("N");
            }
            _listener.Prefixes.Add(address);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync().ConfigureAwait(false);
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop() => _listener.Stop();

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(new Uri(Address).AbsolutePath.Length);
            var apiUrls = ConfigurationSettings.ApiUrls.Split(new[] { "oemId" }, 2, StringSplitOptions.None);
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            try
            {
                if (path == ConfigurationSettings.Authenticate && request.HttpMethod == "POST")
                {
                    var login = JObject.Parse(Encoding.UTF8.GetString(body));
                    string user = (string)login["username"], password;
                    if (user == null || !_passwords.TryGetValue(user, out password) || password != (string)login["password"])
                        throw new UnauthorizedAccessException("Wrong user name or password.");
                    var token = Guid.NewGuid().ToString("N");
                    _tokens[token] = user;
                    Respond(context, 200, new { token });
                }
                else if (path == ConfigurationSettings.ApiKey && request.HttpMethod == "GET")
                {
                    Respond(context, 200, new { apiKey = _apiKeys[UserOf(request)] });
                }
                else if (path.StartsWith(apiUrls[0]) && path.EndsWith(apiUrls[1]) && path.Length > apiUrls[0].Length + apiUrls[1].Length && request.HttpMethod == "GET")
                {
                    var oemId = path.Substring(apiUrls[0].Length, path.Length - apiUrls[0].Length - apiUrls[1].Length);
                    Respond(context, 200, new
                    {
                        registerUrl = Address + "register?oemId=" + oemId,
                        loginUrl = Address + "login?oemId=" + oemId,
                        landingUrl = Address + "landing?oemId=" + oemId,
                        asiHomeUrl = Address + "dashboard?oemId=" + oemId,
                        odsiHomeUrl = Address + "odsi?oemId=" + oemId,
                    });
                }
                else if (path == ConfigurationSettings.Upload && request.HttpMethod == "POST")
                {
                    if (request.QueryString["userApiKey"] != _apiKeys[UserOf(request)])
                        throw new UnauthorizedAccessException("Wrong API key.");
                    if (body.Length < 2 || body[0] != 0xFF || body[1] != 0xD8)
                    {
                        Respond(context, 400, new { redirectUrl = (string)null, message = "The upload is not a JPEG image." });
                        return;
                    }
                    var id = Guid.NewGuid().ToString("N");
                    var metadata = new NameValueCollection();
                    foreach (var key in request.QueryString.AllKeys.Where(k => k != null && k.StartsWith("metadata-")))
                        metadata[key.Substring("metadata-".Length)] = request.QueryString[key];
                    Uploads[id] = new StoredUpload { Image = body, Metadata = metadata };
                    _output.WriteLine("Stored upload {0}: {1} bytes, cameraId {2}, cameraName {3}, utcTimestamp {4}", id, body.Length, metadata["cameraId"], metadata["cameraName"], metadata["utcTimestamp"]);
                    Respond(context, 200, new { redirectUrl = Address + "results/" + id + "?oemId=" + request.QueryString["oemId"], message = (string)null });
                }
                else if (path.StartsWith("results/") && Uploads.TryGetValue(path.Substring("results/".Length), out var upload))
                {
                    context.Response.ContentType = "image/jpeg";
                    context.Response.OutputStream.Write(upload.Image, 0, upload.Image.Length);
                    context.Response.Close();
                }
                else if (path == ConfigurationSettings.ServerLogApiUrl && request.HttpMethod == "POST")
                {
                    _output.WriteLine("Log: " + Encoding.UTF8.GetString(body));
                    Respond(context, 200, new { });
                }
                else
                {
                    Respond(context, 404, Error("Not found", "No resource at " + path));
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Respond(context, 401, Error("Unauthorized", e.Message));
            }
            catch (Exception e)
            {
                Respond(context, 400, Error("Bad request", e.Message));
            }
        }

        private string UserOf(HttpListenerRequest request)
        {
            var authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !_tokens.TryGetValue(authorization.Substring("Bearer ".Length), out var user))
                throw new UnauthorizedAccessException("Missing or unknown token.");
            return user;
        }

        private static object Error(string message, string description)
        {
            return new { dateTime = DateTime.UtcNow, message, description, fieldErrors = new object[0] };
        }

        private static void Respond(HttpListenerContext context, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// mono PelralinServer.exe http://127.0.0.1:5080/ user:password [user:password ...]
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new PelralinServer(args[0], args.Skip(1), Console.Out);
            server.Start();
            Console.WriteLine("Pelralin stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
