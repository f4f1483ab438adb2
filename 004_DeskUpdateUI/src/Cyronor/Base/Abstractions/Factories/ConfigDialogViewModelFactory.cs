/*
 * Builds one ConfigDialogViewModel in the constructor and returns that same instance from every
 * Create call.
 */
using Cyronor.Base.Tools;
using DeskUpdate.UI.ViewModels.Config;
using Microsoft.Extensions.Logging;

namespace Cyronor.Base.Abstractions.Factories
{
    public class ConfigDialogViewModelFactory: IPanelFactory
    {
        private readonly ConfigDialogViewModel _configDialogViewModel;

        public ConfigDialogViewModelFactory(ILogger<ConfigDialogViewModel> logger, ITaskSchedulerManager taskSchedulerManager, IProcessHelper processHelper, string appFolder, AutomaticUpdateCheck automaticUpdateCheck)
        {
            _configDialogViewModel = new ConfigDialogViewModel(logger,taskSchedulerManager, processHelper,appFolder,automaticUpdateCheck);
        }

        /// <summary>
        /// Callers share a single view model, so state set by one caller is visible to the next.
        /// </summary>
        public ConfigDialogViewModel Create()
        {
            return _configDialogViewModel;
        }
    }
}
