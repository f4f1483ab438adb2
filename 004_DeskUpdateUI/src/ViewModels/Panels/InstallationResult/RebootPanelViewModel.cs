/*
 * Result panel shown after installation. It picks its text, success marker and button caption from
 * the installation's MethodResult. Its button action finishes the panel with a RebootCommand
 * carrying that same result, which the handler of the command receives.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;

namespace DeskUpdate.UI.ViewModels.Panels.InstallationResult
{
    public sealed class RebootPanelViewModel : PanelViewModelBase
    {
        private readonly Cyronor.Base.Abstractions.MethodResult _methodResult;
        private readonly IRebootManager _rebootManager;
        private string _buttonText, _rebootText;
        private bool _showSuccess;
        /// <summary>
        /// Defaults are set before the switch: the reboot text and a success marker, with no button
        /// text yet.
        /// </summary>
        public RebootPanelViewModel(Cyronor.Base.Abstractions.MethodResult mr, IRebootManager rebootManager)
        {
            DisplayName = Properties.Resources.RebootPanel_Title;
            _rebootText = Properties.Resources.RebootPanel_Text;
            _showSuccess = true;
            _methodResult = mr;
            _rebootManager = rebootManager;

            switch (mr)
            {
                // NoReboot shows the up-to-date text with success and an Exit caption, while
                // RebootRequired and ShutdownRequired both show the reboot text without success
                // and a Reboot caption. Any other value keeps the defaults, so the button text
                // stays unset.
                case MethodResult.NoReboot:
                    _rebootText = Properties.Resources.UpToDatePanel_SystemUpToDateText;
                    _showSuccess = true;
                    _buttonText = Properties.Resources.UpToDatePanel_Button_Exit;
                    return;
                case MethodResult.RebootRequired:
                    _rebootText = Properties.Resources.RebootPanel_Text;
                    _showSuccess = false;
                    _buttonText = Properties.Resources.RebootPanel_Button_Reboot;
                    break;
                case MethodResult.ShutdownRequired:
                    _rebootText = Properties.Resources.RebootPanel_Text;
                    _showSuccess = false;
                    _buttonText = Properties.Resources.RebootPanel_Button_Reboot;
                    break;
            }
        }

        public string RebootText
        {
            get => _rebootText;
            set
            {
                _rebootText = value;
                NotifyOfPropertyChange(nameof(RebootText));
            }
        }

        public bool ShowSuccess
        {
            get => _showSuccess;
            set
            {
                _showSuccess = value;
                NotifyOfPropertyChange(nameof(ShowSuccess));
            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                _buttonText = value;
                NotifyOfPropertyChange(nameof(ButtonText));
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// Sends the original result instead of a fixed action, so the command handler can tell
        /// whether the run needed no reboot, a reboot or a shutdown.
        /// </summary>
        public void Reboot()
        {
            OnFinished(new RebootCommand(_methodResult));
        }
    }
}
