/*
 * Tests the remote-data client against an HttpListener on a free loopback port, which the
 * constructor starts and Dispose stops. A background loop records each request's raw URL with its
 * Authorization, Range and logging-permission headers in a queue. It answers any path ending in
 * loadbalancer itself, with JSON that points back to the same listener, and passes every other
 * request to the _answer delegate a test sets before calling the client. Tests then check the
 * returned data or error codes and the recorded request lines, and _balancerDown lets a test make
 * the load balancer fail.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.DataAdapter;
using Cyronor.Base.DataModel;
using Cyronor.Base.Tools;
using Cyronor.RemoteData;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// The rules of the web client: choosing the server, 404 and 420 answers, resumed downloads and
    /// the download's authentication, against a scripted server on 127.0.0.1.
    /// </summary>
    [Collection("ducmd")]
    public class RemoteRuleTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Filled from the Serve loop's thread and read by the tests. Each entry reads "rawurl
        /// auth=... range=... logging=...", so an assertion can match a prefix such as
        /// "/files/p.exe auth= range=bytes=100-1000 ".
        /// </summary>
        private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
        /// <summary>
        /// Each test must set this before it triggers any request other than the load-balancer
        /// query, because Serve calls it for all of those.
        /// </summary>
        private Func<HttpListenerRequest, (int Status, string Body)> _answer;
        /// <summary>
        /// When true the load-balancer answer has status 500 but keeps the same body.
        /// </summary>
        private bool _balancerDown;

        public RemoteRuleTests()
        {
            // An HttpListener prefix must end with a slash, and the load balancer sends this same
            // string back as ServerUri.
            Uri = $"http://127.0.0.1:{UpdateServer.FreePort()}/";
            _listener.Prefixes.Add(Uri);
            _listener.Start();
            // Serve runs unawaited and ends when Dispose stops the listener and the pending
            // GetContextAsync throws.
            Task.Run(Serve);
        }

        private string Uri { get; }

        public void Dispose() => _listener.Stop();

        private async Task Serve()
        {
            // Requests are handled one at a time, because the next GetContextAsync is awaited only
            // after the current response is closed.
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Stopping the listener makes the pending wait fail, and that ends the loop
                // instead of raising an exception.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var request = context.Request;
                _requests.Enqueue($"{request.RawUrl} auth={request.Headers["Authorization"]} range={request.Headers["Range"]} " +
                    $"logging={request.Headers["X-PELVITIA-LOGGINGPERMITTED"]}");
                // The load balancer always names this listener as the server, with LoggingRequired
                // false, so every client request after selection comes back here.
                var (status, body) = request.Url.AbsolutePath.EndsWith("loadbalancer")
                    ? (_balancerDown ? 500 : 200, $"{{\"ServerUri\":\"{Uri}\",\"LoggingRequired\":false}}")
                    : _answer(request);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // The length is set before writing, so the body is sent with a fixed length; for
                // the 404 and 500 answers that body is empty.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Test double whose QueryStatus returns the preset Answer and stores it as CurrentStatus,
        /// so a test decides whether logging consent is given.
        /// </summary>
        private sealed class LogReader : IHighEncryptionLogReader
        {
            public HighEncryptionLogStatus CurrentStatus { get; set; }
            public HighEncryptionLogStatus Answer { get; set; }
            public Task<HighEncryptionLogStatus> QueryStatus() { CurrentStatus = Answer; return Task.FromResult(Answer); }
        }

        private static HttpHandlerFactory NoProxy() =>
            new HttpHandlerFactory(new ProxyOptions { ProxyType = ProxyType.NONE }, NullLogger<HttpHandlerFactory>.Instance);

        private static URLSelector Selector(params RemoteDataSourceDescription[] sources) =>
            new URLSelector(sources, NoProxy(), NullLogger<URLSelector>.Instance);

        /// <summary>
        /// Network client factory whose only source is this listener, marked enabled.
        /// </summary>
        private RemoteNetworkClientFactory Network() => new RemoteNetworkClientFactory(NullLogger<RemoteNetworkClient>.Instance,
            NoProxy(), Selector(new RemoteDataSourceDescription { ServerUri = Uri, Enabled = true }));

        /// <summary>
        /// Builds the download manager over the real file system and the network above. Each call
        /// creates fresh instances, so tests share no client state.
        /// </summary>
        private RemoteDownloadManager Downloads(LogReader logReader) => new RemoteDownloadManager(
            new FileSystem(new DuFileFactory(NullLogger<DuFile>.Instance)), Network(), new RemoteClientFactory(),
            NullLogger<RemoteDownloadManager>.Instance, logReader);

        [Fact]
        public async Task The_first_enabled_source_whose_load_balancer_answers_is_chosen()
        {
            // A port that was free a moment ago and has nothing listening, so no load balancer
            // answers on it.
            var unreachable = $"http://127.0.0.1:{UpdateServer.FreePort()}/";
            // The null entry, the malformed URI, the disabled source and the unreachable one all
            // come before the live listener, and the assertion expects all four to be skipped.
            var selector = Selector(
                null,
                new RemoteDataSourceDescription { ServerUri = "not a uri", Enabled = true },
                new RemoteDataSourceDescription { ServerUri = "http://127.0.0.1:1/", Enabled = false },
                new RemoteDataSourceDescription { ServerUri = unreachable, Enabled = true },
                new RemoteDataSourceDescription { ServerUri = Uri, Enabled = true });
            Assert.Equal(new Uri(Uri), await selector.GetDataServiceURL());

            // With the only live source disabled, no source answers, and the selector is expected
            // to throw a DuException with code 334.
            var none = Selector(new RemoteDataSourceDescription { ServerUri = unreachable, Enabled = true },
                new RemoteDataSourceDescription { ServerUri = Uri, Enabled = false });
            Assert.Equal(334, (await Assert.ThrowsAsync<DuException>(() => none.GetDataServiceURL())).ErrorCode);
        }

        [Fact]
        public async Task An_unknown_system_is_null_and_a_server_error_is_an_error()
        {
            var access = new RemoteDataAccess(new RemoteClientFactory(), Network(), NullLogger<RemoteDataAccess>.Instance, new LogReader());
            // The slash in Board is expected to reach the path percent-encoded as %2F, and Version
            // is expected to be sent as a query parameter.
            var info = new SystemInformation { Board = "D3/xx", OS = "W10", Architecture = "AMD64", Version = "22H2" };

            // A 404 is expected to give null rather than an exception, while the 500 below gives
            // error code 311.
            _answer = r => (404, "");
            Assert.Null(await access.QuerySystemAsync(info));
            Assert.Contains(_requests.ToArray(), r => r.StartsWith("/api/v1/systems/D3%2Fxx/W10/AMD64?version=22H2 "));

            _answer = r => (500, "");
            Assert.Equal(311, (await Assert.ThrowsAsync<DuException>(() => access.QuerySystemAsync(info))).ErrorCode);
        }

        /// <summary>
        /// With Basic the expected header is the one built from the returned user name and
        /// password. With Standard no Authorization value is expected.
        /// </summary>
        [Theory]
        [InlineData(AuthenticationType.Basic, "auth=Basic dXNlcjpwYXNz ")]
        [InlineData(AuthenticationType.Standard, "auth= ")]
        public async Task A_download_authenticates_as_its_url_says(AuthenticationType type, string expected)
        {
            // The packageurl answer tells the client where the file is and how to authenticate;
            // every other path serves the file body.
            _answer = r => r.Url.AbsolutePath.Contains("packageurl")
                ? (200, $"{{\"FileName\":\"p.exe\",\"Url\":\"files/p.exe\",\"AuthenticationType\":{(int)type},\"UserName\":\"user\",\"Password\":\"pass\"}}")
                : (200, "content");
            using var stream = await Downloads(new LogReader()).DownloadPackageAsync("S0001", CancellationToken.None);
            Assert.Equal("content", new StreamReader(stream).ReadToEnd());
            // The trailing space in expected pins the auth field to exactly that value in the
            // recorded line.
            Assert.Contains(_requests.ToArray(), r => r.StartsWith("/files/p.exe " + expected));
        }

        [Fact]
        public async Task A_download_after_a_failed_client_set_up_sets_it_up_again()
        {
            _answer = r => r.Url.AbsolutePath.Contains("packageurl")
                ? (200, "{\"FileName\":\"p.exe\",\"Url\":\"files/p.exe\",\"AuthenticationType\":0}")
                : (200, "content");
            var downloads = Downloads(new LogReader());
            // While the balancer fails, client setup fails with code 334. The second call must
            // then set the client up again rather than reuse the failed attempt.
            _balancerDown = true;
            Assert.Equal(334, (await Assert.ThrowsAsync<DuException>(() => downloads.DownloadPackageAsync("S0001", CancellationToken.None))).ErrorCode);

            _balancerDown = false;
            var download = downloads.DownloadPackageAsync("S0001", CancellationToken.None);
            // Racing the download against a 20-second delay turns a hang into a failed assertion
            // instead of a stuck test.
            Assert.Same(download, await Task.WhenAny(download, Task.Delay(TimeSpan.FromSeconds(20))));
            using var stream = await download;
            Assert.Equal("content", new StreamReader(stream).ReadToEnd());
        }

        [Fact]
        public async Task A_resumed_download_asks_for_the_rest()
        {
            _answer = r => r.Url.AbsolutePath.Contains("packageurl")
                ? (200, "{\"FileName\":\"p.exe\",\"Url\":\"files/p.exe\",\"AuthenticationType\":0}")
                : (206, "rest");
            // The extra arguments 1000 and 100 are expected to produce the header Range:
            // bytes=100-1000, and the server answers 206 with the remaining body.
            using var stream = await Downloads(new LogReader()).DownloadPackageAsync("S0001", CancellationToken.None, 1000, 100);
            Assert.Equal("rest", new StreamReader(stream).ReadToEnd());
            Assert.Contains(_requests.ToArray(), r => r.StartsWith("/files/p.exe auth= range=bytes=100-1000 "));
        }

        [Fact]
        public async Task Each_load_downloads_its_packages_and_a_cancelled_download_is_not_retried()
        {
            // Unique temporary folder for this run, deleted at the end.
            var folder = Path.Combine(Path.GetTempPath(), "repository-" + Guid.NewGuid().ToString("N"));
            var repository = new RemotePackageRepository(new FileSystem(new DuFileFactory(NullLogger<DuFile>.Instance)),
                Downloads(new LogReader()), NullLogger<RemotePackageRepository>.Instance, new Sleeper(), folder);
            // Loading an empty package list twice on the same repository must finish with no items
            // each time, within ten seconds.
            for (var i = 0; i < 2; i++)
            {
                Assert.Empty(await repository.Load(new IBasePackage[0], CancellationToken.None, (p, s) => { }).ToList().Timeout(TimeSpan.FromSeconds(10)));
            }

            using var cancel = new CancellationTokenSource();
            // The server cancels the token itself when the file request arrives and then answers
            // 500, so the download fails after cancellation has been requested.
            _answer = r =>
            {
                if (r.Url.AbsolutePath.Contains("biospackageurl"))
                    return (200, "{\"FileName\":\"b.exe\",\"Url\":\"files/b.exe\",\"AuthenticationType\":0}");
                cancel.Cancel();
                return (500, "");
            };
            var bios = new BiosPackage(new DUDeskFlashInstantPackage { SoftwareID = Guid.NewGuid(), CompressedFileExtension = "exe", CompressedSizeBytes = 100 }, null);
            // The Reactive Timeout operator bounds the wait. The failure is expected to reach the
            // test as an AggregateException wrapping a DuException.
            var error = await Assert.ThrowsAsync<AggregateException>(async () =>
                await repository.Load(new IBasePackage[] { bios }, cancel.Token, (p, s) => { }).ToList().Timeout(TimeSpan.FromSeconds(30)));
            Assert.IsType<DuException>(error.InnerException);
            // Exactly one recorded request for the file shows that the cancelled download was not
            // retried.
            Assert.Single(_requests, r => r.StartsWith("/files/b.exe "));
            // Runs only when every assertion above passes; a failing test leaves the folder
            // behind.
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task A_download_that_needs_logging_consent_is_retried_only_when_it_is_given()
        {
            // The file path returns 420 unless the request carries the logging-permission header
            // set to Enabled.
            _answer = r => r.Url.AbsolutePath.Contains("packageurl")
                ? (200, "{\"FileName\":\"p.exe\",\"Url\":\"files/p.exe\",\"AuthenticationType\":0}")
                : r.Headers["X-PELVITIA-LOGGINGPERMITTED"] == "Enabled" ? (200, "logged") : (420, "");

            // When the log reader answers Disabled, the client is expected to stop with code 309
            // instead of retrying.
            var refused = await Assert.ThrowsAsync<DuException>(() =>
                Downloads(new LogReader { Answer = HighEncryptionLogStatus.Disabled }).DownloadPackageAsync("S0001", CancellationToken.None));
            Assert.Equal(309, refused.ErrorCode);

            // With Enabled the retried request carries the header, and the server sends the body.
            using var stream = await Downloads(new LogReader { Answer = HighEncryptionLogStatus.Enabled })
                .DownloadPackageAsync("S0001", CancellationToken.None);
            Assert.Equal("logged", new StreamReader(stream).ReadToEnd());
        }
    }
}
