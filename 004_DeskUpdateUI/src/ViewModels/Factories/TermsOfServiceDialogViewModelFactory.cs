/*
 * Factory that keeps the logger and system access and creates a new TermsOfServiceDialogViewModel
 * for each requested TermsOfServiceType, so one factory instance serves each kind of terms dialog.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;
using DeskUpdate.UI.ViewModels.TermsOfService;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class TermsOfServiceDialogViewModelFactory : IPanelFactory
    {
        private readonly ILogger<TermsOfServiceDialogViewModel> _logger;
        private readonly ISystemAccess _systemAccess;

        public TermsOfServiceDialogViewModelFactory(ILogger<TermsOfServiceDialogViewModel> logger, ISystemAccess systemAccess)
        {
            _logger = logger;
            _systemAccess = systemAccess;
        }

        public TermsOfServiceDialogViewModel Create(TermsOfServiceType termsOfServiceType)
        {
            return new TermsOfServiceDialogViewModel(_logger, _systemAccess, termsOfServiceType);
        }
    }
}
