namespace Cyronor.RemoteData
{
	/// <summary>
	/// Defines the remote sources that would help us DUDesk get the data from.
	/// </summary>
	internal enum RemoteSource
	{
		/// <summary>
		/// That&apos;s the main DataService server.
		/// </summary>
		DuDataService,
		/// <summary>
		/// That&apos;s the &quot;static&quot; website hosting the package download files.
		/// </summary>
		WebDownload
	}
}
