/*
 * Factory that keeps the data access selector and installer it receives once. Every Create call
 * builds a new InstallationProgressPanelViewModel that combines them with the main window view
 * model and the packages given for that run.
 */
using System.Collections.Generic;
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.InstallationProgress;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class InstallationProgressPanelViewModelFactory : IPanelFactory
    {
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IPrepareAndInstall _prepareAndInstall;

        public InstallationProgressPanelViewModelFactory(IDataAccessSelector dataAccessSelector, IPrepareAndInstall prepareAndInstall)
        {
            _dataAccessSelector = dataAccessSelector;
            _prepareAndInstall = prepareAndInstall;
        }

        public InstallationProgressPanelViewModel Create(MainWindowViewModel mainWindowViewModel, IEnumerable<IPackageNode> packagesToInstall)
        {
            return new InstallationProgressPanelViewModel(_dataAccessSelector, mainWindowViewModel, _prepareAndInstall, packagesToInstall);
        }
    }
}
