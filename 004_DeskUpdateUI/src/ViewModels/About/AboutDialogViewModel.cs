/*
 * View model for the About dialog: it formats the product version for display, closes on Ok, and
 * exposes two license commands whose visibility flags are both false.
 */
using System;
using System.Windows;
using DeskUpdate.UI.Properties;
using Caliburn.Micro;

namespace DeskUpdate.UI.ViewModels.About
{
    public sealed class AboutDialogViewModel : Screen
    {
        public AboutDialogViewModel(Version productVersion)
        {
            // Minor is padded to two digits and Build to four, so version 3.2.15 shows as
            // 3.02.0015; Revision is not shown.
            ApplicationVersion = $"{productVersion.Major}.{productVersion.Minor:d2}.{productVersion.Build:d4}";
            DisplayName = Resources.AboutDialog_Title;
        }

        public string ApplicationVersion { get; }

        public void Ok()
        {
            TryClose();
        }

        public void ViewApplicationLicense()
        {
            MessageBox.Show("Not implemented yet!");
        }

        public bool ShowViewApplicationLicense => false;

        public void ViewOpenSourceLicense()
        {
            MessageBox.Show("Not implemented yet!");
        }

        public bool ShowViewOpenSourceLicense => false;
    }
}
