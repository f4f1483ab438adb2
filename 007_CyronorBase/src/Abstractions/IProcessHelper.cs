/*
 * Runs external programs: Run returns a task for the exit code plus observables of standard output
 * and standard error, with encodings defaulting to null; StartAndForget launches and returns
 * nothing to wait on.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IProcessHelper
    {
        (
            Task<int> exitCode, IObservable<string> stdout, IObservable<string> stderr
            ) Run(string prog, string arguments, string workingFolder, Encoding outputEncoding = null,
                Encoding errorEncoding = null);

        void StartAndForget(string fileName, string arguments, string workingFolder);
    }
}
