/*
 * Dialog view model for an error. It wraps the exception in an ExceptionViewModel under the dialog
 * heading. It closes with result true on Retry and false on Exit, and the code that opened the
 * dialog reads that result.
 */
using System;
using Caliburn.Micro;
using DeskUpdate.UI.Properties;
using DeskUpdate.UI.ViewModels.Config;

namespace DeskUpdate.UI.ViewModels.Exceptions
{
    public sealed class ExceptionDialogViewModel : Screen
    {
        public bool CanRetry { get; } = true;

        public ExceptionDialogViewModel(Exception exception, bool canRetry)
        {
            DisplayName = Resources.ApplicationTitle;

            CanRetry = canRetry;

            ExceptionViewModel = new ExceptionViewModel(exception, Resources.ExceptionDialog_Head);
        }

        public ExceptionViewModel ExceptionViewModel { get; }

        public void Retry()
        {
            TryClose(true);
        }

        public void Exit()
        {
            TryClose(false);
        }
    }
}
