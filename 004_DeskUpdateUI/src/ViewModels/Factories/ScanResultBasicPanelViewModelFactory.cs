/*
 * Factory for the basic scan result panel: it stores the data access selector and pairs it with
 * the package list given to each Create call in a new ScanResultBasicPanelViewModel.
 */
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using System.Collections.Generic;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class ScanResultBasicPanelViewModelFactory : IPanelFactory
    {
        private readonly IDataAccessSelector _dataAccessSelector;

        public ScanResultBasicPanelViewModelFactory(IDataAccessSelector dataAccessSelector)
        {
            _dataAccessSelector = dataAccessSelector;
        }

        public ScanResultBasicPanelViewModel Create(IEnumerable<PackageEntry> packages)
        {
            return new ScanResultBasicPanelViewModel(_dataAccessSelector, packages);
        }
    }
}
