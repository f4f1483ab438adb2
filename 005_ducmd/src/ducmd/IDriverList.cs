/*
 * Lists packages; the system argument may be omitted and defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
namespace ducmd {

    interface IDriverList {
        Task<IEnumerable<IPackageNode>> List(ISystem knownSystem = null!);
    }
}
