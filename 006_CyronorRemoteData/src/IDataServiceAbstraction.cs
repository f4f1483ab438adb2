using Cyronor.Base.DataModel;
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyronor.RemoteData
{
	/// <summary>
	/// Wrapper interface around the DataService's API.
	/// </summary>
	public interface IDataServiceAbstraction
	{
		/// <summary>
		/// Gets the list of known systems.
		/// </summary>
		[Get("/api/v1/systems")]
		Task<IEnumerable<DuSystem>> GetSystemsAsync();

		/// <summary>
		/// Gets the details for a non-static system.
		/// </summary>
		/// <param name="version"> optional</param>
		/// <param name="buildNumber">optional</param>
		/// <param name="marketingName">optional</param>
		/// <param name="manufacturer">optional</param>
		[Get("/api/v1/systems/{board}/{os}/{architecture}")]
		Task<DuSystem> GetSystemAsync(
			[AliasAs("board")] string board,
			[AliasAs("os")] string os,
			[AliasAs("architecture")] string architecture,
			[AliasAs("version")] string version,
			[AliasAs("manufacturer")] string manufacturer,
			[AliasAs("marketingName")] string marketingName,
			[AliasAs("buildNumber")] string buildNumber);

		/// <summary>
		/// Gets the details of the provided systems with package information.
		/// </summary>
		[Post("/api/v1/systems/bulk")]
		Task<IEnumerable<DuSystem>> GetSelectedSystemsWithPackagesAsync([Body] IEnumerable<Guid> systemsGuids);

		/// <summary>
		/// Gets the latest version of the DUDesk software.
		/// </summary>
		[Get("/api/v1/update/{duVersion}")]
		Task<DuDeskUpdateVersion> GetLatestVersionOfDeskUpdateAsync([AliasAs("duVersion")] string version);

		/// <summary>
		/// Gets a list of the operating system packages found on the server. 
		/// </summary>
		[Get("/api/v1/operatingsystems")]
		Task<IEnumerable<DuOperatingSystem>> GetOperatingSystemsAsync();

		/// <summary>
		/// Gets a list of bios versions present on the server.
		/// </summary>
		/// <param name="systemId">System at hand.</param>
		/// <param name="date">Starting date.</param>
		[Get("/api/v1/bios/list/{systemid}")]
		Task<IEnumerable<DUDeskFlashInstantPackage>> GetListOfBiosVersionsAsync(
			[AliasAs("systemId")] Guid systemId,
			[AliasAs("startDate")]string date);

		/// <summary>
		/// Gets the best bios for the requested date.
		/// </summary>
		/// <param name="systemId">System at hand.</param>
		/// <param name="date">Release date.</param>
		/// <param name="smBiosVersion">The version of the installed bios, supplied by Windows.</param>
		[Get("/api/v1/bios/update/{systemid}")]
		Task<DUDeskFlashInstantPackage> GetBiosVersionAsync(
			[AliasAs("systemId")] Guid systemId,
			[AliasAs("biosDate")]DateTime date,
			[AliasAs("smBiosVersion")]string smBiosVersion);
	}
}
