using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.DataModel;
using Microsoft.Win32;
using SampleProject;
using Xunit;

namespace DeskUpdate.Tests
{
    [Collection("ducmd")]
    public class DucmdWebTests
    {
        /// <summary>
        /// The catalogue change runs on project[1] before the server is created, so the server
        /// serves the changed data. The caller owns and disposes both objects it gets back.
        /// </summary>
        private static (Ducmd, UpdateServer) Start(Action<string> changeCatalogue = null)
        {
            var ducmd = new Ducmd();
            var project = ducmd.SampleProject();
            changeCatalogue?.Invoke(project[1]);
            var server = new UpdateServer(project[1], project[3]);
            ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = server.Uri;
            return (ducmd, server);
        }

        private static bool RuntimeInstalled() => DucmdInstallTests.RuntimeInstalled();

        [Fact]
        public void List_web_lists_the_server_s_packages_for_this_machine()
        {
            var (ducmd, server) = Start();
            using (ducmd)
            using (server)
            {
                var (exitCode, output, _) = ducmd.Run("/list", "/web");
                Assert.Equal(0, exitCode);
                // Each output line holding "[ID]" is trimmed and split on spaces, and the second
                // word is taken. For example, "[ID] S0004 - Sample Runtime" gives S0004.
                Assert.Equal(new[] { "S0001", "S0002", "S0004", "S0005", "0" },
                    output.Split('\n').Where(l => l.Contains("[ID]")).Select(l => l.Trim().Split(' ')[1]));
                // The path carries the sample machine's board, OS and architecture. The
                // unknown-machine test changes the board to get error 101.
                Assert.Contains("GET /api/v1/systems/D3xx-A/W10/AMD64?", server.Log);
            }
        }

        [Fact]
        public void Install_web_downloads_checks_and_installs_the_package()
        {
            var (ducmd, server) = Start();
            using (ducmd)
            using (server)
            {
                var (exitCode, output, _) = ducmd.Run("/install", "/web", "/pack:S0004");
                Assert.Equal(0, exitCode);
                Assert.Contains("Installation completed", output);
                Assert.True(RuntimeInstalled());
                Assert.Contains("GET /api/v1/download/packageurl?id=S0004", server.Log);
                Assert.Contains("download of S0004.exe by deskupdate", server.Log);
                // "refused" must not appear in the log, so the download was accepted on the first
                // try.
                Assert.DoesNotContain("refused", server.Log);
            }
        }

        [Fact]
        public void A_download_whose_signature_does_not_verify_is_refused()
        {
            var (ducmd, server) = Start();
            using (ducmd)
            using (server)
            {
                var package = Path.Combine(ducmd.AppFolder, "project", "Packages", "S0004.exe");
                var bytes = File.ReadAllBytes(package);
                // XOR with 0xFF flips every bit of byte 3000, so the served file always differs
                // from what was signed.
                bytes[3000] ^= 0xFF;
                File.WriteAllBytes(package, bytes);

                var (exitCode, _, error) = ducmd.Run("/install", "/web", "/pack:S0004");
                Assert.Equal(Ducmd.ExitCodeOf(804), exitCode);
                Assert.Contains("Error 804: The signature of ", error);
                // A download that fails verification must not be installed.
                Assert.False(RuntimeInstalled());
            }
        }

        [Fact]
        public void No_server_or_an_unknown_machine_is_an_error()
        {
            using var ducmd = new Ducmd();
            // FreePort gives a port with no listener, so the connection fails with 334.
            ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = $"http://127.0.0.1:{UpdateServer.FreePort()}/";
            var (exitCode, _, error) = ducmd.Run("/list", "/web");
            Assert.Equal(Ducmd.ExitCodeOf(334), exitCode);
            Assert.Contains("Error 334: Could not connect to the remote server.", error);

            var (other, server) = Start();
            using (other)
            using (server)
            {
                // A board product the server does not know leads to 101.
                other.Machine(m => m["Wmi"]["BASEBOARD"]["Product"] = "Q7zz-C");
                (exitCode, _, error) = other.Run("/list", "/web");
                Assert.Equal(Ducmd.ExitCodeOf(101), exitCode);
                Assert.Contains("Error 101: The system was not found.", error);
            }
        }

        [Fact]
        public void A_newer_DeskUpdate_on_the_server_requires_an_update()
        {
            // Of the two added versions, 2.1.0 is the newest, so it is the one named in the
            // message and the reason for 102.
            var (ducmd, server) = Start(db =>
            {
                using var ctx = Sample.Open(db);
                ctx.DeskUpdateVersions.Add(new DuDeskUpdateVersion { Version = "1.0.0", VersionDate = new DateTime(2023, 1, 1) });
                ctx.DeskUpdateVersions.Add(new DuDeskUpdateVersion { Version = "2.1.0", VersionDate = new DateTime(2024, 6, 1) });
                ctx.SaveChanges();
            });
            using (ducmd)
            using (server)
            {
                var (exitCode, _, error) = ducmd.Run("/list", "/web");
                Assert.Equal(Ducmd.ExitCodeOf(102), exitCode);
                Assert.Contains("DeskUpdate 2.1.0 is available.", error);
                Assert.Contains("Error 102: A newer version of DeskUpdate is required.", error);
            }
        }

        [Fact]
        public void A_configured_proxy_carries_the_requests_with_its_credentials()
        {
            var (ducmd, server) = Start();
            using (ducmd)
            using (server)
            using (var proxy = new Proxy("proxyuser", "proxy-Secret", server.Port))
            {
                // A name that only the proxy knows: requests for 127.0.0.1 itself never use a proxy.
                ducmd.Environment["DUCMD_DUCMD__RemoteDataSources__0__ServerUri"] = $"http://{Proxy.Alias}:{server.Port}/";
                // Only the second piece is an interpolated string, so its doubled braces become
                // single ones: "}} }} }}" is written as "} } }", which closes Proxy, DUCMD and the
                // root object.
                File.WriteAllText(ducmd.SettingsFile, "{ \"DUCMD\": { \"Proxy\": { \"ProxyType\": \"MANUAL\", " +
                    $"\"ProxyAddress\": \"{proxy.Uri}\", \"UserName\": \"proxyuser\" }} }} }}");
                // The password is added by /sppwd, so ducmd reads it back from the encrypted
                // store.
                Assert.Equal(0, ducmd.Run("/sppwd", "proxy-Secret").ExitCode);

                var (exitCode, output, _) = ducmd.Run("/list", "/web");
                Assert.Equal(0, exitCode);
                Assert.Contains("[ID] S0004 - Sample Runtime", output);
                // With a proxy, the request line carries the absolute URL, so RawUrl shows the
                // Alias host. Both the load balancer and the systems requests must have gone
                // through the proxy.
                Assert.Contains($"http://{Proxy.Alias}:{server.Port}/api/v1/loadbalancer", proxy.Forwarded);
                Assert.Contains($"http://{Proxy.Alias}:{server.Port}/api/v1/systems/D3xx-A/W10/AMD64", proxy.Forwarded);
            }
        }

        /// <summary>
        /// A forwarding HTTP proxy on 127.0.0.1 that asks for Basic proxy credentials and knows the
        /// update server as Alias.
        /// </summary>
        private sealed class Proxy : IDisposable
        {
            /// <summary>
            /// Host name ducmd is given for the server. Only this proxy resolves it, by rewriting
            /// it to 127.0.0.1.
            /// </summary>
            public const string Alias = "deskupdate.test";
            private readonly string _server;
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// UseProxy is false, so forwarded requests go straight to the server and never through
            /// a system proxy.
            /// </summary>
            private readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false });
            /// <summary>
            /// The exact header value expected. The comparison is ordinal, so any other spelling is
            /// refused.
            /// </summary>
            private readonly string _credentials;
            /// <summary>
            /// Guarded by a lock because Forward runs on several pool threads at once.
            /// </summary>
            private readonly StringBuilder _forwarded = new StringBuilder();

            public Proxy(string user, string password, int serverPort)
            {
                _server = $"127.0.0.1:{serverPort}";
                // For example, user "a" with password "b" gives "Basic YTpi", the base64 of "a:b".
                _credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
                var port = UpdateServer.FreePort();
                Uri = $"http://127.0.0.1:{port}/";
                _listener.Prefixes.Add($"http://*:{port}/");
                _listener.Start();
                // Serve runs in the background and is not awaited. It ends when the listener
                // stops.
                Task.Run(Serve);
            }

            public string Uri { get; }

            public string Forwarded { get { lock (_forwarded) return _forwarded.ToString(); } }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Stopping the listener in Dispose makes GetContextAsync throw, which ends the
                    // loop here.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Each request runs on its own task, so a slow forward does not block
                    // accepting the next one.
                    _ = Task.Run(() => Forward(context));
                }
            }

            private async Task Forward(HttpListenerContext context)
            {
                var response = context.Response;
                // A missing or different header gets 407 with a Basic challenge, the status that
                // makes an HTTP client retry with proxy credentials.
                if (context.Request.Headers["Proxy-Authorization"] != _credentials)
                {
                    response.StatusCode = 407;
                    response.AddHeader("Proxy-Authenticate", "Basic realm=\"proxy\"");
                    response.Close();
                    return;
                }

                var target = context.Request.RawUrl;
                // Recorded only after the credentials pass, so the 407 challenges never appear in
                // Forwarded.
                lock (_forwarded) _forwarded.AppendLine(target);
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod),
                    target.Replace($"//{Alias}:", "//127.0.0.1:"));
                // Only X- headers and Authorization are copied. Host and the rest are left to
                // HttpClient.
                foreach (var name in context.Request.Headers.AllKeys.Where(n => n.StartsWith("X-") || n == "Authorization"))
                {
                    request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
                }

                // A request body is streamed on with its Content-Type.
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                }

                var answer = await _client.SendAsync(request);
                var body = await answer.Content.ReadAsByteArrayAsync();
                if (answer.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var port = _server.Substring(_server.IndexOf(':'));
                    body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace(_server, Alias + port));
                }

                // Only the status, content type and length are copied back. Other response headers
                // are dropped.
                response.StatusCode = (int)answer.StatusCode;
                response.ContentType = answer.Content.Headers.ContentType?.ToString();
                response.ContentLength64 = body.Length;
                await response.OutputStream.WriteAsync(body, 0, body.Length);
                response.Close();
            }

            public void Dispose()
            {
                // Stopping the listener ends Serve. Forwards still running can then fail on their
                // closed contexts.
                _listener.Stop();
                _client.Dispose();
            }
        }
    }
}
