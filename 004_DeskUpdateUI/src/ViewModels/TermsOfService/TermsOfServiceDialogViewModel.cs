/*
 * Shows a terms dialog of either the license or the logging kind and allows confirming only after
 * the acceptance box is ticked. License acceptance is stored as a registry value of 1 through
 * ISystemAccess. TermsOfServiceAlreadyAccepted reads that value so callers can skip the dialog.
 * Logging acceptance is reported only through the dialog result.
 */
using System;
using Caliburn.Micro;
using DeskUpdate.UI.Properties;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace DeskUpdate.UI.ViewModels.TermsOfService
{
    public sealed class TermsOfServiceDialogViewModel : Screen
    {
        private const string REG_KEY = @"HKEY_CURRENT_USER\Software\Pelvitia\DeskUpdate";
        private const string REG_VALUE = "TermsOfServiceAccepted";

        private readonly ILogger<TermsOfServiceDialogViewModel> _log;
        private readonly ISystemAccess _systemAccess;

        private readonly TermsOfServiceType _termsOfServiceType;

        private bool _isAccepted;

        public TermsOfServiceDialogViewModel(ILogger<TermsOfServiceDialogViewModel> log, ISystemAccess systemAccess,
            TermsOfServiceType termsOfServiceType = TermsOfServiceType.License)
        {
            DisplayName = Resources.TermsOfService_Title;
            _termsOfServiceType = termsOfServiceType;
            _log = log;
            _systemAccess = systemAccess;
            // Any other kind leaves AcceptText null.
            switch (_termsOfServiceType)
            {
                case TermsOfServiceType.License:
                    AcceptText = Resources.TermsOfService_CheckBox_Accept;
                    break;
                case TermsOfServiceType.Logging:
                    AcceptText = Resources.TermsOfService_CheckBox_Accept_Logging;
                    break;
            }
        }

        public string AcceptText { get; }

        public bool IsAccepted
        {
            get => _isAccepted;
            set
            {
                _isAccepted = value;
                NotifyOfPropertyChange(nameof(IsAccepted));
                // CanOk is derived from this flag, so its change must be raised too for the Ok
                // button's guard to update.
                NotifyOfPropertyChange(nameof(CanOk));
            }
        }

        public bool TermsOfServiceAlreadyAccepted()
        {
            var result = false;
            try
            {
                // Only an integer 1 counts as accepted; an absent value, a value of another type,
                // or a read that throws all yield false.
                var iResult = _systemAccess.GetValue(REG_KEY, REG_VALUE, "default", 0) as int?;
                result = iResult == 1;
            }
            catch (Exception e)
            {
                _log.LogError(e,
                    $"Could not read '{REG_VALUE}' registry value from '{REG_KEY}'.");
            }

            return result;
        }

        public bool CanOk => _isAccepted;

        public void Ok()
        {
            // Only license acceptance is stored; a logging acceptance closes with true but writes
            // nothing.
            if (_termsOfServiceType == TermsOfServiceType.License)
            {
                try
                {
                    _systemAccess.SetRegistryValue(REG_KEY, REG_VALUE, 1);
                }
                catch (Exception e)
                {
                    _log.LogError(e,
                        "Could not set 'TermsOfServiceAccepted' registry value to 'HKEY_CURRENT_USER\\Software\\Pelvitia\\DeskUpdate'.");
                }
            }

            // Closes with true even if storing failed, because that failure is only logged.
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
