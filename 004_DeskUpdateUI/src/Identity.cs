using Cyronor.Base.Abstractions;

namespace DeskUpdate.UI
{
    /// <summary>
    ///  Utility to use username and password.
    /// </summary>
    internal class Identity : IUserIdentity
    {
        /// <summary>
        /// Secret of the client.
        /// </summary>
        public string Secret => "<client-secret>";

        /// <summary>
        /// Scope to be requested.
        /// </summary>
        public string Scope => "duDataService";

        /// <summary>
        /// Client to be requested.
        /// </summary>
        public string Client { get; set; } = "<client-id>";

        /// <summary>
        /// Username.
        /// </summary>
        public string User => null;

        /// <summary>
        /// Password for the user.
        /// </summary>
        public string UserPassword => null;
    }
}
