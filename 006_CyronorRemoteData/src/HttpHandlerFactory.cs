/*
 * Configures the proxy settings of an HttpClientHandler from the injected ProxyOptions.
 * SetupHandler picks one of four modes from the proxy type and builds a WebProxy for the manual
 * mode. It passes the result to SetupProxy, which writes the handler's Proxy, UseProxy and
 * UseDefaultCredentials together.
 */
using System.Net;
using System.Net.Http;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;

using Microsoft.Extensions.Logging;

using Refit;

namespace Cyronor.RemoteData
{
  public class HttpHandlerFactory : IHttpHandlerFactory
  {
    private readonly ProxyOptions _proxyOptions;
    private readonly ILogger<HttpHandlerFactory> _log;

    public HttpHandlerFactory(ProxyOptions proxyOptions, ILogger<HttpHandlerFactory> log)
    {
      _proxyOptions = proxyOptions;
      _log = log;
    }

    public void SetupHandler<T>(ref T handler) where T : HttpClientHandler
    {
      // Null options and a null proxy type both yield null here, so both fall into the first case.
      var proxyType = _proxyOptions?.ProxyType;
      _log.LogInformation($"Setting up proxy: {proxyType}");
      switch (proxyType)
      {
        // With Proxy null and UseProxy true, the handler falls back to the system default proxy,
        // so missing configuration behaves like WINDOWS.
        case null:
          SetupProxy(ref handler, null, true, true);
          return;
        case ProxyType.WINDOWS:
          SetupProxy(ref handler, null, true, true);
          return;
        case ProxyType.NONE:
          SetupProxy(ref handler, null, false, false);
          return;
        case ProxyType.MANUAL:
          if (_proxyOptions.ProxyAddress == null)
          {
            throw ErrorCodes.IncorrectProxyConfiguration("ProxyAddress");
          }

          _log.LogInformation("Proxy address is " + _proxyOptions.ProxyAddress);

          // An empty user name counts as absent. Only a non-empty name switches from default
          // credentials to an explicit NetworkCredential built from UserName and Password.
          if (!string.IsNullOrEmpty(_proxyOptions.UserName))
          {
            if (string.IsNullOrEmpty(_proxyOptions.ProxyAddress))
            {
              throw ErrorCodes.MissingProxyUserPassword();
            }

            _log.LogInformation("Using user name and password to authenticate to the proxy");

            SetupProxy(ref handler,
              new WebProxy(_proxyOptions.ProxyAddress)
              {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(_proxyOptions.UserName, _proxyOptions.Password)
              }, true, false);
          }
          else
          {
            _log.LogInformation("Using default credentials to authenticate to the proxy");
            SetupProxy(ref handler, new WebProxy(_proxyOptions.ProxyAddress)
            {
              UseDefaultCredentials = true

            }, true, true);
          }

          return;
        // Reached by any ProxyType value not listed above.
        default:
          throw ErrorCodes.InternalError($"Unknown Proxy Type {_proxyOptions?.ProxyType}");
      }
    }

    internal static void SetupProxy<T>(ref T h, IWebProxy proxy, bool useProxy, bool useDefaultCredentials) where T : HttpClientHandler
    {
      h.Proxy = proxy;
      h.UseProxy = useProxy;
      h.UseDefaultCredentials = useDefaultCredentials;
    }
  }
}
