/*
 * Runs the download, extraction and installation of a fixed package list while the panel is
 * active, turning progress callbacks into bound texts and bar values. OnActivate drives the run:
 * it blocks the config dialog and awaits the installer with two progress callbacks and a
 * cancellation token. It then finishes the panel with either a cancel command or a reboot-panel
 * command carrying the result and the reboot and shutdown choices. Cancel asks for confirmation
 * and signals the token, and CanClose refuses to close while a run is marked active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using Cyronor.Base.Errors;
using static Cyronor.Base.Errors.ErrorCodes;

namespace DeskUpdate.UI.ViewModels.Panels.InstallationProgress
{
    public sealed class InstallationProgressPanelViewModel : PanelViewModelBase
    {
        private readonly MainWindowViewModel _mainWindowViewModel;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IPrepareAndInstall _installer;
        /// <summary>
        /// Copied with ToList at construction, so the count shown and the list handed to the
        /// installer stay the same for the whole run.
        /// </summary>
        private readonly List<IPackageNode> _packagesToInstall;
        /// <summary>
        /// One source per panel; its token goes to the installer, and Cancel is the only place it
        /// is signaled.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// _isRunning gates CanClose; _isCanceled decides at the end whether a run that returned
        /// normally counts as cancelled.
        /// </summary>
        private bool _isRunning,
            _isCanceled,
            _isRebootAllowed,
            _shutdownAfterInstallation;
        private string _downloadProgressText,
            _installationProgressText;
        private int _downloadProgress,
            _installProgress;
        private bool _downloadProgressVisible;
        private bool _isIndeterminateDownload = true;
        private bool _isIndeterminateInstall = true;
        private bool _canCancel = true;

        public InstallationProgressPanelViewModel(
            IDataAccessSelector dataAccessSelector,
            MainWindowViewModel mainWindowViewModel,
            IPrepareAndInstall installer,
            IEnumerable<IPackageNode> packagesToInstall)
        {
            _mainWindowViewModel = mainWindowViewModel;
            _dataAccessSelector = dataAccessSelector;
            _installer = installer;
            _packagesToInstall = packagesToInstall.ToList();
            _cancellationTokenSource = new CancellationTokenSource();
            DisplayName = Properties.Resources.InstallationProgressPanel_Title;
            _isCanceled = false;
        }

        /// <summary>
        /// This and ShutdownAfterInstallation are read only after the installer has returned and
        /// are passed on in the reboot-panel command, so a change made during the run still counts.
        /// </summary>
        public bool IsRebootAllowed
        {
            get => _isRebootAllowed;
            set
            {
                _isRebootAllowed = value;
                NotifyOfPropertyChange(nameof(IsRebootAllowed));
            }
        }

        public bool ShutdownAfterInstallation
        {
            get => _shutdownAfterInstallation;
            set
            {
                _shutdownAfterInstallation = value;
                NotifyOfPropertyChange(nameof(ShutdownAfterInstallation));
            }
        }

        public string DownloadProgressText
        {
            get => _downloadProgressText;
            set
            {
                _downloadProgressText = value;
                NotifyOfPropertyChange(nameof(DownloadProgressText));
            }
        }

        public string InstallationProgressText
        {
            get => _installationProgressText;
            set
            {
                _installationProgressText = value;
                NotifyOfPropertyChange(nameof(InstallationProgressText));
            }
        }

        public int DownloadProgress
        {
            get => _downloadProgress;
            set
            {
                _downloadProgress = value;
                NotifyOfPropertyChange(nameof(DownloadProgress));
            }
        }

        /// <summary>
        /// Cleared by the first download progress callback, switching the bar from indeterminate to
        /// a percentage.
        /// </summary>
        private bool IsIndeterminateDownload
        {
            get => _isIndeterminateDownload;
            set
            {
                _isIndeterminateDownload = value;
                NotifyOfPropertyChange(nameof(IsIndeterminateDownload));
            }
        }

        private bool IsIndeterminateInstall
        {
            get => _isIndeterminateInstall;
            set
            {
                _isIndeterminateInstall = value;
                NotifyOfPropertyChange(nameof(IsIndeterminateInstall));
            }
        }

        public bool DownloadProgressVisible
        {
            get => _downloadProgressVisible;
            set
            {
                _downloadProgressVisible = value;
                NotifyOfPropertyChange(nameof(DownloadProgressVisible));
            }
        }

        public int InstallProgress
        {
            get => _installProgress;
            set
            {
                _installProgress = value;
                NotifyOfPropertyChange(nameof(InstallProgress));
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
        /// Asks first, and a No changes nothing. On Yes the flags are set before the token is
        /// signaled, so when the installer returns, OnActivate reports Cancel instead of a result.
        /// </summary>
        public void Cancel()
        {
            var result = MessageBox.Show(Properties.Resources.PendingOperationPanel_CancelConfirmation, "",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _isCanceled = true;
                CanCancel = false;
                InstallationProgressText = Properties.Resources.InstallationProgressPanel_CancelingInstallation;
                _cancellationTokenSource.Cancel();
                // Cleared right away, so CanClose stops blocking as soon as the user confirms
                // rather than when the installer has stopped.
                _isRunning = false;
            }
        }

        /// <summary>
        /// Both normal endings pass here: it clears the running flag and re-enables the config
        /// dialog on the main window before the base class handles the command.
        /// </summary>
        protected override void OnFinished(PanelCommand panelCommand)
        {
            _isRunning = false;
            _mainWindowViewModel.CanOpenConfig = true;
            base.OnFinished(panelCommand);
        }

        /// <summary>
        /// As an async void override, its failures are all handled in the catch below; the flags
        /// are reset at the start of each activation.
        /// </summary>
        protected override async void OnActivate()
        {
            try
            {
                base.OnActivate();
                _isRunning = true;
                _mainWindowViewModel.CanOpenConfig = false;
                _isCanceled = false;
                CanCancel = true;

                // Local data only needs extraction, so the download bar is hidden; any other
                // source type shows the bar for download and extraction.
                if (_dataAccessSelector.DataAccessType == DataAccessType.Local)
                {
                    DownloadProgressText = Properties.Resources.InstallationProgressPanel_StartingExtraction;
                    DownloadProgressVisible = false;
                }
                else
                {
                    DownloadProgressText = Properties.Resources.InstallationProgressPanel_StartingDownloadAndExtraction;
                    DownloadProgressVisible = true;
                }

                // Starts at package 0 of the total with an empty caption, for example 0 of 3,
                // until the first install callback arrives.
                InstallationProgressText = String.Format(Properties.Resources.InstallationProgressPanel_InstallingPackageXofY, 0, _packagesToInstall.Count, "");

                // The first callback reports download progress; the second reports install
                // progress with the current index, total and caption. Both write bound properties.
                var installResult = await _installer.PackageHandler(_packagesToInstall,
                    ((progress, msg) =>
                        {
                            DownloadProgress = progress.Progress;
                            IsIndeterminateDownload = false;
                        }
                    ),
                    ((progress, msg) =>
                        {
                            InstallProgress = progress.Progress;
                            InstallationProgressText = String.Format(Properties.Resources.InstallationProgressPanel_InstallingPackageXofY, progress.CurrentPackageIndex, progress.TotalPackages, progress.CurrentPackageCaption);
                        }
                    ),
                    _cancellationTokenSource.Token);
                // A run the user cancelled yields PanelCommand.Cancel even if the installer
                // returned a result; otherwise the result is cast to MethodResult and sent with
                // the current reboot and shutdown choices.
                OnFinished(_isCanceled
                    ? PanelCommand.Cancel
                    : PanelCommand.ShowRebootPanel((Cyronor.Base.Abstractions.MethodResult)installResult,
                        IsRebootAllowed, ShutdownAfterInstallation));
                // make sure result is shown for a short period
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                // Errors are wrapped first so that an installation cancellation can be recognised.
                // That case closes the panel silently; any other error goes to App.HandleException
                // before the panel closes.
                DuException exception = ExceptionHelper.Wrap(ex);
                if (exception is InstallationCancelledException)
                {
                    TryClose();
                    return;
                }

                App.HandleException(exception);
                TryClose();
            }
        }

        /// <inheritdoc />
        public override void CanClose(Action<bool> callback)
        {
            // The close is refused through the callback before the message box appears, so it is
            // already declined while the user reads the notice.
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
