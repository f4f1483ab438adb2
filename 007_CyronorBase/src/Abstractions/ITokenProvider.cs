/*
 * Provides a token and user name, checks whether the token is valid and reports high encryption
 * asynchronously.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ITokenProvider
    {
        string UserName { get; }

        Task<string> RetrieveTokenAsync();

        bool IsTokenValid();

        Task<bool> IsHighEncryption();
    }
}
