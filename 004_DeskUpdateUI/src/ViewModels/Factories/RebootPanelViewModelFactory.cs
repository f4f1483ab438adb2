/*
 * Factory holding the reboot manager; each Create call builds a new RebootPanelViewModel for the
 * given installation result, so the panel's text and button follow that result.
 */
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.InstallationResult;
using Cyronor.Base.Abstractions.Panels;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class RebootPanelViewModelFactory : IPanelFactory
    {
        private readonly IRebootManager _rebootManager;

        public RebootPanelViewModelFactory(IRebootManager rebootManager)
        {
            _rebootManager = rebootManager;
        }

        public RebootPanelViewModel Create(Cyronor.Base.Abstractions.MethodResult mr)
        {
            return new RebootPanelViewModel(mr, _rebootManager);
        }
    }
}
