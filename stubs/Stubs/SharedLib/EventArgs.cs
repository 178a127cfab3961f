// Stand-in for the shared library's event arguments (SharedLib, outside library, not available): entity
// changes reported by the server, maintenance mode and execution context state changes.
namespace SharedLib
{
    public class MaintenanceEventArgs : EventArgs
    {
        public MaintenanceEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }

    /// <summary>
    /// A change of one entity, by id.
    /// </summary>
    public class ModificationEventArgs : EventArgs
    {
        public ModificationEventArgs(int id, ModificationType modificationType)
        {
            Id = id;
            ModificationType = modificationType;
        }

        public int Id { get; }

        public ModificationType ModificationType { get; }
    }

    public interface IEntityEventArgs
    {
    }

    /// <summary>
    /// Entities added, altered (listed in <see cref="AddedItems"/>) or removed on the server.
    /// </summary>
    public class EntityEventArgs<T> : EventArgs, IEntityEventArgs
    {
        public EntityEventType Type { get; set; }

        public List<T> AddedItems { get; set; } = new();

        public List<T> RemovedItems { get; set; } = new();
    }

    /// <summary>
    /// An execution context of an executable went from one state to another.
    /// </summary>
    public class ExecutionContextStateArgs : EventArgs
    {
        public ExecutionContextStateArgs(int executableId, int newState, int oldState, object stateObject = null)
        {
            ExecutableId = executableId;
            NewState = newState;
            OldState = oldState;
            StateObject = stateObject;
        }

        public int ExecutableId { get; }

        public int NewState { get; }

        public int OldState { get; }

        public object StateObject { get; }
    }
}
