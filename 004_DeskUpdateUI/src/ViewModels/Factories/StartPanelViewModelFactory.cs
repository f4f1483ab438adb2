/*
 * Unlike the other panel factories, this one builds its StartPanelViewModel once in the
 * constructor. Every Create call returns that same instance, so any state on the start panel
 * carries over between uses.
 */
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.Start;
using DeskUpdate.UI.Helper;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class StartPanelViewModelFactory : IPanelFactory
    {
        private readonly StartPanelViewModel _model;

        public StartPanelViewModelFactory(
            IDataAccessSelector sourceEntries,
            bool webAccessAllowed,
            DUAction duAction
            )
        {
            _model = new StartPanelViewModel(sourceEntries, duAction, webAccessAllowed);
        }

        public StartPanelViewModel Create()
        {
            return _model;
        }
    }
}
