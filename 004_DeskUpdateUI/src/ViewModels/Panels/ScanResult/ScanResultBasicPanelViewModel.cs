/*
 * Backs the summary scan result panel, which shows a one-line count of selected critical and other
 * updates plus the total download size instead of a package list. It keeps the entries it was
 * given, so their check states may come from the detailed view, and it can switch to that view or
 * request installation of the checked packages. The summary text and size are built once in
 * OnInitialize; nothing in this class recalculates them while the panel is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.Properties;
using DeskUpdate.UI.ViewModels.Panels;

namespace DeskUpdate.UI.ViewModels.Panels.ScanResult
{
    public class ScanResultBasicPanelViewModel : PanelViewModelBase
    {
        private string _downloadSize;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly ImmutableList<PackageEntry> _packages;

        private string _scanResultText;
        private bool _startAllowed = true;
        private bool _showDownloadSize = true;


        public ScanResultBasicPanelViewModel(IDataAccessSelector dataAccessSelector, IEnumerable<PackageEntry> packages)
        {
            _dataAccessSelector = dataAccessSelector;
            // Keeps the caller's order; unlike the advanced panel this one neither sorts nor
            // registers a change callback on the entries.
            _packages = packages.ToImmutableList();
            DisplayName = Resources.ScanResultBasicPanel_Title;
        }

        public string ScanResultText
        {
            get => _scanResultText;
            set
            {
                _scanResultText = value;
                NotifyOfPropertyChange(nameof(ScanResultText));
            }
        }

        public bool ShowDownloadSize
        {
            get => _showDownloadSize;
            set
            {
                _showDownloadSize = value;
                NotifyOfPropertyChange(nameof(ShowDownloadSize));
            }
        }

        public string DownloadSize
        {
            get => _downloadSize;
            set
            {
                _downloadSize = value;
                NotifyOfPropertyChange(nameof(DownloadSize));
            }
        }

        /// <summary>
        /// Same effect as SwitchToAdvancedView: both send these entries to the detailed panel.
        /// </summary>
        public void ScanResult()
        {
            OnFinished(PanelCommand.ShowScanResultAdvancedPanel(_packages));
        }

        public void SwitchToAdvancedView()
        {
            OnFinished(PanelCommand.ShowScanResultAdvancedPanel(_packages));
        }

        public bool CanStartInstallation => _packages.Any(x => x.IsChecked) && _startAllowed;

        private IEnumerable<IPackageNode> PackageTreesToInstall =>
            _packages
                .Where(x => x.IsChecked)
                .Select(x => x.Package);

        public async void StartInstallation()
        {
            // Same guard as in the advanced panel: starting is disabled while OnFinished runs and
            // enabled again afterwards, also when it throws.
            _startAllowed = false;
            NotifyOfPropertyChange(nameof(CanStartInstallation));

            try
            {
                OnFinished(PanelCommand.StartInstallation(PackageTreesToInstall));
            }
            finally
            {
                _startAllowed = true;
                NotifyOfPropertyChange(nameof(CanStartInstallation));
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Only checked entries count; severity 1 means critical and any other value a normal
            // update.
            int criticalUpdatesSelected = _packages.Count(x => x.IsChecked && x.Severity == 1);
            int updatesSelected = _packages.Count(x => x.IsChecked && x.Severity != 1);

            var resultText = string.Empty;

            // Builds the text from localized parts: with 2 critical and 3 others it reads "2
            // <critical plural> <and> 3 <updates plural> <available plural>"; the "and" part
            // appears only when both counts are above zero.
            if (criticalUpdatesSelected > 0)
            {
                resultText += $"{ criticalUpdatesSelected } {(criticalUpdatesSelected == 1 ? Resources.ScanResultBasicPanel_ResultText_OneCriticalUpdate : Resources.ScanResultBasicPanel_ResultText_MultipleCriticalUpdates)}";

                if (updatesSelected > 0)
                {
                    resultText += " " + Resources.ScanResultBasicPanel_ResultText_And + " ";
                }
            }

            // The normal count is also shown when there are no critical updates, so with nothing
            // checked the text is "0 <updates plural> <available plural>".
            if (updatesSelected > 0 || criticalUpdatesSelected == 0)
            {
                resultText += $"{ updatesSelected } {(updatesSelected == 1 ? Resources.ScanResultBasicPanel_ResultText_OneUpdate : Resources.ScanResultBasicPanel_ResultText_MultipleUpdates)}";
            }

            // The singular ending is used only when exactly one package is selected in total, for
            // example 1 critical and 0 others.
            resultText += $" {(criticalUpdatesSelected + updatesSelected == 1 ? Resources.ScanResultBasicPanel_ResultText_OneAvailable : Resources.ScanResultBasicPanel_ResultText_MultipleAvailable)}";

            ScanResultText = resultText;

            // Shown for remote sources only; the size sums Size over the checked packages and is
            // formatted by FileSystem.GetFormattedFileSize.
            ShowDownloadSize = _dataAccessSelector.DataAccessType == DataAccessType.Remote;
            DownloadSize = FileSystem.GetFormattedFileSize(_packages.Where(x => x.IsChecked).Sum(x => x.Package.Size));
        }
    }
}
