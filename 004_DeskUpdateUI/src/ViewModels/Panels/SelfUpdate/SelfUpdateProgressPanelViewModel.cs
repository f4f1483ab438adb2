/*
 * Downloads the new application package, checks it, starts it and ends the running application as
 * soon as the panel is activated. The factory holds the shared services and supplies, per panel,
 * the version to fetch. All work runs in OnActivate with no user action: the file is loaded
 * through the current package repository, passed through the signature check, launched as a
 * separate process from its own folder, and then the current process exits with code 0.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using Cyronor.Base.DataModel;
using Cyronor.Base.Tools;
using DeskUpdate.UI.Properties;
using System;
using System.IO;
using System.Threading;

namespace DeskUpdate.UI.ViewModels.Panels.SelfUpdate
{
    public class SelfUpdateProgressPanelViewModelFactory
        :IPanelFactory
    {
        private readonly ISystemAccess _systemAccess;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IAsyncProgressFactory _asyncProgressFactory;
        private readonly IProcessHelper _processHelper;

        public SelfUpdateProgressPanelViewModelFactory(
            ISystemAccess systemAccess, IDataAccessSelector dataAccessSelector, IAsyncProgressFactory asyncProgressFactory, IProcessHelper processHelper)
        {
            this._systemAccess = systemAccess;
            this._dataAccessSelector = dataAccessSelector;
            this._asyncProgressFactory = asyncProgressFactory;
            this._processHelper = processHelper;
        }

        public SelfUpdateProgressPanelViewModel Create(DuDeskUpdateVersionsBase duDeskUpdateVersionBase)
        {
            return new SelfUpdateProgressPanelViewModel(_systemAccess, _dataAccessSelector, _asyncProgressFactory, _processHelper, duDeskUpdateVersionBase);
        }
    }

    public sealed class SelfUpdateProgressPanelViewModel : PanelViewModelBase
    {
        private readonly ISystemAccess _systemAccess;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IAsyncProgressFactory _asyncProgressFactory;
        private readonly DuDeskUpdateVersionsBase _duDeskUpdateVersionBase;
        private readonly IProcessHelper _processHelper;

        public SelfUpdateProgressPanelViewModel(ISystemAccess systemAccess, IDataAccessSelector dataAccessSelector, IAsyncProgressFactory asyncProgressFactory, IProcessHelper processHelper, DuDeskUpdateVersionsBase duDeskUpdateVersionBase)
        {
            this._systemAccess = systemAccess;
            this._dataAccessSelector = dataAccessSelector;
            this._asyncProgressFactory = asyncProgressFactory;
            _duDeskUpdateVersionBase = duDeskUpdateVersionBase;
            _processHelper = processHelper;
            DisplayName = Resources.SelfUpdateProgress_Title;
        }

        protected override async void OnActivate()
        {
            base.OnActivate();

            // Progress is reported as a DownloadPackage task whose events go to a
            // LogEventPublisher.
            var progressObject = new AsyncProgressObject(new LogEventPublisher(), TaskType.DownloadPackage, 0);

            // Loads the requested version from whichever package repository the data access
            // selector currently provides.
            var file = await _dataAccessSelector.PackageRepository.LoadDeskUpdateFileAsync(_duDeskUpdateVersionBase, true, progressObject, new CancellationTokenSource().Token);

            // Must come before the launch: if the check throws, the file is not started and the
            // application does not exit.
            file.ThrowOnUnverifedPelvitiaSignature();

            // Starts the downloaded file with no arguments and its own directory as working
            // directory, without waiting for it.
            _processHelper.StartAndForget(file.FullName, "", Path.GetDirectoryName(file.FullName));
            // Ends this process right after the launch with exit code 0, so this panel never
            // finishes through OnFinished.
            Environment.Exit(0);
        }

        private class EventPublisher : IEventPublisher
        {
            public void Publish<T>(T eventObj) where T : class
            {
            }
        }
    }
}
