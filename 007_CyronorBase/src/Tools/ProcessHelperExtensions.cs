/*
 * Wraps IProcessHelper.Run in helpers that subscribe to its output streams for the length of one
 * run. The variants discard output, forward lines to log callbacks, collect lines into strings, or
 * check the exit code against a predicate and throw InvalidReturnCode on failure. Each one awaits
 * the exit-code task inside its using blocks, so the subscriptions stay live until the process
 * ends and are disposed afterwards.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public static class ProcessHelperExtensions
    {
        public static Task<int> SimpleRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder
        )
        {
            // Both streams are discarded. Without subscribers, each output line reaches an empty
            // observer set and is dropped.
            var (task, _, _) = processHelper
                              .Run(prog: fileName, arguments: arguments, workingFolder: workingFolder);

            return task;
        }

        public static async Task<int> LoggedRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder,
            Action<string>      logStdout,
            Action<string>      logStderr
        )
        {
            var (proc, stdout, stderr) =
                processHelper.Run(prog: fileName, arguments: arguments, workingFolder: workingFolder);

            // With ProcessHelper, the exit task completes only after both streams have ended, so
            // every line has reached the callbacks before the subscriptions are disposed.
            using (stdout.Subscribe(onNext: logStdout))
            using (stderr.Subscribe(onNext: logStderr))
            {
                return await proc;
            }
        }

        public static async Task<(int exitCode, string stdout, string stderr)> RunWithResult(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder
        )
        {
            var sbOut = new StringBuilder();
            var sbErr = new StringBuilder();

            var (proc, stdout, stderr) =
                processHelper.Run(prog: fileName, arguments: arguments, workingFolder: workingFolder);

            // Append adds no separator, so lines "a" and "b" come back as "ab".
            using (stdout.Subscribe(onNext: s => sbOut.Append(value: s)))
            using (stderr.Subscribe(onNext: s => sbErr.Append(value: s)))
            {
                var exitCode = await proc;

                return (exitCode, sbOut.ToString(), sbErr.ToString());
            }
        }

        public static async Task<int> LoggedRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder,
            Action<string>      log
        )
        {
            // One callback receives both streams, so stdout and stderr lines appear interleaved in
            // the order they arrive.
            return await processHelper
                         .LoggedRun(fileName: fileName,
                                    arguments: arguments,
                                    workingFolder: workingFolder,
                                    log,
                                    log
                          );
        }

        /// <summary>
        /// Collects the output instead of logging it, passing the encodings through to Run.
        /// </summary>
        public static async Task<(int exitCode, string stdout, string stderr)> LoggedRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder,
            Encoding outputEncoding,
            Encoding errorEncoding
        )
        {
            var sbOut = new StringBuilder();
            var sbErr = new StringBuilder();

            var (proc, stdout, stderr) =
                processHelper.Run(prog: fileName,
                                  arguments: arguments,
                                  workingFolder: workingFolder,
                                  outputEncoding: outputEncoding,
                                  errorEncoding: errorEncoding
                 );

            // AppendLine ends each line with Environment.NewLine, so "a" and "b" become
            // "a\r\nb\r\n" on Windows.
            using (stdout.Subscribe(onNext: s => sbOut.AppendLine(value: s)))
            using (stderr.Subscribe(onNext: s => sbErr.AppendLine(value: s)))
            {
                var exitCode = await proc;

                return (exitCode, sbOut.ToString(), sbErr.ToString());
            }
        }

        /// <summary>
        ///     Runs the process and collects its standard and error output.
        ///     An exception is thrown if the exit code doesnt meet 'isSuccess'.
        /// </summary>
        public static async Task<(int exitCode, string stdout, string stderr)> CheckedRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder,
            Func<int, bool> isSuccess
        )
        {
            var sbOut = new StringBuilder();
            var sbErr = new StringBuilder();

            // Delegates to the callback overload. When the predicate rejects the exit code, the
            // exception propagates and the collected text is not returned. ConfigureAwait(false)
            // keeps the continuation off the caller's context.
            var exitCode = await processHelper
                         .CheckedRun(fileName: fileName,
                                     arguments: arguments,
                                     workingFolder: workingFolder,
                                     isSuccess: isSuccess,
                                     s => sbOut.AppendLine(value: s),
                                     s => sbErr.AppendLine(value: s)
                          )
                         .ConfigureAwait(continueOnCapturedContext: false);

            return (exitCode, sbOut.ToString(), sbErr.ToString());
        }

        public static async Task<int> CheckedRun(
            this IProcessHelper processHelper,
            string              fileName,
            string              arguments,
            string              workingFolder,
            Func<int, bool> isSuccess,
            Action<string>      logOut,
            Action<string>      logErr
        )
        {
            var (proc, stdout, stderr) =
                processHelper.Run(prog: fileName, arguments: arguments, workingFolder: workingFolder);

            using (stdout.Subscribe(onNext: logOut))
            using (stderr.Subscribe(onNext: logErr))
            {
                var exitCode = await proc;
                // With isSuccess = c => c == 0, exit code 0 is returned, while exit code 1 throws
                // InvalidReturnCode carrying the file name and 1.
                if (isSuccess(exitCode)) {
                    return exitCode;
                }

                throw ErrorCodes.InvalidReturnCode(fileName: fileName, retCode: exitCode);
            }
        }
    }
}
