/*
 * Sends every exception that reaches the WPF dispatcher to one static handler, which logs it,
 * finds or wraps a DuException, shows it, and then ends the process. The exception is shown in a
 * Caliburn.Micro dialog when a window manager resolves, and otherwise in a plain message box.
 */
using System;
using Cyronor.Base;
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Exceptions;
using DeskUpdate.UI.Properties;
using System.Windows;

namespace DeskUpdate.UI
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Current.DispatcherUnhandledException += AppDispatcherUnhandledException;
            base.OnStartup(e);
        }

        private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception);
            // Marking it handled stops WPF's default crash path. The process still ends inside
            // HandleException after the dialog closes.
            e.Handled = true;
        }

        public static void HandleException(Exception ex)
        {
            Serilog.Log.Error(ex, "Unhandled exception");
            var duException = FindDuException(ex);

            var applicationTitle = global::DeskUpdate.UI.Properties.Resources.ApplicationTitle;
            var windowManager = Caliburn.Micro.IoC.Get<Caliburn.Micro.IWindowManager>();
            if (windowManager!=null)
            {
                var viewModel = new ExceptionDialogViewModel(duException, false);
                windowManager.ShowDialog(viewModel);
            }
            else
            {
                MessageBox.Show(
                    $"{applicationTitle} Exception!\n\n" +
                    $"ERROR {duException.ErrorCode}\n" +
                    $"{duException.Message}\n", applicationTitle,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // This runs only after the modal dialog or message box returns, so the user sees the
            // error before the process exits with code 1.
            System.Environment.Exit(1);
        }
        

        /// <summary>
        /// Searches from the outer exception inward and returns the first DuException it finds. If
        /// there is none, the innermost exception is wrapped, for example Outer(Inner) yields
        /// InternalError(Inner.Message). It returns null only for null input.
        /// </summary>
        private static DuException FindDuException(Exception exception)
        {
            if (exception != null)
            {
                if (exception is DuException ex)
                    return ex;

                return FindDuException(exception.InnerException) ?? 
                                       Cyronor.Base.Errors.ErrorCodes.InternalError(exception.Message,exception);
            }

            return null;

        }
    }


    class X : IEventPublisher
    {
        public void Publish<T>(T eventObj) where T : class
        {
        }
    }
}
