using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.DataAdapter
{
    public class EvaluatedPackageReader : IEvaluatedPackageReader
    {
        private readonly ILogger<EvaluatedPackageReader> _log;
        private readonly bool _ignoreInstallCheck;

        public EvaluatedPackageReader(ILogger<EvaluatedPackageReader> log, bool ignoreInstallCheck)
        {
            _log = log;
            _ignoreInstallCheck = ignoreInstallCheck;
        }


        /// <summary>
        /// Only root packages are evaluated. Children of an installable root are added as
        /// Installable without their own checks, and children of other roots are left out.
        /// </summary>
        public async Task<IEnumerable<EvaluatedPackage>> CreateEvaluatedPackageList(ISystem system)
        {
            var packages = new List<EvaluatedPackage>();
            foreach (var package in system.Packages)
            {
                if (package.ParentId != null) continue;

                // When ignoreInstallCheck is set, every package counts as not installed, so any
                // package whose condition holds becomes Installable.
                var isInstalled = _ignoreInstallCheck ? false : await package.InstallCheck.Eval(package).ConfigureAwait(false);
                var canBeInstalled = await package.Condition.Eval(package).ConfigureAwait(false);
                this._log.LogInformation($"Package {package.SoftwareVariantId} ({package.DisplayName}): isInstalled={isInstalled} canBeInstalled={canBeInstalled}");

                // A package is installable only when its condition holds and it is not yet
                // installed.
                var evaluatedPackage = (isInstalled, canBeInstalled) switch
                {
                    // not installed and conditions not met => no child packages
                    (false, false) => new EvaluatedPackage(package, InstallationStatus.NotInstallable),
                    // not installed and conditions met => also add all children
                    (false, true) => new EvaluatedPackage(package, InstallationStatus.Installable),
                    // conditions are not met (e.g. no patten) but package is already installed => no child packages
                    (true, false) => new EvaluatedPackage(package, InstallationStatus.NotInstallable),
                    // conditions are met (when installing to non actual os e.g. do not install PCI driver pack if cd driver pack is installed) and package is already installed => no child packages
                    (true, true) => new EvaluatedPackage(package, InstallationStatus.AlreadyInstalled),
                };
                packages.Add(evaluatedPackage);
                if (evaluatedPackage.Status == InstallationStatus.Installable)
                {
                    // Device detection and intallation of software variant to non actual os
                    packages.AddRange(GetChildPackages(evaluatedPackage, system));
                }
            }

            return packages;


            //Recursively searches for all child packages of the current package
            static IEnumerable<EvaluatedPackage> GetChildPackages(EvaluatedPackage checkedPackage, ISystem system)
            {
                // The whole package list is scanned for each node, so the cost is quadratic in the
                // package count.
                var childPackages = system.Packages.Where(it => it.ParentId == checkedPackage.Package.SoftwareVariantId).ToImmutableList();
                var res = ImmutableList<EvaluatedPackage>.Empty;

                foreach (var package in childPackages)
                {
                    var evaluatedPackage = new EvaluatedPackage(package, InstallationStatus.Installable);
                    res = res.Add(evaluatedPackage);
                    var packages = GetChildPackages(evaluatedPackage, system);
                    res = res.AddRange(packages);
                }

                return res;
            }
        }
    }
}
