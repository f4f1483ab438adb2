/*
 * Proxy type, proxy address and the credentials used with it.
 */
namespace Cyronor.Base.CommonConfiguration
{
    public class ProxyOptions
    {
        public ProxyType ProxyType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ProxyAddress { get; set; }
    }
}
