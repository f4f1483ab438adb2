/*
 * Base screen for panels. A panel receives its main window through Init and reports completion to
 * subscribers through Finished with a PanelCommand.
 */
using Caliburn.Micro;
using DeskUpdate.UI.ViewModels;
using DeskUpdate.UI.ViewModels.Panels;
using System;

namespace Cyronor.Base.Abstractions.Panels
{
    public abstract class PanelViewModelBase: Screen
    {

        protected MainWindowViewModel _mainWindow;

        public void Init(MainWindowViewModel mainWindow)
        {
            _mainWindow = mainWindow;
            NotifyOfPropertyChange(()=>MainWindow);
        }

        /// <summary>
        /// Stays null until Init runs.
        /// </summary>
        public MainWindowViewModel MainWindow => _mainWindow;

        public event Action<PanelViewModelBase, PanelCommand> Finished;


        protected virtual void OnFinished(PanelCommand panelCommand)
        {
            // With no subscribers, nothing happens.
            Finished?.Invoke(this, panelCommand);
        }
    }
}
