/*
 * One step run against an installable package, returning whether a reboot or a shutdown follows.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IMethod
    {
        Task<MethodResult> Run(IInstallablePackage package);
    }
}
