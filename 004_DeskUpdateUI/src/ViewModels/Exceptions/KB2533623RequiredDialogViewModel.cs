/*
 * Dialog view model that exposes a Microsoft support article address and opens it through the
 * shell on request, then closes itself on Exit; its title joins the application title and the
 * dialog title with a dash.
 */
using Caliburn.Micro;
using DeskUpdate.UI.Properties;
using System.Diagnostics;

namespace DeskUpdate.UI.ViewModels.Exceptions
{
    public class KB2533623RequiredDialogViewModel : Screen
    {
        public KB2533623RequiredDialogViewModel()
        {
            DisplayName = Resources.ApplicationTitle + " - " + Resources.KB2533623RequiredDialog_Title;
        }

        public string KbUrl => @"https://support.microsoft.com/en-us/help/2533623/";

        public void OpenLink()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = KbUrl,
                UseShellExecute = true
            });
        }

        public void Exit()
        {
            TryClose();
        }
    }
}
