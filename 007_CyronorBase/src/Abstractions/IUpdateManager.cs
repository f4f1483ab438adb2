/*
 * Asynchronously gets a new update version record.
 */
using System.Threading.Tasks;
using Cyronor.Base.DataModel;

namespace Cyronor.Base.Abstractions
{
    public interface IUpdateManager
    {
        Task<DuDeskUpdateVersion> GetNewVersion();
    }
}
