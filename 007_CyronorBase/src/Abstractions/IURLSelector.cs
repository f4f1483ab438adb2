/*
 * Supplies the data service URL and whether logging is required, both asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IURLSelector
    {
        Task<Uri> GetDataServiceURL();

        Task<bool> GetLoggingRequired();
    }
}
