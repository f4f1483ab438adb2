/*
 * Offers an update of the application itself, showing the running and the available version, and
 * turns the button press into the next panel command. The factory keeps the shared services and
 * adds the two versions per panel. Whether the application is installed is read once at
 * construction and decides both the button text and what a press does: when installed the
 * self-update starts, otherwise the application is told to terminate.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.Properties;
using System;
using Cyronor.Base.DataModel;
using Cyronor.Installer.Abstractions;

namespace DeskUpdate.UI.ViewModels.Panels.SelfUpdate
{
    public class SelfUpdatePanelViewModelFactory
        : IPanelFactory
    {
        private readonly IInstallationChecker _installationChecker;
        private readonly IDataAccessSelector _dataAccessSelector;

        public SelfUpdatePanelViewModelFactory(IInstallationChecker installationChecker, IDataAccessSelector dataAccessSelector)
        {
            this._installationChecker = installationChecker;
            _dataAccessSelector = dataAccessSelector;
        }

        public SelfUpdatePanelViewModel Create(Version currentVersion, DuDeskUpdateVersion targetVersion)
        {
            return new SelfUpdatePanelViewModel(_installationChecker, _dataAccessSelector, currentVersion, targetVersion);
        }
    }

    public class SelfUpdatePanelViewModel : PanelViewModelBase
    {
        private readonly bool _isInstalled;
        private readonly Version _currentVersion;
        private readonly DuDeskUpdateVersion _targetVersion;
        private readonly IDataAccessSelector _dataAccessSelector;
        private bool _canStartUpdate = true;

        public SelfUpdatePanelViewModel(IInstallationChecker installationChecker, IDataAccessSelector dataAccessSelector, Version currentVersion, DuDeskUpdateVersion targetVersion)
        {

            // Read once here; later changes to the installation state do not affect this panel.
            _isInstalled = installationChecker.IsInstalled;
            _currentVersion = currentVersion;
            _targetVersion = targetVersion;
            _dataAccessSelector = dataAccessSelector;

            DisplayName=Resources.SelfUpdatePanel_Title;
            if (_isInstalled)
            {
                ButtonText = Resources.SelfUpdatePanel_StartUpdate;
            }
            else
            {
                 ButtonText = "Exit";
            }
        }

        public string ButtonText { get; }


        public string CurrentVersion => _currentVersion.ToString();

        public string NewVersion => _targetVersion.Version;

        public bool CanStartUpdate
        {
            get => _canStartUpdate;
            set
            {
                // Raises PropertyChanged only on an actual change, so setting the same value twice
                // notifies nothing.
                if (value != _canStartUpdate)
                {
                    _canStartUpdate = value; 
                    NotifyOfPropertyChange(nameof(CanStartUpdate));
                }
            }
        }

        public async void StartUpdate()
        {
            // Disabled before anything else; on the terminate path the button is not enabled
            // again.
            CanStartUpdate = false;
            if (_isInstalled)
            {
                try
                {
                    // Hands the target version on as the self-update command; the finally block
                    // enables the button again even if OnFinished throws.
                    OnFinished(PanelCommand.StartSelfUpdate(_targetVersion));
                }
                finally
                {
                    CanStartUpdate = true;
                }
            }
            else
            {
                OnFinished(PanelCommand.TerminateCommand());
            }
        }
    }
}
