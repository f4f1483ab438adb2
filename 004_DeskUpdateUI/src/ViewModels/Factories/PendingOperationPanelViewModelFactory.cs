/*
 * Factory that stores one DUAction and passes it to a new PendingOperationPanelViewModel on each
 * Create call, so all created panels share the same instance.
 */
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.ViewModels.Panels.PendingOperation;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class PendingOperationPanelViewModelFactory : Cyronor.Base.Abstractions.IPanelFactory
    {
        private readonly DUAction _duAction;

        public PendingOperationPanelViewModelFactory(DUAction duAction)
        {
            _duAction = duAction;
        }

        public PendingOperationPanelViewModel Create()
        {
            return new PendingOperationPanelViewModel(_duAction);
        }
    }
}
