/*
 * Installs a BIOS from a folder and returns whether no reboot, a reboot or a shutdown is needed.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IDeskFlashManager
    {
        Task<MethodResult> InstallBiosFromFolder(string dirName);
    }
}
