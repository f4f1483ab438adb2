/*
 * Backs the detailed scan result panel, where every installable package is a check box row and the
 * user picks which ones to install. PackageEntry wraps one package node, exposes its display data
 * and calls a callback whenever its check state changes; the panel view model registers itself as
 * that callback on every entry it receives. Each toggle then re-evaluates whether installation may
 * start and recalculates the formatted download size of the checked packages. Finishing the panel
 * sends either a command to show the basic view with the same entries or a command to install the
 * checked packages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Caliburn.Micro;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.Properties;
using DeskUpdate.UI.ViewModels.Panels;

namespace DeskUpdate.UI.ViewModels.Panels.ScanResult
{
    public class PackageEntry : PropertyChangedBase
    {
        private readonly IPackageNode _package;
        private bool _isChecked;
        private string _packageFileName;
        private System.Action _changedCallback;

        public PackageEntry(IPackageNode package, System.Action changedCallback)
        {
            _package = package;
            // New entries start checked, so by default every found package is selected.
            _isChecked = true;
            _changedCallback = changedCallback;
        }

        public IPackageNode Package => _package;

        /// <summary>
        /// The panel that shows the entry's check box hands on its callback here.
        /// </summary>
        public System.Action ChangedCallback
        {
            set => _changedCallback = value;
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));
                // Runs after the property notification; the owning panel uses it to refresh
                // CanStartInstallation and DownloadSize. If no callback was given, only the
                // notification happens.
                _changedCallback?.Invoke();
            }
        }

        public int Severity => _package.Severity;

        /// <summary>
        /// Severity 1 maps to 0 and any other value to 1, so an ascending sort puts critical
        /// updates first; severities 3, 1, 2 give keys 1, 0, 1.
        /// </summary>
        public int CriticalUpdateSortOrder => _package.Severity == 1 ? 0 : 1;

        /// <summary>
        /// Null when the package comment is null, empty or whitespace; otherwise the localized
        /// tooltip title and the comment on two lines.
        /// </summary>
        public string SeverityComment => !string.IsNullOrWhiteSpace(_package.SeverityComment) ? Resources.ScanResultAdvancedPanel_CriticalUpdate_Tooltip_Title + "\n" + _package.SeverityComment : null;

        public string DisplayName => _package.DisplayName;

        public string Category => _package.Category;

        public string Version => _package.Version;

        public string S3Id => _package.S3Id;

        public string PackageFileName
        {
            get
            {
                // Computed once and cached in _packageFileName; for a BiosPackageNode nothing is
                // computed and the getter returns null.
                if(_packageFileName==null && !(_package is BiosPackageNode))
                {
                    // Falls back from the package file name to S3Id and then to a dash when both
                    // are null.
                    _packageFileName = _package.PackageFileName ??
                    _package.S3Id ??
                    "-";

                    // Keeps only the part after the last slash or backslash:
                    // "pool\drivers/net.exe" gives index 12, Substring yields "/net.exe" and
                    // TrimStart leaves "net.exe". A separator at index 0 is left in place because
                    // the test is i > 0.
                    var i = _packageFileName.LastIndexOfAny(new char[] { '/', '\\' });
                    if (i > 0)
                    {
                        _packageFileName = _packageFileName.Substring(i).TrimStart('/', '\\');
                    }
                }

                return _packageFileName;
            }
        }

        /// <summary>
        /// Null when the package has no pool id, otherwise a label such as "SWPId: 42".
        /// </summary>
        public string SoftwarePoolId => _package.SoftwarePoolId != null ? $"SWPId: { _package.SoftwarePoolId.Value}" : null;

        public long PackageSize => _package.Size;
    }

    public sealed class ScanResultAdvancedPanelViewModel : PanelViewModelBase
    {
        private string _downloadSize;

        private readonly IDataAccessSelector _dataAccessSelector;
        private bool _showDownloadSize = true;
        private bool _startAllowed = true;

        public ScanResultAdvancedPanelViewModel(IDataAccessSelector dataAccessSelector, IEnumerable<PackageEntry> packages)
        {
            _dataAccessSelector = dataAccessSelector;
            // Critical updates first, then by DisplayName; the sorted list stays fixed for the
            // panel's lifetime.
            Packages = packages
                .OrderBy(x => x.CriticalUpdateSortOrder)
                .ThenBy(x => x.DisplayName)
                .ToImmutableList();
            // Replaces whatever callback each entry had, so check box changes on these shared
            // entries now reach this panel.
            foreach (var package in Packages)
            {
                package.ChangedCallback = OnCheckedChanged;
            }

            DisplayName = Resources.ScanResultAdvancedPanel_Title;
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

        public ImmutableList<PackageEntry> Packages { get; private set; }

        /// <summary>
        /// A lazy query that reads IsChecked when it is enumerated, which happens when
        /// StartInstallationCommand copies it.
        /// </summary>
        private IEnumerable<IPackageNode> PackagesToInstall =>
            Packages
                .Where(x => x.IsChecked)
                .Select(x => x.Package);

        public void SwitchToBasicView()
        {
            // Passes the same PackageEntry objects, so the basic view starts with the selection
            // made here.
            OnFinished(PanelCommand.ShowScanResultBasicPanel(Packages));
        }

        /// <summary>
        /// False when no entry is checked or while an installation request is being handed on.
        /// </summary>
        public bool CanStartInstallation => Packages.Any(x => x.IsChecked) && _startAllowed;

        public async void StartInstallation()
        {
            // Disables the start action while OnFinished runs; the finally block enables it again
            // even if OnFinished throws.
            _startAllowed = false;
            NotifyOfPropertyChange(nameof(CanStartInstallation));

            try
            {
                OnFinished(PanelCommand.StartInstallation(PackagesToInstall));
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
            // The download size is shown only when packages come from a remote source.
            ShowDownloadSize = _dataAccessSelector.DataAccessType == DataAccessType.Remote;
            // Initial size for the current selection, which is every entry unless check states
            // were changed in another view.
            DownloadSize = FileSystem.GetFormattedFileSize(Packages.Where(x => x.IsChecked).Sum(x => x.Package.Size));
        }

        public void OnCheckedChanged()
        {
            // alter enable status for start button
            NotifyOfPropertyChange(nameof(CanStartInstallation));
            // recalc download archive size
            DownloadSize = FileSystem.GetFormattedFileSize(Packages.Where(x => x.IsChecked).Sum(x => x.Package.Size));
        }
    }
}
