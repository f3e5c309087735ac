// Stand-in for the Windows Task Scheduler (reached through the TaskScheduler package's
// Microsoft.Win32.TaskScheduler API), which needs COM and a Windows service. Registered tasks are
// kept as XML files, one per task, in LocalApplicationData/TaskScheduler/Tasks; only the members
// this program calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        internal static string TaskFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler", "Tasks");

        public TaskFolder RootFolder { get; } = new TaskFolder(TaskFolder);

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>
        /// The task of that name in the root folder, or with searchAllSubfolders in any folder
        /// below it; null when there is none.
        /// </summary>
        public Task FindTask(string name, bool searchAllSubfolders = false)
        {
            if (!Directory.Exists(TaskFolder)) return null;
            var file = Directory.GetFiles(TaskFolder, name + ".xml",
                searchAllSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).FirstOrDefault();
            return file == null ? null : Task.Load(file);
        }

        /// <summary>
        /// The library's Dispose releases the connection to the Task Scheduler service; this stub
        /// has none, so nothing is done.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private readonly string _path;

        internal TaskFolder(string path)
        {
            _path = path;
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Directory.CreateDirectory(_path);
            var file = Path.Combine(_path, path + ".xml");
            // Only ExecAction entries are written, so other action kinds are lost, unlike the Task
            // Scheduler, which registers every action.
            new XElement("Task",
                new XElement("Description", definition.RegistrationInfo.Description),
                new XElement("Triggers", definition.Triggers.Select(t => new XElement(t.GetType().Name))),
                new XElement("Actions", definition.Actions.OfType<ExecAction>().Select(a =>
                    new XElement("Exec", new XElement("Command", a.Path), new XElement("Arguments", a.Arguments),
                        new XElement("WorkingDirectory", a.WorkingDirectory))))).Save(file);
            return Task.Load(file);
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            var file = Path.Combine(_path, name + ".xml");
            if (File.Exists(file)) File.Delete(file);
            else if (exceptionOnNotExists) throw new FileNotFoundException("No task " + name, file);
        }
    }

    public class Task
    {
        public string Name { get; private set; }
        public TaskDefinition Definition { get; private set; }
        public TaskFolder Folder { get; private set; }

        internal static Task Load(string file)
        {
            var xml = XElement.Load(file);
            var definition = new TaskDefinition();
            definition.RegistrationInfo.Description = (string)xml.Element("Description");
            // Only LogonTrigger is rebuilt, from its element name alone; other trigger kinds come
            // back missing, whereas the Task Scheduler keeps each trigger it registers.
            foreach (var trigger in xml.Element("Triggers").Elements())
                if (trigger.Name == nameof(LogonTrigger)) definition.Triggers.Add(new LogonTrigger());
            foreach (var exec in xml.Element("Actions").Elements("Exec"))
                definition.Actions.Add(new ExecAction((string)exec.Element("Command"), (string)exec.Element("Arguments"),
                    (string)exec.Element("WorkingDirectory")));
            return new Task { Name = Path.GetFileNameWithoutExtension(file), Definition = definition,
                Folder = new TaskFolder(Path.GetDirectoryName(file)) };
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public abstract class Trigger
    {
    }

    /// <summary>
    /// Starts the task when a user logs on.
    /// </summary>
    public class LogonTrigger : Trigger
    {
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

        public string Path { get; }
        public string Arguments { get; }
        public string WorkingDirectory { get; }
    }
}
