using Cyronor.Base.Abstractions;
using Refit;
using System.Threading;
using System.Threading.Tasks;

namespace Cyronor.RemoteData
{
	/// <summary>
	/// Wrapper interface around the DataService's API facilitating access to the downloadable packages.
	/// </summary>
	public interface IDownloadAccess
	{
		/// <summary>
		/// Gets (reserves) an URL for reading a package.
		/// </summary>
		/// <param name="id">An Id of the package to be downloaded.</param>
		[Get("/api/v1/download/packageurl")]
		Task<DownloadUrl> GetDownloadPackageURLAsync([AliasAs("id")] string id, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the URL for downloading the latest DUDesk Software.
		/// </summary>
		[Get("/api/v1/download/deskupdatepackageurl")]
		Task<DownloadUrl> GetDownloadULRForDeskupdateUpdateAsync(
			[AliasAs("version")] string version,
			[AliasAs("retrieveSetup")] bool retrieveSetup,
			CancellationToken cancellationToken = default);


		/// <summary>
		/// Gets the URL for downloading the latest Bios package.
		/// </summary>
		/// <param name="softwareID">The available Bios package id.</param>
		[Get("/api/v1/download/biospackageurl")]
		Task<DownloadUrl> GetDownloadBiosPackageURLAsync([AliasAs("softwareID")] string softwareID, CancellationToken cancellationToken = default);
	}
}
