/*
 * Per-package rule: a pool id and whether that package's return code is ignored.
 */
namespace Cyronor.Base.Abstractions
{
    public class PackageException
    {
        public string SoftwarePoolId { get; set; }
        public bool IgnoreReturnCode { get; set; }
    }
}
