/*
 * Operating system fields named after the WMI Win32_OperatingSystem class. Every field is kept as
 * a string, including ones WMI reports as numbers such as OSType or SuiteMask, so callers must
 * parse them.
 */
namespace Cyronor.Base.Abstractions
{
    public class Win32OperatingSystem
    {
        public string Caption { get; set; }
        public string OSArchitecture { get; set; }
        public string OSLanguage { get; set; }
        public string OSProductSuite { get; set; }
        public string OSType { get; set; }
        public string OperatingSystemSku { get; set; }
        public string ProductType { get; set; }
        public string ServicePackMajorVersion { get; set; }
        public string ServicePackMinorVersion { get; set; }
        public string SuiteMask { get; set; }
        public string Version { get; set; }
    }
}
