/*
 * Starts a separate server program under mono on a free loopback port, passing it a catalogue path
 * and a packages path, and collects its standard output and error into one log. The constructor
 * polls that log until the program prints Listening, and kills the process if that never happens.
 * Dispose kills the process if it is still running and waits for it to exit. Tests also use
 * FreePort on its own to pick ports.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DeskUpdate.Tests
{
    /// <summary>
    /// Runs the update web service's stand-in on a free port of 127.0.0.1 and keeps its log.
    /// </summary>
    internal sealed class UpdateServer : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _log = new StringBuilder();

        public UpdateServer(string catalogue, string packages)
        {
            Port = FreePort();
            var program = Path.Combine(Ducmd.Root, "stubs", "UpdateServer", "bin", "Debug", "net48", "UpdateServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{program}\" {Port} \"{catalogue}\" \"{packages}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            // Both streams arrive on thread-pool threads, so every append and every read takes the
            // lock on _log.
            _process.OutputDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.ErrorDataReceived += (_, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms intervals, about ten seconds in all, for the
            // readiness line.
            for (var i = 0; i < 100 && !Log.Contains("Listening"); i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            if (!Log.Contains("Listening"))
            {
                Dispose();
                throw new InvalidOperationException("The update server did not start: " + Log);
            }
        }

        public int Port { get; }

        public string Uri => $"http://127.0.0.1:{Port}/";

        public string Log { get { lock (_log) return _log.ToString(); } }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and then released so
            // the caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }

            // Waiting here makes sure the process has ended before the caller continues.
            _process.WaitForExit();
        }
    }
}
