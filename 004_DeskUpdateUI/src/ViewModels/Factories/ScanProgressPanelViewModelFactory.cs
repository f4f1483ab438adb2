/*
 * Factory that collects the scan dependencies once: the logger, package reader, system access,
 * update manager and the running product version. Create takes the data access chosen for one scan
 * and builds a new ScanProgressPanelViewModel with it and the stored dependencies. Each scan
 * therefore gets a fresh panel while the services are shared.
 */
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.ScanProgress;
using Microsoft.Extensions.Logging;
using System;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class ScanProgressPanelViewModelFactory : IPanelFactory
    {
        private readonly Version _productVersion;
        private readonly IInstallablePackageReader _installablePackageReader;
        private readonly ISystemAccess _systemAccess;
        private readonly ILogger<ScanProgressPanelViewModel> _log;
        private readonly IUpdateManager _updateManager;

        public ScanProgressPanelViewModelFactory(
            ILogger<ScanProgressPanelViewModel> log,
            IInstallablePackageReader installablePackageReader,
            ISystemAccess systemAccess,
            IUpdateManager updateManager,
            Version productVersion)
        {
            _installablePackageReader = installablePackageReader;
            _productVersion = productVersion;
            _systemAccess = systemAccess;
            _log = log;
            _updateManager = updateManager;
        }

        public ScanProgressPanelViewModel Create(IBaseDataAccess dataAccess)
        {
            return new ScanProgressPanelViewModel(dataAccess, _installablePackageReader, _systemAccess, _log, _updateManager, _productVersion);
        }
    }
}
