/*
 * Install command contract: filters packages and returns the process exit code.
 */
using Cyronor.Base.Abstractions;
using System.IO;
using System.Threading.Tasks;

namespace ducmd
{
    interface IInstallCommand : ICommand {
        Task<int> Run(TextWriter outStream, IPackageFilter packageFilter);
    }
}
