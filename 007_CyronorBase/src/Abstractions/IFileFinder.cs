/*
 * Finds a file by name inside a folder, in async and sync forms, returning the path as a string.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IFileFinder
    {
        Task<string> FindFileAsync(string name, string folder);

        string FindFile(string name, string folder);
    }
}
