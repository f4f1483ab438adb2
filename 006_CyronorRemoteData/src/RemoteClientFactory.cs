using Cyronor.Base.Abstractions;
using Refit;

namespace Cyronor.RemoteData
{
    public class RemoteClientFactory : IRemoteClientFactory
    {
        /// <summary>
        /// Builds a Refit proxy for interface T on top of the HTTP client supplied by the given
        /// network client.
        /// </summary>
        public T CreateClientFor<T>(INetworkClient networkClient)
        {
            // Json.NET, as the data model's attributes ([JsonObject(IsReference = true)]) are written for.
            return RestService.For<T>(networkClient.GetHttpClient(),
                new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }
    }
}
