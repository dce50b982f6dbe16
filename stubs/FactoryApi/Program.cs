// Stand-in for the factory web API and the firmware package server, which can't be had here: a
// small HTTP server on 127.0.0.1 that keeps the factory users and devices in a JSON file and
// serves a folder of packages (fwinfo.xml, package files, release notes) under /files/.
//
//   dotnet run --project stubs/FactoryApi -- <port> <factory.json> <files folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace FactoryApi
{
    public class FactoryData
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Device> Devices { get; set; } = new List<Device>();
    }

    public class User
    {
        public string name { get; set; }
    }

    public class Device
    {
        public long Serial { get; set; }
        public string Type { get; set; }
        public int Status { get; set; }
        public string Version { get; set; }
        public uint? Mac { get; set; }
        public string User { get; set; }
    }

    public class Server : IDisposable
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _dataFile;
        private readonly string _files;
        private readonly object _lock = new object();

        public Server(int port, string dataFile, string files)
        {
            _dataFile = dataFile;
            _files = files;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public FactoryData Load() => JsonSerializer.Deserialize<FactoryData>(File.ReadAllText(_dataFile));

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch { return; }
                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath.Trim('/').Split('/');
                object result = null;
                int code = 200;
                if (path[0] == "files")
                {
                    var file = Path.Combine(_files, Path.Combine(path.Skip(1).Select(Uri.UnescapeDataString).ToArray()));
                    if (!Path.GetFullPath(file).StartsWith(Path.GetFullPath(_files)) || !File.Exists(file))
                        code = 404;
                    else
                    {
                        var bytes = File.ReadAllBytes(file);
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                        response.Close();
                        return;
                    }
                }
                else if (path[0] == "api")
                {
                    lock (_lock)
                        result = Api(request, path, out code);
                }
                else
                    code = 404;
                response.StatusCode = code;
                response.ContentType = "application/json";
                var json = JsonSerializer.SerializeToUtf8Bytes(result, Options);
                response.OutputStream.Write(json, 0, json.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private object Api(HttpListenerRequest request, string[] path, out int code)
        {
            code = 200;
            var data = Load();
            switch (path.Length > 1 ? path[1] : "")
            {
                case "check":
                    return data.Users.Any(u => u.name == request.QueryString["user"]);
                case "users":
                    return data.Users;
                case "devices" when path.Length == 2:
                    return new { Items = data.Devices.Where(d => d.Type == request.QueryString["type"]) };
                case "devices" when path.Length == 4 && request.HttpMethod == "POST":
                    var body = JsonNode.Parse(request.InputStream);
                    var device = data.Devices.FirstOrDefault(d => d.Serial.ToString() == path[2] && d.Type == (string)body["type"]);
                    if (device == null)
                    {
                        code = 404;
                        return "Unknown device";
                    }
                    if (path[3] == "version")
                        device.Version = (string)body["version"];
                    else if (path[3] == "mac")
                        device.Mac = (uint)body["mac"];
                    else
                    {
                        code = 404;
                        return null;
                    }
                    device.User = (string)body["user"];
                    File.WriteAllText(_dataFile, JsonSerializer.Serialize(data, Options));
                    return device;
            }
            code = 404;
            return null;
        }

        public void Dispose() => _listener.Close();

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: FactoryApi <port> <factory.json> <files folder>");
                Environment.Exit(2);
            }
            using (var server = new Server(int.Parse(args[0]), args[1], args[2]))
            {
                server.Start();
                Console.WriteLine($"Factory API on http://127.0.0.1:{args[0]}/ (files from {args[2]})");
                Task.Delay(-1).Wait();
            }
        }
    }
}
