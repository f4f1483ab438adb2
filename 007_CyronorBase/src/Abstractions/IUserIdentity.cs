/*
 * Credential and client values: user, password, client, secret and scope, all as strings.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IUserIdentity
    {
        string User { get; }
        
        string UserPassword { get; }

        string Client { get; }

        string Secret { get; }

        string Scope { get; }
    }
}
