/*
 * Installs a driver from the full path of its INF file and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IDriverInstaller
    {
        Task<bool> DiInstallDriver(string fullInfPath);
    }
}
