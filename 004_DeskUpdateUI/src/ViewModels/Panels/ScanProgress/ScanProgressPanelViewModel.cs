/*
 * Performs the scan step once the view is loaded. It first checks for a newer version of the
 * application itself, then reads the installable packages. It finishes with a self-update, cancel,
 * scan-result or up-to-date command. Cancel only sets a flag that is checked after the package
 * read completes, and CanClose blocks closing while the scan is marked running. A failed version
 * check is logged and skipped; any other failure is wrapped, passed to App.HandleException, and
 * the panel closes.
 */
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using PackageEntry = DeskUpdate.UI.ViewModels.Panels.ScanResult.PackageEntry;

namespace DeskUpdate.UI.ViewModels.Panels.ScanProgress
{
    public sealed class ScanProgressPanelViewModel : PanelViewModelBase
    {
        private readonly IBaseDataAccess _dataAccess;
        private readonly IInstallablePackageReader _installablePackageReader;
        private readonly ISystemAccess _systemAccess;
        private readonly ILogger<ScanProgressPanelViewModel> _log;
        private readonly IUpdateManager _updateManager;
        private readonly Version _productVersion;
        private bool _isRunning;
        private bool _isCanceled;
        private string _scanProgressText;
        private bool _canCancel = true;
        public ScanProgressPanelViewModel(
            IBaseDataAccess dataAccess,
            IInstallablePackageReader installablePackageReader,
            ISystemAccess systemAccess,
            ILogger<ScanProgressPanelViewModel> log,
            IUpdateManager updateManager,
            Version productVersion)
        {
            _dataAccess = dataAccess;
            _installablePackageReader = installablePackageReader;
            _systemAccess = systemAccess;
            _log = log;
            _updateManager = updateManager;
            _productVersion = productVersion;

            DisplayName = Properties.Resources.ScanProgressPanel_Title;
            _isCanceled = false;
        }

        public string ScanProgressText
        {
            get => _scanProgressText;
            set
            {
                _scanProgressText = value;
                NotifyOfPropertyChange(nameof(ScanProgressText));
            }
        }

        public bool CanCancel
        {
            get => _canCancel;
            private set
            {
                _canCancel = value;
                NotifyOfPropertyChange(nameof(CanCancel));
            }
        }

        /// <summary>
        /// Does not interrupt the running read and asks for no confirmation. It marks the scan
        /// cancelled, disables the button and changes the text; the flag takes effect only after
        /// the packages are read.
        /// </summary>
        public void Cancel()
        {
            _isCanceled = true;
            CanCancel = false;
            ScanProgressText = Properties.Resources.ScanProgressPanel_CancelText;
        }

        /// <summary>
        /// Clears the running flag so CanClose allows closing once a command has been issued.
        /// </summary>
        protected override void OnFinished(PanelCommand panelCommand)
        {
            _isRunning = false;
            base.OnFinished(panelCommand);
        }

        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);
                _isRunning = true;
                _isCanceled = false;
                CanCancel = true;
                ScanProgressText = Properties.Resources.ScanProgressPanel_ProgressText;

                // check for deskupdate update
                try
                {
                    // Any non-null version ends the scan early: the panel finishes with the
                    // self-update command holding the current product version and the returned
                    // one, and no packages are read.
                    var version = await _updateManager.GetNewVersion();
                    if (version != null)
                    {
                        OnFinished(PanelCommand.ShowSelfUpdatePanel(_productVersion, version));
                        return;
                    }
                }
                catch (Exception e)
                {
                    _log.LogWarning(e, "Failed to read update version");
                }

                // Each package is wrapped in a PackageEntry with a null second argument. Select is
                // deferred, so Any() enumerates the query and each later enumeration creates new
                // entries.
                var packages =
                    (await _installablePackageReader.Read())
                        .Select(it => new PackageEntry(it, null));

                // check for cancel
                if (_isCanceled)
                {
                    OnFinished(PanelCommand.Cancel);
                    return;
                }

                // A non-empty list goes to the basic result panel; an empty one means there is
                // nothing to install and shows the up-to-date panel.
                if (packages.Any())
                {
                    OnFinished(PanelCommand.ShowScanResultBasicPanel(packages));
                }
                else
                {
                    OnFinished(PanelCommand.ShowUpToDatePanel);
                }
            }
            catch (Exception e)
            {
                App.HandleException(ExceptionHelper.Wrap(e));
                TryClose();
            }
        }

        /// <summary>
        /// Writes one information line stating whether the high encryption log is enabled or
        /// disabled.
        /// </summary>
        private void LogHighEncryptionStatus(bool highEncryptionLogStatus)
        {
            string status = highEncryptionLogStatus ? "enabled" : "disabled";
            _log.LogInformation("High encryption log is " + status);
        }

        /// <inheritdoc />
        public override void CanClose(Action<bool> callback)
        {
            // The close is refused through the callback before the notice box is shown, so the
            // scan is never interrupted by a close request.
            if (_isRunning)
            {
                callback(false);
                System.Windows.MessageBox.Show(
                    Properties.Resources.Application_StillActive,
                    Properties.Resources.ApplicationTitle,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            else
            {
                callback(true);
            }
        }
    }
}
