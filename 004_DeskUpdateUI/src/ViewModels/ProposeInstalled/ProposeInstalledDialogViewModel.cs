/*
 * Asks whether to switch to the installed variant and keeps, in the current user's registry,
 * whether that question may still be asked. MainWindowViewModel shows it only while CanAsk is
 * true. Either answer clears the flag, so the question is not asked again until the value is set
 * back to 1.
 */
using System;
using Caliburn.Micro;
using DeskUpdate.UI.Properties;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace DeskUpdate.UI.ViewModels.ProposeInstalled
{
    public class ProposeInstalledDialogViewModel : Screen
    {
        private const string REG_KEY = @"HKEY_CURRENT_USER\Software\Pelvitia\DeskUpdate";
        private const string REG_VALUE = "ProposeInstalled";

        private readonly ILogger<ProposeInstalledDialogViewModel> _log;

        public ProposeInstalledDialogViewModel(ILogger<ProposeInstalledDialogViewModel> log)
        {
            DisplayName = Resources.ProposeInstalledDialog_Title;
            _log = log;
        }

        private bool _doNotAskAgain;
        public bool DoNotAskAgain
        {
            get => _doNotAskAgain;
            set
            {
                _doNotAskAgain = value;
                NotifyOfPropertyChange(nameof(DoNotAskAgain));
            }
        }

        /// <summary>
        /// Clearing CanAsk before closing makes the answer stick; the value passed to TryClose
        /// becomes the result of ShowDialog.
        /// </summary>
        public void Yes()
        {
            CanAsk = false;
            TryClose(true);
        }

        public void No()
        {
            CanAsk = false;
            TryClose(false);
        }

        public bool CanAsk
        {
            get
            {
                bool result = false;
                try
                {
                    // A missing value yields the default 0 and a missing key yields null, so both
                    // read as false, as does any value that is not an integer.
                    var iResult = Registry.GetValue(REG_KEY, REG_VALUE, 0) as int?;
                    result = iResult == 1;
                }
                catch (Exception e)
                {
                    _log.LogError(e,
                        $"Could not read '{REG_VALUE}' registry value from '{REG_KEY}'.");
                }

                return result;
            }
            private set
            {
                try
                {
                    // Stored as integer 1 or 0 to match the read above; SetValue creates the key
                    // if it does not exist.
                    Registry.SetValue(REG_KEY, REG_VALUE, value ? 1 : 0);
                }
                catch (Exception e)
                {
                    _log.LogError(e,
                        "Could not set 'ProposeInstalled' registry value to 'HKEY_CURRENT_USER\\Software\\Pelvitia\\DeskUpdate'.");
                }
            }
        }

    }
}
