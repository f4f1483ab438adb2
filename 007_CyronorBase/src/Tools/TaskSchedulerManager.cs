/*
 * Keeps one Windows scheduled task in its own Task Scheduler folder. The task runs the scan
 * executable from the application folder weekly or monthly. The chosen interval is also kept as an
 * integer in a machine-wide registry value. Read works out the interval from the registered task's
 * trigger. Write always deletes and rebuilds the task, and by default stores the interval in the
 * registry first. Restore prefers the registry value over the task's current state and then
 * rewrites both.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System;
using System.IO;
using System.Linq;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Cyronor.Base.Tools
{
    public class TaskSchedulerManager : ITaskSchedulerManager
    {
        private const string TaskName = "DeskUpdate";
        private const string TaskFolder = @"\Pelvitia";
        private const string ApplicationName = "DUCMD.EXE";
        private const string ScanParameters = "/scan /web";
        private const string UserId = "System";

        /// <summary>
        /// Folder holding the executable; it is also the working directory of the scheduled action.
        /// </summary>
        private readonly string _appFolder;

        public TaskSchedulerManager(string appFolder)
        {
            _appFolder = appFolder;
        }

        public AutoUpdateCheckInterval Read()
        {
            using (var ts = new TaskService())
            {
                var tasks = GetTaskFolder(ts).Tasks;
                Task task = tasks.FirstOrDefault(it => it.Name == TaskName);
                // A missing task means Disabled; otherwise only the first trigger is inspected.
                if (task == null)
                    return AutoUpdateCheckInterval.Disabled;
                else if (task.Definition.Triggers.FirstOrDefault() is Trigger trigger)
                {
                    // Any trigger other than a WeeklyTrigger is reported as Monthly, so an edited
                    // task with a daily trigger would read as Monthly.
                    return trigger switch
                    {
                        WeeklyTrigger _ => AutoUpdateCheckInterval.Weekly,
                        _ => AutoUpdateCheckInterval.Monthly
                    };
                }
                // Reached only when the task exists but has no triggers.
                return AutoUpdateCheckInterval.Disabled;
            }
        }

        public void Restore()
        {
            // The stored integer is cast straight to the enum, and Read is used only when the
            // value is absent or unreadable. For example, if the registry holds Weekly but the
            // task was deleted, Write recreates a weekly task and stores the flag again.
            AutoUpdateCheckInterval autoUpdateCheckInterval = (AutoUpdateCheckInterval?)ReadRegistryFlag() ?? Read();
            Write(autoUpdateCheckInterval);
        }

        public void Write(AutoUpdateCheckInterval autoUpdateCheckInterval, bool updateFlag = true)
        {
            using (var ts = new TaskService())
            {
                // Passing false changes only the scheduled task and leaves the registry value as
                // it was.
                if (updateFlag)
                {
                    WriteRegistryFlag(autoUpdateCheckInterval);
                }

                var taskFolder = GetTaskFolder(ts);
                // The false argument keeps a missing task from raising an error, so the task is
                // always rebuilt rather than edited; for Disabled nothing more happens and no task
                // remains.
                taskFolder.DeleteTask(TaskName, false);

                if (autoUpdateCheckInterval != AutoUpdateCheckInterval.Disabled)
                {
                    var task = ts.NewTask();
                    task.RegistrationInfo.Author = TaskName;
                    task.RegistrationInfo.Description = "Scheduled task for automatic DeskUpdate scan";
                    // Weekly runs every Friday (interval of one week), Monthly on the first Friday
                    // of every month; Disabled was excluded above, so the throw is reached only by
                    // other enum values.
                    Trigger trigger = autoUpdateCheckInterval switch
                    {
                        AutoUpdateCheckInterval.Weekly => new WeeklyTrigger(DaysOfTheWeek.Friday, 1),
                        AutoUpdateCheckInterval.Monthly => new MonthlyDOWTrigger(DaysOfTheWeek.Friday, MonthsOfTheYear.AllMonths, WhichWeek.FirstWeek),
                        _ => throw new Exception()
                    };
                    task.Triggers.Add(trigger);
                    // A failed run is retried up to 3 times, 10 minutes apart, and
                    // StartWhenAvailable runs a missed start once the machine is available; the
                    // battery settings let it start and keep running on battery.
                    task.Settings.RestartCount = 3;
                    task.Settings.RestartInterval = TimeSpan.FromMinutes(10);
                    task.Settings.StartWhenAvailable = true;
                    task.Settings.DisallowStartIfOnBatteries = false;
                    task.Settings.StopIfGoingOnBatteries = false;
                    task.Actions.Add(new ExecAction(Path.Combine(_appFolder, ApplicationName), ScanParameters, _appFolder));
                    task.Principal.RunLevel = TaskRunLevel.Highest;
                    // Registered for the System account with service-account logon and no
                    // password, running at the highest run level.
                    taskFolder.RegisterTaskDefinition(TaskName, task, TaskCreation.Create,
                        UserId, null, TaskLogonType.ServiceAccount, null);
                }
            }
        }

        #region Private helpers

        private static int? ReadRegistryFlag()
        {
            try
            {
                // Uses the 32-bit view of HKLM, and CreateSubKey creates the key if it is missing,
                // so even a read may create it.
                var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .CreateSubKey(@"Software\Pelvitia\DeskUpdate");
                try
                {
                    // Yields null when the value is missing or is not stored as an int, and
                    // Restore then falls back to the task's state.
                    return registryKey.GetValue("UpdateInterval") as int?;
                }
                finally
                {
                    registryKey.Close();
                }
            }
            catch
            {
                // Any failure, such as denied access, is treated like a missing value.
                return null;
            }
        }

        private static void WriteRegistryFlag(AutoUpdateCheckInterval autoUpdateCheckInterval)
        {
            try
            {
                // Errors are swallowed so that Write still goes on to register the task when the
                // registry cannot be written.
                var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .CreateSubKey(@"Software\Pelvitia\DeskUpdate", true);
                try
                {
                    registryKey.SetValue("UpdateInterval", (int)autoUpdateCheckInterval);
                }
                finally
                {
                    registryKey.Close();
                }
            }
            catch
            {
                // ignore
            }
        }

        private TaskFolder GetTaskFolder(TaskService ts)
        {
            // When the folder does not exist, GetFolder gives null and the folder is created under
            // the root.
            return ts.GetFolder(TaskFolder) ?? ts.RootFolder.CreateFolder(TaskFolder);
        }
        #endregion
    }
}
