/*
 * MessagePack reads a TaskBase back as the derived type whose Union key, 0 to 3, was written with
 * it. Changing or reusing a key would make stored tasks read as another kind.
 */
using MessagePack;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// The base of the tasks: a junction, a process, a script or a notification. Serialized with its own type's key.
    /// </summary>
    [Union(0, typeof(TaskJunction))]
    [Union(1, typeof(TaskProcess))]
    [Union(2, typeof(TaskScript))]
    [Union(3, typeof(TaskNotification))]
    public abstract class TaskBase
    {
        public string Name { get; set; }
    }

    public class TaskJunction : TaskBase
    {
        public string SourceDirectory { get; set; }
        public string DestinationDirectory { get; set; }
        /// <summary>
        /// A flags value whose only defined flag is TerminatOnAppExit, 1.
        /// </summary>
        public TaskJunctionOptionType Options { get; set; }
    }

    public class TaskProcess : TaskBase
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public TaskProcessOptionType ProcessOptions { get; set; }
    }

    public class TaskScript : TaskBase
    {
        public int ScriptType { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Takes the same TaskProcessOptionType flags as TaskProcess: WaitForTermination and
        /// HideWindow.
        /// </summary>
        public TaskProcessOptionType ProcessOptions { get; set; }
    }

    public class TaskNotification : TaskBase
    {
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// A flags value whose only defined flag is StopOnClose.
        /// </summary>
        public TaskNotificationOptionType NotificationOptions { get; set; }
    }
}
