/*
 * Defines the messages a panel passes to OnFinished to say what the application should do next:
 * start a scan, show a scan result, reboot or self-update panel, start an installation or a
 * self-update, cancel or terminate. PanelCommand is the abstract base and offers static properties
 * and factory methods that build these messages. Each subclass carries the data its next step
 * needs, as read-only properties set once in the constructor. Package sequences are copied into
 * immutable lists when a command is built, so the receiver sees the selection as it was at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Caliburn.Micro;
using Cyronor.Base.Abstractions;
using Cyronor.Installer.Abstractions;
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using Cyronor.Base.DataModel;

namespace DeskUpdate.UI.ViewModels.Panels
{
    /// <summary>
    /// The constructor is protected, so instances come only from subclasses; callers normally use
    /// the static members below.
    /// </summary>
    public abstract class PanelCommand
    {
        protected PanelCommand() { }

        /// <summary>
        /// Cancel, ShowInstallationResultPanel, StartScan and ShowUpToDatePanel each return one
        /// instance, created once when the class is first used and handed to every caller; they
        /// carry no data, so one object serves all uses.
        /// </summary>
        public static PanelCommand Cancel { get; } = new CancelCommand();

        public static PanelCommand ShowInstallationResultPanel { get; } = new ShowInstallationResultPanelCommand();

        /// <summary>
        /// Builds a new command on every call; the three arguments go straight into the read-only
        /// properties of ShowRebootPanelCommand.
        /// </summary>
        public static PanelCommand ShowRebootPanel(MethodResult mr, bool rebootAllowed, bool shutdownAfterInstalaltion) => new ShowRebootPanelCommand(mr, rebootAllowed, shutdownAfterInstalaltion);

        public static PanelCommand ShowSelfUpdatePanel(Version currentVersion, DuDeskUpdateVersion targetVersion) => new ShowSelfUpdatePanelCommand(currentVersion, targetVersion);

        public static PanelCommand ShowScanResultBasicPanel(IEnumerable<PackageEntry> installablePackages) => new ShowScanResultBasicPanelCommand(installablePackages);

        /// <summary>
        /// packagesToInstall may be a lazy query; it is evaluated once, when
        /// StartInstallationCommand copies it.
        /// </summary>
        public static PanelCommand StartInstallation(IEnumerable<IPackageNode> packagesToInstall) => new StartInstallationCommand(packagesToInstall);

        public static PanelCommand StartScan { get; } = new StartScanCommand();

        public static PanelCommand ShowUpToDatePanel { get; } = new ShowUpToDatePanelCommand();

        public static PanelCommand ShowScanResultAdvancedPanel(IEnumerable<PackageEntry> installablePackages) => new ShowScanResultAdvancedPanelCommand(installablePackages);

        public static PanelCommand StartSelfUpdate(DuDeskUpdateVersionsBase v) => new StartSelfUpdateCommand(v);

        /// <summary>
        /// Unlike the shared commands above, this is a method and returns a new TerminateCommand
        /// each time.
        /// </summary>
        public static PanelCommand TerminateCommand() => new TerminateCommand();
    }

    public class TerminateCommand : PanelCommand
    {
        public TerminateCommand() { }
    }

    public class CancelCommand : PanelCommand
    {
        public CancelCommand() { }
    }

    public class StartScanCommand : PanelCommand
    {
        public StartScanCommand() { }
    }

    public class ShowUpToDatePanelCommand : PanelCommand
    {
        public ShowUpToDatePanelCommand() { }
    }

    public class ShowScanResultBasicPanelCommand : PanelCommand
    {
        public ShowScanResultBasicPanelCommand(IEnumerable<PackageEntry> installablePackages)
        {
            // Copies the sequence into an immutable list, so later changes to the caller's
            // collection do not reach the receiver; the PackageEntry objects themselves are
            // shared, so their IsChecked state stays the same object state the panels see.
            InstallablePackages = installablePackages.ToImmutableList();
        }

        public ImmutableList<PackageEntry> InstallablePackages { get; }
    }

    public class ShowScanResultAdvancedPanelCommand : PanelCommand
    {
        public ShowScanResultAdvancedPanelCommand(IEnumerable<PackageEntry> installablePackages)
        {
            InstallablePackages = installablePackages.ToImmutableList();
        }

        public ImmutableList<PackageEntry> InstallablePackages { get; }
    }

    public class StartInstallationCommand : PanelCommand
    {
        public StartInstallationCommand(IEnumerable<IPackageNode> packagesToInstall)
        {
            // Enumerating a Where/Select query here fixes which packages were checked at this
            // moment; toggling a check box afterwards does not change this list.
            PackagesToInstall = packagesToInstall.ToImmutableList();
        }

        public ImmutableList<IPackageNode> PackagesToInstall { get; }
    }

    public class ShowInstallationResultPanelCommand : PanelCommand
    {
        public ShowInstallationResultPanelCommand() { }
    }

    public class ShowRebootPanelCommand : PanelCommand
    {
        public ShowRebootPanelCommand(MethodResult rebootStatus, bool isRebootAllowed, bool shutdownAfterInstallation)
        {
            RebootStatus = rebootStatus;
            IsRebootAllowed = isRebootAllowed;
            ShutdownAfterInstallation = shutdownAfterInstallation;
        }

        public MethodResult RebootStatus { get; }

        public bool IsRebootAllowed { get; }

        public bool ShutdownAfterInstallation { get; }
    }

    public class ShowSelfUpdatePanelCommand:PanelCommand
    {
        public ShowSelfUpdatePanelCommand(Version currentVersion, DuDeskUpdateVersion targetVersion)
        {
            CurrentVersion = currentVersion;
            TargetVersion = targetVersion;
        }

        public Version CurrentVersion { get; }
        public DuDeskUpdateVersion TargetVersion { get; }
    }

    public class StartSelfUpdateCommand : PanelCommand
    {
        public StartSelfUpdateCommand(DuDeskUpdateVersionsBase duDeskUpdateVersionsBase)
        {
            Version = duDeskUpdateVersionsBase;
        }

        public DuDeskUpdateVersionsBase Version{ get; }
    }

    public class RebootCommand : PanelCommand
    {
        public RebootCommand(MethodResult methodResult)
        {
            MethodResult = methodResult;
        }

        public MethodResult MethodResult { get; }
    }
}
