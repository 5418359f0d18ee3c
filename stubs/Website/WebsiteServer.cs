// Stand-in for the collection's website (it cannot be had here): the API under /api/v1/ that
// CapPerformer's ConnectWithWebsiteService calls, for one user, with the caps kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common.Dtos;
using Common.Utils;
using Newtonsoft.Json;

namespace Website
{
    public class WebsiteServer : IDisposable
    {
        private const string ApiRoot = "/api/v1/";

        private readonly List<CollectionCapDto> _caps = new List<CollectionCapDto>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _password;
        private readonly string _token = Guid.NewGuid().ToString("N");
        private readonly string _username;

        /// <param name="prefix">The address to listen on, e.g. http://127.0.0.1:5000/</param>
        public WebsiteServer(string prefix, string username, string password)
        {
            _listener.Prefixes.Add(prefix);
            _username = username;
            _password = password;
        }

        public CollectionMenuEntryDto Catalogs { get; private set; }

        public WebsiteInformationDto WebsiteInformation { get; private set; }

        public void Dispose()
        {
            _listener.Close();
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Respond(context);
            }
        }

        private void Respond(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var path = context.Request.Url.AbsolutePath;
            var route = path.Contains(ApiRoot) ? path.Substring(path.IndexOf(ApiRoot) + ApiRoot.Length) : path;
            var (status, answer) = Answer(route, context.Request.Headers["Authorization"], body);

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer.StartsWith("{") || answer.StartsWith("[") ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int status, string answer) Answer(string route, string authorization, string body)
        {
            if (route == "Authentication/Authenticate")
            {
                var user = JsonConvert.DeserializeObject<UserDto>(body);
                return user?.Username == _username && user?.Password == _password
                    ? (200, JsonConvert.SerializeObject(new UserDto { Username = _username, Token = _token }))
                    : (401, "Wrong username or password");
            }
            if (authorization != "Bearer " + _token)
            {
                return (401, "Not authenticated");
            }

            lock (_caps)
            {
                switch (route)
                {
                    case "Collection/GetAllCaps":
                        return (200, JsonConvert.SerializeObject(_caps));
                    case "Collection/AddOrUpdateCap":
                    {
                        var cap = JsonConvert.DeserializeObject<CollectionCapDto>(body);
                        cap.Path = CapPathHelper.UnifyPath(cap.Path);
                        var index = IndexOf(cap);
                        if (index >= 0)
                        {
                            _caps[index] = cap;
                            return (200, "Updated");
                        }
                        _caps.Add(cap);
                        return (200, "Added");
                    }
                    case "Collection/DeleteCap":
                    {
                        var index = IndexOf(JsonConvert.DeserializeObject<CollectionCapDto>(body));
                        if (index < 0)
                        {
                            return (404, "Cap not found");
                        }
                        _caps.RemoveAt(index);
                        return (200, "Deleted");
                    }
                    case "Collection/UpdateCatalogs":
                        Catalogs = JsonConvert.DeserializeObject<CollectionMenuEntryDto>(body);
                        return (200, "Updated");
                    case "Collection/UpdateWebsiteInformation":
                        WebsiteInformation = JsonConvert.DeserializeObject<WebsiteInformationDto>(body);
                        return (200, "Updated");
                    default:
                        return (404, "Unknown address " + route);
                }
            }
        }

        /// <summary>
        /// A stored cap is the same cap when it has the same checksum, or the same path and file
        /// name.
        /// </summary>
        private int IndexOf(CollectionCapDto cap)
        {
            return _caps.FindIndex(x => x.CheckSum == cap.CheckSum ||
                                        (x.Path == CapPathHelper.UnifyPath(cap.Path) && x.FileName == cap.FileName));
        }
    }
}
