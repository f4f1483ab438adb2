/*
 * Turns the panel's two actions into panel commands: resuming maps to StartScan, and cancelling
 * maps to Cancel only after the user answers Yes in a confirmation box.
 */
using DeskUpdate.UI.Helper;
using System.Windows;

namespace DeskUpdate.UI.ViewModels.Panels.PendingOperation
{
    /// <summary>
    /// Panel asking whether to resume a pending installation with a new scan or to drop it.
    /// </summary>
    public sealed class PendingOperationPanelViewModel : Cyronor.Base.Abstractions.Panels.PanelViewModelBase
    {
        /// <summary>
        /// Used only to display exceptions raised in CancelInstallation.
        /// </summary>
        private readonly DUAction _duAction;

        public PendingOperationPanelViewModel(DUAction duAction)
        {
            _duAction = duAction;
            DisplayName = Properties.Resources.PendingOperationPanel_Title;
        }

        public void ResumeInstallation()
        {
            OnFinished(PanelCommand.StartScan);
        }

        /// <summary>
        /// A No answer leaves the panel open without issuing any command; an exception from the box
        /// or the command is shown through DUAction and the panel closes.
        /// </summary>
        public void CancelInstallation()
        {
            try
            {
                MessageBoxResult result = MessageBox.Show(
                    Properties.Resources.PendingOperationPanel_CancelConfirmation,
                    Properties.Resources.ApplicationTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question
                );
                if (result == MessageBoxResult.Yes)
                {
                    OnFinished(PanelCommand.Cancel);
                }
            }
            catch (System.Exception ex)
            {
                _duAction.ShowException(ex);
                TryClose();
            }
        }
    }
}
