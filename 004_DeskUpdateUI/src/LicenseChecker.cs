using Caliburn.Micro;
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Factories;
using DeskUpdate.UI.ViewModels.TermsOfService;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;
using Cyronor.Base.Errors;

namespace DeskUpdate.UI
{
    /// <summary>
    ///  Responsible for checking the license.
    /// </summary>
    public class LicenseChecker : ILicenseChecker
    {
        /// <summary>
        ///  Registry key to read TermsOfServiceAccepted value from.
        /// </summary>
        private const string RegKey = @"HKEY_CURRENT_USER\Software\Pelvitia\DeskUpdate";

        /// <summary>
        ///  Registry value used to determine whether terms of service should be accepted.
        /// </summary>
        private const string RegValue = "TermsOfServiceAccepted";

        private readonly ILogger<LicenseChecker> _log;
        private readonly IWindowManager _windowManager;
        private readonly ISystemAccess _systemAccess;
        private readonly TermsOfServiceDialogViewModelFactory _termsOfServiceDialogViewModelFactory;

        /// <summary>
        ///  C'tor.
        /// </summary>
        public LicenseChecker(ILogger<LicenseChecker> log, IWindowManager windowManager, ISystemAccess systemAccess, TermsOfServiceDialogViewModelFactory termsOfServiceDialogViewModelFactory)
        {
            this._log = log;
            this._windowManager = windowManager;
            this._systemAccess = systemAccess;
            this._termsOfServiceDialogViewModelFactory = termsOfServiceDialogViewModelFactory;
        }

        /// <summary>
        ///  Ensure given license (terms of service) has been accepted.
        ///  Otherwise, show terms of service dialog.
        /// </summary>
        public async Task EnsureLicenseIsAccepted()
        {
            // Captured by the UI-thread lambda below and read after the await, so it holds the
            // dialog result.
            var termsOfServiceAccepted = false;

            // A registry value of 1 skips the dialog entirely, so the user is asked only once.
            if (this.TermsOfServiceAlreadyAccepted())
            {
                return;
            }

            // The dialog must be created and shown on the UI thread; this method may be called
            // from a background thread.
            await Execute.OnUIThreadAsync(() =>
            {
                var termsOfServiceDialogViewModel = this._termsOfServiceDialogViewModelFactory.Create(
                    TermsOfServiceType.License);

                var windowResult = this._windowManager.ShowDialog(termsOfServiceDialogViewModel);

                // A dialog closed without a result (null) counts as rejection, the same as false.
                termsOfServiceAccepted = windowResult.GetValueOrDefault() == true;
            });

            // Rejection is raised as an error instead of a return value, so the caller cannot
            // carry on without acceptance.
            if (!termsOfServiceAccepted)
            {
                throw ErrorCodes.LicenseRejected();
            }
        }

        /// <summary>
        ///  Read license (terms of service) state from registry.
        ///  "HKEY_CURRENT_USER\Software\Pelvitia\DeskUpdate"
        ///  "TermsOfServiceAccepted"
        /// </summary>
        private bool TermsOfServiceAlreadyAccepted()
        {
            var isTermsOfServiceAccepted = false;
            try
            {
                // Only an int value of 1 counts; a missing value, another number or a value of
                // another type all give false.
                var registryValue = this._systemAccess.GetValue(RegKey, RegValue, "default", 0) as int?;
                isTermsOfServiceAccepted = (registryValue == 1);
            }
            catch (Exception e)
            {
                // A failed read is logged and treated as not accepted, which shows the dialog
                // again instead of stopping startup.
                _log.LogError(e, $@"Could not read '{RegValue}' registry value from '{RegKey}'.");
            }

            return isTermsOfServiceAccepted;
        }
    }
}
