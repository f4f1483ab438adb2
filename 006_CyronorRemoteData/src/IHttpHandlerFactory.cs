using System.Net.Http;

namespace Cyronor.RemoteData
{
	/// <summary>
	/// Simple factory capable of creating an <see cref="HttpClientHandler"/>.
	/// </summary>
	public interface IHttpHandlerFactory
	{
		/// <summary>
		/// Sets up the provided <paramref name="handler"/> with the provided parameters.
		/// </summary>
		/// <param name="handler">The handler that needs to be set up.</param>
		void SetupHandler<T>(ref T handler) where T : HttpClientHandler;
	}
}
