/*
 * Startup screen that runs the launch sequence once its view is loaded. It makes sure only one
 * instance runs, waits for the license to be accepted, initializes the main window view model,
 * shows the main window and then closes itself. If the main view model's startup action asks for
 * it, the config dialog then opens modally. Any failure along the way is shown to the user and the
 * application shuts down.
 */
using Caliburn.Micro;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Factories;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.ViewModels.Config;
using System;
using System.Windows;

namespace DeskUpdate.UI.ViewModels.Launcher
{
    public class LauncherViewModel : Screen
    {
        private readonly IInstanceChecker _instanceChecker;
        private readonly ILicenseChecker _licenseChecker;
        private readonly IWindowManager _windowManager;
        private readonly MainWindowViewModel _main;
        private readonly ConfigDialogViewModelFactory _configDialogViewModelFactory;
        private readonly DUAction _duAction;

        /// <summary>
        /// The first four dependencies are required and throw ArgumentNullException when null; the
        /// factory and DUAction are stored as given.
        /// </summary>
        public LauncherViewModel(IInstanceChecker instanceChecker, ILicenseChecker licenseChecker, IWindowManager windowManager, MainWindowViewModel mainWindowViewModel, ConfigDialogViewModelFactory configDialogViewModelFactory, DUAction duAction)
        {
            _instanceChecker = instanceChecker ?? throw new ArgumentNullException(nameof(instanceChecker));
            _licenseChecker = licenseChecker ?? throw new ArgumentNullException(nameof(licenseChecker));
            _windowManager = windowManager ?? throw new ArgumentNullException(nameof(windowManager));
            _main = mainWindowViewModel ?? throw new ArgumentNullException(nameof(mainWindowViewModel));
            _configDialogViewModelFactory = configDialogViewModelFactory;
            _duAction = duAction;
        }

        /// <summary>
        /// As an async void override its exceptions cannot reach a caller, so the whole sequence
        /// sits inside this try/catch.
        /// </summary>
        protected override async void OnViewLoaded(object view)
        {
            try
            {
                base.OnViewLoaded(view);

                _instanceChecker.EnsureSingleInstance();

                await _licenseChecker.EnsureLicenseIsAccepted();

                await _main.Init();
                // The main window is shown on the UI thread before the launcher closes itself, so
                // the user is never left without an open window in between.
                await Execute.OnUIThreadAsync(() => _windowManager.ShowWindow(_main));
                TryClose();
                if (_main.StartupAction == StartupAction.ShowConfigDialog)
                {
                    await Execute.OnUIThreadAsync(() =>
                    {
                        var configDialogViewModel = _configDialogViewModelFactory.Create();
                        _windowManager.ShowDialog(configDialogViewModel);
                    });
                }
            }
            catch (Exception ex)
            {
                _duAction.ShowException(ex);
                Application.Current.Shutdown();
            }
        }

    }
}
