using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace ducmd
{
    /// <summary>
    /// Keeps the packages that /pack names by the key that /list prints (the S3Id, or the software
    /// pool ID when there is none), and with /app the applications or with /drv the low level
    /// packages (drivers, BIOS, everything that is not an application); neither or both keep all.
    /// The nodes are handed back as they are.
    /// </summary>
    class PackageFilter : IPackageFilter
    {
        private const string ApplicationClass = "Application";

        private readonly List<string> _selectedPackages;
        private readonly bool _applications;
        private readonly bool _lowLevelPackages;

        public PackageFilter(IEnumerable<string> selectedPackages, bool applications, bool lowLevelPackages)
        {
            _selectedPackages = selectedPackages?.ToList() ?? new List<string>();
            _applications = applications;
            _lowLevelPackages = lowLevelPackages;
        }

        public Task<IEnumerable<IPackageNode>> Filter(IEnumerable<IPackageNode> packages)
        {
            return Task.FromResult<IEnumerable<IPackageNode>>(
                packages.Where(p => IsSelected(p) && IsOfSelectedClass(p)).ToList());
        }

        public static string Key(IPackageNode package) => string.IsNullOrEmpty(package.S3Id)
            ? package.SoftwarePoolId.GetValueOrDefault().ToString()
            : package.S3Id;

        private bool IsSelected(IPackageNode package) => _selectedPackages.Count == 0 ||
            _selectedPackages.Contains(Key(package), StringComparer.OrdinalIgnoreCase);

        private bool IsOfSelectedClass(IPackageNode package)
        {
            if (_applications == _lowLevelPackages)
            {
                return true;
            }

            var isApplication = string.Equals(package.Category, ApplicationClass, StringComparison.OrdinalIgnoreCase);
            return isApplication == _applications;
        }
    }
}
