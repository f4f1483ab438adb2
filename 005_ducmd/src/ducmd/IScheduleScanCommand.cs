/*
 * Scan command contract: writes the scan result to a writer, without filtering.
 */
using System.IO;
using System.Threading.Tasks;
namespace ducmd {

    interface IScheduleScanCommand : ICommand {
        Task Run(TextWriter outStream);
    }
}
