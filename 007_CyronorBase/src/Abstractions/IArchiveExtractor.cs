/*
 * Asynchronously extracts an archive file into a target folder.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IArchiveExtractor
    {
        Task Extract(string fileName, string extractPath);
    }
}
