/*
 * Decides whether high-encryption logging may run, asking the user only while the status is
 * Unknown. QueryStatus calls QueryUserConsent, which creates the logging terms-of-service dialog
 * and shows it modally on the UI thread through Caliburn's Execute.OnUIThreadAsync. The answer is
 * stored in CurrentStatus as Enabled or Disabled, so later calls return it without showing the
 * dialog again; a status passed in as already known is never asked about.
 */
using DeskUpdate.UI.ViewModels.Factories;
using DeskUpdate.UI.ViewModels.TermsOfService;
using Cyronor.Base.Abstractions;
using Caliburn.Micro;
using System.Threading.Tasks;
using System.Windows;

namespace DeskUpdate.UI.Helper
{
    public class HighEncryptionLogReader : IHighEncryptionLogReader
    {
        private readonly TermsOfServiceDialogViewModelFactory _termsOfServiceDialogViewModelFactory;
        private readonly IWindowManager _windowManager;

        public HighEncryptionLogReader(TermsOfServiceDialogViewModelFactory termsOfServiceDialogViewModelFactory,
            IWindowManager windowManager, HighEncryptionLogStatus currentStatus)
        {
            _termsOfServiceDialogViewModelFactory = termsOfServiceDialogViewModelFactory;
            _windowManager = windowManager;
            CurrentStatus = currentStatus;
        }

        private async Task<bool> QueryUserConsent()
        {
            bool accepted = false;
            await Execute.OnUIThreadAsync(() =>
            {
                var dialog = _termsOfServiceDialogViewModelFactory.Create(TermsOfServiceType.Logging);
                var dialogResult = _windowManager.ShowDialog(dialog);
                // ShowDialog returns a nullable bool, so both false and null (closed without
                // accepting) count as refusal.
                accepted = dialogResult == true;
            });

            return accepted;
        }

        public HighEncryptionLogStatus CurrentStatus { get; private set; }
        public async Task<HighEncryptionLogStatus> QueryStatus()
        {
            if (CurrentStatus == HighEncryptionLogStatus.Unknown)
            {
                var result = await QueryUserConsent();
                CurrentStatus = result ? HighEncryptionLogStatus.Enabled : HighEncryptionLogStatus.Disabled;
            }

            return CurrentStatus;
        }
    }
}
