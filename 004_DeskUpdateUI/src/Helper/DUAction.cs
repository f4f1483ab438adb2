/*
 * Shows an exception dialog on the WPF UI thread: ShowException builds an ExceptionDialogViewModel
 * and opens it modally through the window manager, wrapped in a dispatcher call so callers on any
 * thread can use it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using DeskUpdate.UI.ViewModels.Exceptions;
using Caliburn.Micro;

namespace DeskUpdate.UI.Helper
{
    public class DUAction
    {
        private readonly IWindowManager _windowManager;

        public DUAction(IWindowManager windowManager)
        {
            _windowManager = windowManager;
        }

        private static void ExecuteAsyncOnUIThread(Action action)
        {
            // Dispatcher.Invoke runs synchronously, so the caller waits until the dialog closes;
            // with no dispatcher the action is skipped.
            Application.Current.Dispatcher?.Invoke(DispatcherPriority.Normal, action);
        }

        public void ShowException(Exception ex)
        {
            ExecuteAsyncOnUIThread(() =>
            {
                var dialog = new ExceptionDialogViewModel(ex, false);
                _windowManager.ShowDialog(dialog);
            });
        }
    }
}
