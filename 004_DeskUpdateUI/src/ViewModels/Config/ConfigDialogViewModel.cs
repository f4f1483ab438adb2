/*
 * Lets the user switch the scheduled update check on or off and pick a weekly or monthly interval.
 * On activation it loads the current scheduler setting into two bound properties, falling back to
 * disabled with Weekly if reading fails. OK saves through AutomaticUpdateCheck and the task
 * scheduler manager, stops every running notifier process and starts the notifier again only when
 * the check is enabled. Cancel closes without saving.
 */
using Caliburn.Micro;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;
using DeskUpdate.UI.Properties;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DeskUpdate.UI.ViewModels.Config
{
    public sealed class ConfigDialogViewModel : Screen
    {
        private readonly ILogger<ConfigDialogViewModel> _log;
        private readonly ITaskSchedulerManager _taskSchedulerManager;
        private readonly IProcessHelper _processHelper;
        private readonly string _appFolder;
        private readonly AutomaticUpdateCheck _automaticUpdateCheck;
        private Cyronor.Base.Abstractions.AutoUpdateCheckInterval _currentStatus;
        private bool _isAutoUpdateCheckEnabled;
        private UpdateInterval _selectedInterval;

        public ConfigDialogViewModel(ILogger<ConfigDialogViewModel> log,
            ITaskSchedulerManager taskSchedulerManager,
            IProcessHelper processHelper,
            string appFolder,
            AutomaticUpdateCheck automaticUpdateCheck)
        {
            DisplayName = Resources.ConfigDialog_Title;
            _log = log;
            _taskSchedulerManager = taskSchedulerManager;
            _processHelper = processHelper;
            _appFolder = appFolder;
            _automaticUpdateCheck = automaticUpdateCheck;
            // Only Weekly and Monthly are offered as choices; the disabled state is carried by
            // IsAutoUpdateCheckEnabled instead of an interval entry.
            IntervalItems = new Dictionary<UpdateInterval, string>
            {
                { UpdateInterval.Weekly, Resources.ConfigDialog_Interval_Weekly },
                { UpdateInterval.Monthly, Resources.ConfigDialog_Interval_Monthly }
            };
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            try
            {
                // If Read throws, the catch below shows the check as disabled. Weekly is
                // preselected whenever the check is off, so turning it on starts from a default.
                _currentStatus = _taskSchedulerManager.Read();
                // A value matched by no case leaves both properties as they were.
                switch (_currentStatus)
                {
                    case Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Disabled:
                        IsAutoUpdateCheckEnabled = false;
                        SelectedInterval = UpdateInterval.Weekly;
                        break;

                    case Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Weekly:
                        IsAutoUpdateCheckEnabled = true;
                        SelectedInterval = UpdateInterval.Weekly;
                        break;

                    case Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Monthly:
                        IsAutoUpdateCheckEnabled = true;
                        SelectedInterval = UpdateInterval.Monthly;
                        break;
                }
            }
            catch (Exception e)
            {
                _log.LogWarning(e, $"Exception while reading scheduler settings: {e.Message}");
                IsAutoUpdateCheckEnabled = false;
                SelectedInterval = UpdateInterval.Weekly;
            }
        }

        public bool IsAutoUpdateCheckEnabled
        {
            get => _isAutoUpdateCheckEnabled;
            set
            {
                _isAutoUpdateCheckEnabled = value;
                NotifyOfPropertyChange(() => IsAutoUpdateCheckEnabled);
            }
        }

        public Dictionary<UpdateInterval, string> IntervalItems { get; }

        public UpdateInterval SelectedInterval
        {
            get => _selectedInterval;
            set
            {
                _selectedInterval = value;
                NotifyOfPropertyChange(() => SelectedInterval);
            }
        }

        /// <summary>
        /// Any value other than Weekly or Monthly throws; OK calls this only when the check is
        /// enabled.
        /// </summary>
        private AutoUpdateCheckInterval Translate(UpdateInterval interval)
        {
            return interval switch
            {
                UpdateInterval.Weekly => Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Weekly,
                UpdateInterval.Monthly => Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Monthly,
                _ => throw new Exception(),
            };
        }

        public void OK()
        {
            var deskUpdateNotifierPath = Path.Combine(_appFolder, "deskupdatenotifier.exe");

            // Passes Create as the WebStatusDatHandling argument when enabling and Delete when
            // disabling.
            _automaticUpdateCheck.SetAutomaticUpdateCheck(_isAutoUpdateCheckEnabled,
                _isAutoUpdateCheckEnabled
                    ? WebStatusDatHandling.Create
                    : WebStatusDatHandling.Delete);

            // When the check is off, Disabled is written whatever interval is selected.
            _taskSchedulerManager.Write(_isAutoUpdateCheckEnabled ? Translate(SelectedInterval)
                : Cyronor.Base.Abstractions.AutoUpdateCheckInterval.Disabled, true);

            // Notifier processes are stopped whether enabling or disabling; a failed kill is only
            // logged, so the remaining processes are still tried.
            foreach (var process in Process.GetProcessesByName("DeskUpdateNotifier"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    _log.LogWarning(e, $"Failed to kill process {process.Id}");
                }
            }

            // A failure to start the notifier is logged and the dialog still closes as saved.
            if (_isAutoUpdateCheckEnabled)
            {
                try
                {
                    _processHelper.StartAndForget(deskUpdateNotifierPath, "", _appFolder);
                }
                catch (Exception e)
                {
                    _log.LogWarning(e, $"Could not start {deskUpdateNotifierPath}");
                }
            }

            // Caliburn passes true to the ShowDialog caller as the dialog result; an exception
            // from SetAutomaticUpdateCheck or Write above is not caught and ends OK before this
            // point.
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
