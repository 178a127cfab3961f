// Stand-in for the shared library's task (SharedLib.Tasks, outside library, not available): something run
// when an activation event happens (user login or logout, shutdown, an executable starting): a process, a
// script, a directory junction or a notification. Processes, scripts and junctions are done for real with
// .NET's Process and file system classes; a notification needs the client's UI, which this library has not.
using System.Diagnostics;

namespace SharedLib.Tasks
{
    public enum TaskType
    {
        Process,
        Script,
        Junction,
        Notification,
    }

    public class TaskStartInfo
    {
        public string FileName { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool CreateNoWindow { get; set; }

        public bool WaitForTermination { get; set; }
    }

    public class Task
    {
        private Process _process;

        public int ID { get; set; }

        public string TaskName { get; set; }

        public TaskType TaskType { get; set; }

        public ActivationType Activation { get; set; }

        public ActivationType ActivationType => Activation;

        /// <summary>
        /// The script text, the junction's source directory or the notification message.
        /// </summary>
        public string Data { get; set; }

        public int ScriptType { get; set; }

        public TaskStartInfo StartInfo { get; set; } = new();

        public void Execute()
        {
            switch (TaskType)
            {
                case TaskType.Process:
                    Start(StartInfo.FileName, StartInfo.Arguments);
                    break;
                case TaskType.Script:
                    // The script text runs as a command script.
                    var scriptFile = Path.Combine(Path.GetTempPath(), $"task_{ID}.cmd");
                    File.WriteAllText(scriptFile, Data ?? string.Empty);
                    Start(Environment.GetEnvironmentVariable("ComSpec") ?? "cmd.exe", $"/c \"{scriptFile}\"");
                    break;
                case TaskType.Junction:
                    // The link is made at the working directory and points to the source directory.
                    if (!Directory.Exists(StartInfo.WorkingDirectory))
                        Directory.CreateSymbolicLink(StartInfo.WorkingDirectory, Data);
                    break;
            }
        }

        public void Terminate()
        {
            if (_process is { HasExited: false })
                _process.Kill(true);
            _process = null;
            // A junction made with terminate-on-exit (carried in CreateNoWindow) is removed again.
            if (TaskType == TaskType.Junction && StartInfo.CreateNoWindow && Directory.Exists(StartInfo.WorkingDirectory)
                && new DirectoryInfo(StartInfo.WorkingDirectory).LinkTarget != null)
                Directory.Delete(StartInfo.WorkingDirectory);
        }

        private void Start(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                WorkingDirectory = StartInfo.WorkingDirectory ?? string.Empty,
                CreateNoWindow = StartInfo.CreateNoWindow,
                UseShellExecute = false,
            };
            if (!string.IsNullOrEmpty(StartInfo.Username))
            {
                info.UserName = StartInfo.Username;
                if (OperatingSystem.IsWindows())
                    info.PasswordInClearText = StartInfo.Password;
            }
            _process = Process.Start(info);
            if (StartInfo.WaitForTermination)
                _process?.WaitForExit();
        }
    }
}
