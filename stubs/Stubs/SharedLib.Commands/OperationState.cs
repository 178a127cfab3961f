// Stand-in for the shared library's OperationState (SharedLib.Commands, outside library, not available): how a
// dispatcher operation ended, carried in its reply; also what a dispatcher reset ends pending operations with.
namespace SharedLib.Commands
{
    public enum OperationState
    {
        Completed,
        Failed,
        NotSupported,
        ConnectionLost,
    }
}
