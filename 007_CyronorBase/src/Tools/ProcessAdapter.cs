/*
 * Runs a prepared Process on a dedicated thread and returns a Task of its exit code, forwarding
 * each redirected output and error line as events. ProcessEventOutput carries one line, and its
 * Data may be null. ProcessEventEnd is raised on each stream once the process has exited, so
 * handlers can tell the last line from the end of the stream. The adapter disposes the process
 * itself, whether the run succeeded or failed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.Base.Tools
{
    internal class ProcessEventData {}

    internal class ProcessEventOutput : ProcessEventData
    {
        public string Data { get; }

        public ProcessEventOutput(string data)
        {
            Data = data;
        }
    }

    internal class ProcessEventEnd : ProcessEventData
    { }

    internal class ProcessAdapter
    {
        public event EventHandler<ProcessEventData> StdOut;

        public event EventHandler<ProcessEventData> StdErr;

        public Task<int> Run(Process process)
        {
            // The handlers are attached before the background thread starts, so no line can be
            // raised before they exist.
            var tcs = new TaskCompletionSource<int>();

            //* Set the event handlers
            process.OutputDataReceived += (e, d) => StdOut?.Invoke(this, new ProcessEventOutput(d.Data));
            process.ErrorDataReceived += (e, d) => StdErr?.Invoke(this, new ProcessEventOutput(d.Data));

            //* Execute the process in the background
            new Thread(() => Execute(process, tcs)).Start();
            return tcs.Task;
        }

        private void Execute(Process process, TaskCompletionSource<int> tcs)
        {
            try
            {
                //* Run the process
                process.Start();
                // Asynchronous reads are only allowed after Start, and only on streams whose
                // redirection was switched on in the start info.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits until the redirected streams reach end
                // of file, so the End events come after the last output line.
                process.WaitForExit();
                StdOut?.Invoke(this, new ProcessEventEnd());
                StdErr?.Invoke(this, new ProcessEventEnd());
                //* Get the exit code
                tcs.SetResult(process.ExitCode);
            }
            catch (Exception ex)
            {
                // When Start or a read fails, the task faults and neither End event is raised.
                tcs.SetException(ex);
            }
            finally
            {
                process.Dispose();
            }
        }
    }
}
