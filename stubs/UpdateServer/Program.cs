// Stand-in for the update web service that ducmd reaches with /web: an HTTP server on 127.0.0.1
// that serves the routes of IDataServiceAbstraction, IDownloadAccess and the load balancer from a
// catalogue (a project database, read through the project's own LocalDataAccess) and a folder of
// package files, which it hands out behind Basic authentication. Each request is logged to the
// standard output.
//   UpdateServer <port> <catalogue Du.db> <package folder> [<user> <password>]
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.LocalData;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace UpdateServer
{
    internal static class Program
    {
        private static LocalDataAccess _catalogue;
        private static DatabaseGenerator _database;
        private static string _packages;
        private static string _user = "deskupdate";
        private static string _password = "download";
        private static string _baseUri;

        private static int Main(string[] args)
        {
            if (args.Length != 3 && args.Length != 5)
            {
                Console.Error.WriteLine("usage: UpdateServer <port> <catalogue Du.db> <package folder> [<user> <password>]");
                return 1;
            }

            var work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "updateserver-" + Guid.NewGuid().ToString("N"), "cache"));
            _database = new DatabaseGenerator(Path.GetFullPath(args[1]), work.FullName);
            _catalogue = new LocalDataAccess(_database, NullLogger<LocalDataAccess>.Instance);
            _packages = Path.GetFullPath(args[2]);
            if (args.Length == 5)
            {
                _user = args[3];
                _password = args[4];
            }

            _baseUri = $"http://127.0.0.1:{int.Parse(args[0])}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(_baseUri);
            listener.Start();
            Console.WriteLine($"Listening on {_baseUri}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Handle(context));
            }
        }

        private static async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var query = request.QueryString;
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery}");
            try
            {
                object result = await Route(request, path, query, context.Response);
                if (result is Responded)
                {
                    return;
                }

                if (result is NotFound)
                {
                    Respond(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    return;
                }

                Respond(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));
            }
            catch (Exception e)
            {
                Console.WriteLine($"  failed: {e}");
                Respond(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        private sealed class NotFound { }

        private sealed class Responded { }

        private static async Task<object> Route(HttpListenerRequest request, string[] path, NameValueCollection query, HttpListenerResponse response)
        {
            // path[0] is empty: the path starts with '/'.
            var route = string.Join("/", path.Skip(1).Take(3)).ToLowerInvariant();
            switch (route)
            {
                case "api/v1/loadbalancer":
                    return new ServiceDescription { ServerUri = _baseUri, LoggingRequired = false };
                case "api/v1/systems" when request.HttpMethod == "GET" && path.Length == 4:
                    return await _catalogue.QueryAllSystemsAsync();
                case "api/v1/systems/bulk" when request.HttpMethod == "POST":
                    using (var reader = new StreamReader(request.InputStream))
                    {
                        return await _catalogue.QuerySelectedSystemsWithPackagesAsync(
                            JsonConvert.DeserializeObject<Guid[]>(reader.ReadToEnd()));
                    }
                case "api/v1/operatingsystems":
                    return await _catalogue.QueryOperatingSystems();
                case "api/v1/update":
                    return await _catalogue.QueryForDeskUpdateVersionAsync(path[4]);
            }

            if (route == "api/v1/systems" && path.Length == 7)
            {
                var system = await _catalogue.QuerySystemAsync(new SystemInformation
                {
                    Board = path[4], OS = path[5], Architecture = path[6], Version = query["version"],
                    Manufacturer = query["manufacturer"], MarketingName = query["marketingName"], BuildNumber = query["buildNumber"],
                });
                return (object)system ?? new NotFound();
            }

            if (route == "api/v1/bios" && path.Length == 6)
            {
                var id = Guid.Parse(path[5]);
                if (path[4] == "list")
                {
                    return await _catalogue.QueryBiosPackages(id, Date(query["startDate"]));
                }

                var update = await _catalogue.QueryBiosUpdatePackage(id, Date(query["biosDate"]) ?? DateTime.MinValue, query["smBiosVersion"]);
                return (object)update ?? new NotFound();
            }

            if (route == "api/v1/download" && path.Length == 5)
            {
                var fileName = await DownloadFileName(path[4].ToLowerInvariant(), query);
                if (fileName == null || !File.Exists(Path.Combine(_packages, fileName)))
                {
                    return new NotFound();
                }

                return new DownloadUrl
                {
                    FileName = fileName, Url = "packages/" + Uri.EscapeDataString(fileName),
                    AuthenticationType = AuthenticationType.Basic, UserName = _user, Password = _password,
                };
            }

            if (path.Length == 3 && path[1] == "packages")
            {
                ServePackage(request, path[2], response);
                return new Responded();
            }

            return new NotFound();
        }

        private static async Task<string> DownloadFileName(string kind, NameValueCollection query)
        {
            switch (kind)
            {
                case "packageurl":
                    return (await _catalogue.QueryPackageAsync(query["id"]))?.File?.FileName;
                case "deskupdatepackageurl":
                    return $"DeskUpdate_{query["version"]}.{(bool.Parse(query["retrieveSetup"]) ? "exe" : "zip")}";
                case "biospackageurl":
                    using (var ctx = _database.CreateDataContext())
                    {
                        var softwareId = Guid.Parse(query["softwareID"]);
                        var bios = await ctx.DeskFlashInstantPackages.FirstOrDefaultAsync(b => b.SoftwareID == softwareId);
                        return bios == null ? null : $"{bios.SoftwareID}.{bios.CompressedFileExtension}";
                    }
                default:
                    return null;
            }
        }

        private static void ServePackage(HttpListenerRequest request, string fileName, HttpListenerResponse response)
        {
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{_user}:{_password}"));
            if (request.Headers["Authorization"] != expected)
            {
                Console.WriteLine($"  refused download of {fileName}: not authorized");
                response.AddHeader("WWW-Authenticate", "Basic realm=\"packages\"");
                Respond(response, 401, "text/plain", Encoding.UTF8.GetBytes("not authorized"));
                return;
            }

            var file = Path.Combine(_packages, Path.GetFileName(fileName));
            if (!File.Exists(file))
            {
                Respond(response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }

            Console.WriteLine($"  download of {fileName} by {_user}");
            Respond(response, 200, "application/octet-stream", File.ReadAllBytes(file));
        }

        private static DateTime? Date(string value) => string.IsNullOrEmpty(value)
            ? (DateTime?)null
            : DateTime.Parse(value, CultureInfo.InvariantCulture);

        private static void Respond(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }
    }
}
