/*
 * Lets the user pick the repository source for a scan and starts it. On initialization it
 * preselects the first local source if one is available, otherwise the first non-local one, and
 * sets the matching hint text. A scan is refused with a warning when internet access is not
 * allowed and a non-local source is selected; otherwise the selection is passed to the data access
 * selector before the StartScan command is sent.
 */
using System.Linq;
using System.Collections.Generic;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Panels;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.Properties;
using DeskUpdate.UI.ViewModels.Panels;
using System.Windows;

namespace DeskUpdate.UI.ViewModels.Panels.Start
{
    public sealed class StartPanelViewModel : PanelViewModelBase
    {
        private SourceEntry _selectedRepositorySource;

        private readonly IDataAccessSelector _sourceEntries;
        private readonly bool _webAccessAllowed;

        private readonly DUAction _duAction;

        public StartPanelViewModel(IDataAccessSelector sourceEntries, DUAction duAction, bool webAccessAllowed)
        {
            DisplayName = Resources.StartPanel_Title;
            this._sourceEntries = sourceEntries;
            this._webAccessAllowed = webAccessAllowed;
            this._duAction = duAction;
        }

        public SourceEntry SelectedRepositorySource
        {
            get => _selectedRepositorySource;
            set
            {
                _selectedRepositorySource = value;
                NotifyOfPropertyChange(nameof(SelectedRepositorySource));
            }
        }

        /// <summary>
        /// Builds a new list from the selector on every read.
        /// </summary>
        public List<SourceEntry> RepositorySources => _sourceEntries.SourceEntries.ToList();

        public string Text { get; private set; }

        public bool IsLocalSourceAvailable => _sourceEntries.IsLocalSourceAvailable;

        public void StartScan()
        {
            // The selection is inspected only when web access is not allowed; after the warning
            // the panel stays open and nothing is sent.
            if(!_webAccessAllowed && !SelectedRepositorySource.IsLocal)
            {
                MessageBox.Show(Resources.StartPanel_Text_InternetNotAllowed, Resources.ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The chosen source is set on the selector before the StartScan command leaves this
            // panel.
            _sourceEntries.SetAccess(SelectedRepositorySource);
            OnFinished(PanelCommand.StartScan);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if(IsLocalSourceAvailable)
            {
                Text = Resources.StartPanel_Text_LocalSourceAvailable;
                // First throws when nothing matches, so this needs the selector to list a local
                // source whenever IsLocalSourceAvailable is true, and a non-local one otherwise.
                SelectedRepositorySource = RepositorySources.First(x => x.IsLocal);
            }
            else
            {
                Text = Properties.Resources.StartPanel_Text_InternetOnly;
                SelectedRepositorySource = RepositorySources.First(x => !x.IsLocal);
            }

            // Text has a plain private setter that raises no notification, so the change is
            // announced once here.
            NotifyOfPropertyChange(nameof(Text));
        }
    }
}
