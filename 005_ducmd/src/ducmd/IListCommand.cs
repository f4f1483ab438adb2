/*
 * List command contract: writes filtered installable packages to the given writer.
 */
using Cyronor.Base.Abstractions;
using System.IO;
using System.Threading.Tasks;
namespace ducmd {

    interface IListCommand : ICommand {
        Task Run(TextWriter outStream, IPackageFilter packageFilter);
    }
}
