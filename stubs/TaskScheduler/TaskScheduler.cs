// Stand-in for the Windows Task Scheduler and the TaskScheduler package's types that
// TaskSchedulerManager calls: registered tasks are kept as JSON files, one per task, in the folder
// that the environment variable DESKUPDATE_TASKS names (a task folder is a subfolder), so that a
// task that one process registers is found, read and deleted by the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Microsoft.Win32.TaskScheduler
{
    [Flags]
    public enum DaysOfTheWeek : short
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64, AllDays = 127,
    }

    [Flags]
    public enum MonthsOfTheYear : short
    {
        January = 1, February = 2, March = 4, April = 8, May = 16, June = 32, July = 64, August = 128,
        September = 256, October = 512, November = 1024, December = 2048, AllMonths = 4095,
    }

    [Flags]
    public enum WhichWeek : short
    {
        FirstWeek = 1, SecondWeek = 2, ThirdWeek = 4, FourthWeek = 8, LastWeek = 16, AllWeeks = 31,
    }

    public enum TaskRunLevel { LUA, Highest }

    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }

    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public abstract class Trigger
    {
    }

    public class WeeklyTrigger : Trigger
    {
        public WeeklyTrigger(DaysOfTheWeek daysOfWeek, short weeksInterval)
        {
            DaysOfWeek = daysOfWeek;
            WeeksInterval = weeksInterval;
        }

        public DaysOfTheWeek DaysOfWeek { get; set; }
        public short WeeksInterval { get; set; }
    }

    public class MonthlyDOWTrigger : Trigger
    {
        public MonthlyDOWTrigger(DaysOfTheWeek daysOfWeek, MonthsOfTheYear monthsOfYear, WhichWeek weeksOfMonth)
        {
            DaysOfWeek = daysOfWeek;
            MonthsOfYear = monthsOfYear;
            WeeksOfMonth = weeksOfMonth;
        }

        public DaysOfTheWeek DaysOfWeek { get; set; }
        public MonthsOfTheYear MonthsOfYear { get; set; }
        public WhichWeek WeeksOfMonth { get; set; }
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public class RegistrationInfo
    {
        public string Author { get; set; }
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public int RestartCount { get; set; }
        public TimeSpan RestartInterval { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool StopIfGoingOnBatteries { get; set; } = true;
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
        public string UserId { get; set; }
        public TaskLogonType LogonType { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; set; } = new List<Trigger>();
        public TaskSettings Settings { get; set; } = new TaskSettings();
        public List<Action> Actions { get; set; } = new List<Action>();
        public TaskPrincipal Principal { get; set; } = new TaskPrincipal();
    }

    public class Task
    {
        internal Task(string name, TaskDefinition definition)
        {
            Name = name;
            Definition = definition;
        }

        public string Name { get; }
        public TaskDefinition Definition { get; }
    }

    public class TaskFolder
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented,
        };

        private readonly string _directory;

        internal TaskFolder(string directory) => _directory = directory;

        public IEnumerable<Task> Tasks => Directory.EnumerateFiles(_directory, "*.json")
            .Select(file => new Task(Path.GetFileNameWithoutExtension(file),
                JsonConvert.DeserializeObject<TaskDefinition>(File.ReadAllText(file), Settings)))
            .ToList();

        public TaskFolder CreateFolder(string subFolderName) =>
            new TaskFolder(Directory.CreateDirectory(Path.Combine(_directory, subFolderName.Trim('\\'))).FullName);

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            var file = TaskFile(name);
            if (!File.Exists(file) && exceptionOnNotExists)
            {
                throw new FileNotFoundException($"No task {name}", file);
            }

            File.Delete(file);
        }

        /// <summary>
        /// The stub writes the task file whatever createType, password and sddl say, so registering
        /// under an existing name always overwrites that task, unlike Windows, where
        /// TaskCreation.Create fails for a task that already exists; it also stores userId and
        /// logonType without checking any credentials.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId,
            string password, TaskLogonType logonType, string sddl)
        {
            definition.Principal.UserId = userId;
            definition.Principal.LogonType = logonType;
            File.WriteAllText(TaskFile(path), JsonConvert.SerializeObject(definition, Settings));
            return new Task(path, definition);
        }

        private string TaskFile(string name) => Path.Combine(_directory, name + ".json");
    }

    public class TaskService : IDisposable
    {
        private readonly string _root;

        public TaskService()
        {
            _root = Environment.GetEnvironmentVariable("DESKUPDATE_TASKS")
                ?? throw new InvalidOperationException("DESKUPDATE_TASKS names no task folder");
            Directory.CreateDirectory(_root);
        }

        public TaskFolder RootFolder => new TaskFolder(_root);

        public TaskFolder GetFolder(string folderName)
        {
            var directory = Path.Combine(_root, folderName.Trim('\\'));
            return Directory.Exists(directory) ? new TaskFolder(directory) : null;
        }

        public TaskDefinition NewTask() => new TaskDefinition();

        public void Dispose()
        {
        }
    }
}
