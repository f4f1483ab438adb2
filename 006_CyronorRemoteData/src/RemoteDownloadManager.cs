/*
 * Downloads packages from a remote service in two steps: an API client obtained through
 * IRemoteClientFactory returns a DownloadUrl, then a separately created network client fetches
 * that URL and returns the response stream. The API client and the network client beneath it are
 * built lazily, cached and shared. When the service answers with status 420 and the
 * high-encryption log reader reports Enabled, both caches are cleared and the step is tried once
 * more. In the public methods, cancellation becomes an OperationCanceled error, DuException passes
 * through, and anything else is logged and wrapped in a method-specific error.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Refit;

namespace Cyronor.RemoteData
{
  public class RemoteDownloadManager : IDownloadManager
  {
    private readonly ILogger<RemoteDownloadManager> _logger;
    private IDownloadAccess _client;
    private readonly INetworkClientFactory _networkClientFactory;
    private readonly IHighEncryptionLogReader _highEncryptionLogReader;
    private readonly IRemoteClientFactory _remoteClientFactory;
    private readonly IFileSystem _fileSystem;
    private INetworkClient _networkClient;
    /// <summary>
    /// Each read of this property or of Client runs the locked lazy getter again, which returns the
    /// cached instance once it exists.
    /// </summary>
    private Task<INetworkClient> NetworkClient => GetNetworkClient();
    private Task<IDownloadAccess> Client => GetClient();
    /// <summary>
    /// The two caches have separate locks. GetClient holds _clientSemaphore while awaiting
    /// NetworkClient, which takes only _networkSemaphore, so the locks are always taken in that
    /// order.
    /// </summary>
    private SemaphoreSlim _networkSemaphore = new SemaphoreSlim(1, 1);
    private SemaphoreSlim _clientSemaphore = new SemaphoreSlim(1, 1);

    public RemoteDownloadManager(IFileSystem fileSystem, INetworkClientFactory networkClientFactory,
      IRemoteClientFactory remoteClientFactory, ILogger<RemoteDownloadManager> log,
      IHighEncryptionLogReader highEncryptionLogReader)
    {
      _logger = log;
      _fileSystem = fileSystem;
      _remoteClientFactory = remoteClientFactory;
      _networkClientFactory = networkClientFactory;
      _highEncryptionLogReader = highEncryptionLogReader;
    }

    /// <summary>
    /// Lazily creates one shared network client, with the semaphore stopping concurrent callers
    /// from each building one. If the factory throws, the semaphore is still released, so a later
    /// caller tries again.
    /// </summary>
    private async Task<INetworkClient> GetNetworkClient()
    {
      await _networkSemaphore.WaitAsync();
      try
      {
        if (_networkClient == null)
        {
          _networkClient = await _networkClientFactory.CreateClient(_highEncryptionLogReader.CurrentStatus);
        }
      }
      finally
      {
        _networkSemaphore.Release();
      }

      return _networkClient;
    }

    private async Task<IDownloadAccess> GetClient()
    {
      await _clientSemaphore.WaitAsync();
      try
      {
        if (_client == null)
        {
          // The network client keeps the logging status it was built with in its default headers,
          // so the API client uses that status until both caches are cleared.
          _client = _remoteClientFactory.CreateClientFor<IDownloadAccess>(await NetworkClient);
        }
      }
      finally
      {
        _clientSemaphore.Release();
      }

      return _client;
    }


    public async Task<Stream> DownloadDeskupdatePackageAsync(string version, bool retrieveSetup,
      long size, CancellationToken cancellationToken = default(CancellationToken), long offset = 0L)
    {
      try
      {
        // GetUrl retries this lambda once after a 420 response, and because the lambda awaits
        // Client itself, the retry picks up freshly built clients.
        var downloadUrl = await GetUrl(async () =>
          await (await Client).GetDownloadULRForDeskupdateUpdateAsync(version, retrieveSetup, cancellationToken));

        // Both size and offset are passed on here; an offset of zero means no Range header is
        // sent.
        return await GetDownloadStreamAsync(downloadUrl, cancellationToken, RemoteSource.WebDownload, size, offset);
      }
      catch (OperationCanceledException ex)
      {
        _logger.LogDebug(ex, "Operation canceled");
        throw ErrorCodes.OperationCanceled("update package");
      }
      catch (DuException)
      {
        throw;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error while downloading deskupdate package");
        throw ErrorCodes.FailedToDownloadDeskUpdatePackageFromRemote(ex);
      }
    }

    public async Task<Stream> DownloadPackageAsync(string softwareVariantId, CancellationToken cancellationToken,
      long sizeOrBytesCount = 0, long bytesOffset = 0)
    {
      try
      {
        var downloadUrl = await GetUrl(async () =>
          await (await Client).GetDownloadPackageURLAsync(softwareVariantId, cancellationToken));

        _logger.LogInformation("Download url is " + downloadUrl.Url);

        return await GetDownloadStreamAsync(downloadUrl, cancellationToken, RemoteSource.DuDataService,
          sizeOrBytesCount, bytesOffset);
      }
      catch (OperationCanceledException ex)
      {
        _logger.LogDebug(ex, "Operation canceled");
        throw ErrorCodes.OperationCanceled(softwareVariantId, ex);
      }
      catch (DuException)
      {
        throw;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error while downloading file");
        throw ErrorCodes.DownloadPackageFailure(softwareVariantId, ex);
      }
    }

    public async Task DownloadAndSavePackageAsync(string softwareVariantId, string path, long sizeOrBytesCount,
      IAsyncProgressObject progressObj, CancellationToken cancellationToken = default(CancellationToken),
      long bytesOffset = 0)
    {
      try
      {
        // A zero size is rejected before any file is created or request is sent, because the save
        // step is given this count and a resumed range is built from it.
        if (sizeOrBytesCount == 0)
        {
          _logger.LogInformation("Can not download file whit 0 bytes size");
          throw ErrorCodes.IncorrectFileSize();
        }

        var duFile = _fileSystem.CreateDuFile(path);
        using (var downloadedStream =
          await DownloadPackageAsync(softwareVariantId, cancellationToken, sizeOrBytesCount, bytesOffset))
        {
          // The last argument is true only for a non-zero offset: bytesOffset 4096 passes true and
          // 0 passes false.
          await duFile.SaveAsync(downloadedStream, sizeOrBytesCount, progressObj, cancellationToken,
            bytesOffset != 0);
        }

        // The signature is checked only after the using block has disposed the download stream,
        // and a failure here goes through the same catch blocks below.
        duFile.ThrowOnUnverifedPelvitiaSignature();
      }
      catch (OperationCanceledException ex)
      {
        _logger.LogDebug(ex, "Operation canceled");
        throw ErrorCodes.OperationCanceled($"Download of {softwareVariantId} was canceled by user", ex);
      }
      catch (DuException)
      {
        throw;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error while downloading file");
        throw ErrorCodes.DownloadPackageFailure(softwareVariantId, ex);
      }
    }

    public async Task<Stream> DownloadBiosPackageAsync(Guid softwareID, long sizeOrBytesCount,
      CancellationToken cancellationToken = default(CancellationToken), long bytesOffset = 0)
    {
      try
      {
        var downloadUrl = await GetUrl(async () =>
          await (await Client).GetDownloadBiosPackageURLAsync(softwareID.ToString(), cancellationToken));

        _logger.LogInformation("Download url is " + downloadUrl.Url);

        return await GetDownloadStreamAsync(downloadUrl, cancellationToken, RemoteSource.WebDownload,
          sizeOrBytesCount, bytesOffset);
      }
      catch (OperationCanceledException ex)
      {
        _logger.LogDebug(ex, "Operation canceled");
        throw ErrorCodes.OperationCanceled(softwareID.ToString(), ex);
      }
      catch (DuException)
      {
        throw;
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error while downloading file");
        throw ErrorCodes.DownloadPackageFailure(softwareID.ToString(), ex);
      }
    }

    private async Task<Stream> GetDownloadStreamAsync(DownloadUrl downloadUrl, CancellationToken cancellationToken,
      RemoteSource remoteSource, long sizeOrBytesCount = 0, long bytesOffset = 0)
    {
      // TryDownload returns null only for status 420; success yields a stream and every other
      // status throws.
      var resultStream = await TryDownload(downloadUrl, sizeOrBytesCount, bytesOffset, cancellationToken);

      if (resultStream == null)
      {
        // Only a permitted logging status earns one retry. The cached clients are cleared so the
        // next ones are built with the new status in the X-PELVITIA-LOGGINGPERMITTED header.
        if (await _highEncryptionLogReader.QueryStatus() == HighEncryptionLogStatus.Enabled)
        {
          // TryDownload builds its own network client, so the retry does not depend on these
          // fields. Clearing them affects later calls through Client and NetworkClient.
          _client = null;
          _networkClient = null;
          resultStream = await TryDownload(downloadUrl, sizeOrBytesCount, bytesOffset, cancellationToken);          
        }
      }

      // Reached when the status was not Enabled or the second attempt also got 420; both cases
      // surface as a transfer error with status 420.
      if (resultStream == null)
      {
        throw ErrorCodes.FileTransferError((HttpStatusCode) 420);
      }
      return resultStream;
    }

    private async Task<DownloadUrl> GetUrl(Func<Task<DownloadUrl>> tryFunc)
    {
      try
      {
        return await tryFunc();
      }
      catch (ApiException ex) when (ex.StatusCode == (HttpStatusCode) 420)
      {
        // Only a 420 ApiException is handled here. Other failures, and any exception from the
        // second call, propagate to the public method's catch blocks.
        if (await _highEncryptionLogReader.QueryStatus() == HighEncryptionLogStatus.Enabled)
        {
          _client = null;
          _networkClient = null;
          return await tryFunc();
        }
        throw ErrorCodes.FileTransferError((HttpStatusCode) 420);
      }
    }

    private async Task<Stream> TryDownload(DownloadUrl downloadUrl, long sizeOrBytesCount,
      long bytesOffset, CancellationToken cancellationToken)
    {
        // A fresh network client is created for every attempt instead of the cached one, so the
        // Range and Basic authentication set below stay off the shared client.
        var downloadClient = await _networkClientFactory.CreateClient(_highEncryptionLogReader.CurrentStatus);
        await SetAuthentication(downloadClient, downloadUrl.AuthenticationType, downloadUrl.UserName, downloadUrl.Password);
        if (bytesOffset != 0)
        {
          if (sizeOrBytesCount == 0)
          {
            _logger.LogInformation("Can not download file whit 0 bytes size");
            throw ErrorCodes.IncorrectFileSize();
          }

          // RangeHeaderValue takes from and to positions, so offset 1000 with a count of 5000
          // sends bytes=1000-5000. The Range is set only when resuming from a non-zero offset.
          downloadClient.SetRange(new RangeHeaderValue(bytesOffset, sizeOrBytesCount));
        }

        _logger.LogInformation("Trying to download " + downloadUrl.Url);
        // GetAsync returns once headers arrive, so the status can be checked before the body is
        // read.
        var httpResult = await downloadClient.GetAsync(downloadUrl.Url, cancellationToken);

        // A resumed download's range is answered with 206 Partial Content.
        if (httpResult.StatusCode == HttpStatusCode.OK || httpResult.StatusCode == HttpStatusCode.PartialContent)
        {
          _logger.LogDebug("Download from " + downloadUrl.Url + " initiated successfully");
          return await httpResult.ReadAsStreamAsync();
        }

        // Status 420 is the one failure reported as null, which lets the caller decide whether a
        // retry with a new logging status is allowed.
        if (httpResult.StatusCode == (HttpStatusCode)420)
        {
          _logger.LogDebug("Permission for logging required");
          return null;
        }

        _logger.LogWarning(
          $"Failed to initiate download from {downloadUrl.Url}: {httpResult.StatusCode}");
        // The response body is read only for the debug log, and any error while reading it is
        // swallowed so the status-based error below is still thrown.
        try
        {
          var response = new StreamReader(await httpResult.ReadAsStreamAsync()).ReadToEnd();
          _logger.LogDebug("Download from " + downloadUrl.Url + " returned " + response);
        }
        catch (Exception ex)
        {
          _logger.LogDebug("Failed to read response: " + ex.Message);
        }

        throw ErrorCodes.FileTransferError(httpResult.StatusCode);
    }

    /// <summary>
    /// Only Standard (no authentication) and Basic are handled. Any other value rejects the download before a request is
    /// sent.
    /// </summary>
    private async Task SetAuthentication(INetworkClient downloadClient, AuthenticationType authenticationType,
      string userName, string password)
    {
        switch (authenticationType)
        {
          case AuthenticationType.Standard:
            break;
          case AuthenticationType.Basic:
            downloadClient.SetBasicAuthentication(userName, password);
            break;
          default:
            throw ErrorCodes.UnknownMethod("Unknown download source");
        }
    }
  }

}
