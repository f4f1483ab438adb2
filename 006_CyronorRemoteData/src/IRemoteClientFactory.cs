using Cyronor.Base.Abstractions;

namespace Cyronor.RemoteData
{
	/// <summary>
	/// Simple factory &quot;to produce a client&quot; capable of accessing a remote data accessing system.
	/// </summary>
	public interface IRemoteClientFactory
	{
		/// <summary>
		/// Creates a typed instance of <typeparamref name="T"/> using the supplied <see cref="INetworkClient"/>.
		/// </summary>
		/// <typeparam name="T">The type to be created.</typeparam>
		/// <param name="networkClient">An implementation of <see cref="INetworkClient"/>.</param>
		/// <returns>An instance of <typeparamref name="T"/>.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <para>
		/// When <paramref name="networkClient"/> is <c>null</c>.
		/// </para>
		/// </exception>
		T CreateClientFor<T>(INetworkClient networkClient);
	}
}
