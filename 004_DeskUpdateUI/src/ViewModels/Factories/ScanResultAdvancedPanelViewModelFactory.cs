/*
 * Factory that keeps the data access selector and builds a new ScanResultAdvancedPanelViewModel
 * for each package list passed to Create; every panel it builds shares that selector.
 */
using Cyronor.Base.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using System.Collections.Generic;

namespace DeskUpdate.UI.ViewModels.Factories
{
    public class ScanResultAdvancedPanelViewModelFactory : IPanelFactory
    {
        private readonly IDataAccessSelector _dataAccessSelector;

        public ScanResultAdvancedPanelViewModelFactory(IDataAccessSelector dataAccessSelector)
        {
            _dataAccessSelector = dataAccessSelector;
        }

        public ScanResultAdvancedPanelViewModel Create(IEnumerable<PackageEntry> packages)
        {
            return new ScanResultAdvancedPanelViewModel(_dataAccessSelector, packages);
        }
    }
}
