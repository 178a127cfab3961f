// Stand-in for the shared library's enums (SharedLib, outside library, not available): the event, log,
// activation, order, option and scope values the client and the server exchange, with the members the
// client names.
namespace SharedLib
{
    public enum ActivationType
    {
        Disabled,
        Immediate,
        Executable,
        AfterLastClientProcess,
        UserLogin,
        UserLogout,
        Shutdown,
    }

    public enum EventTypes
    {
        Information,
        Warning,
        Error,
    }

    public enum ClientEventTypes
    {
        OUT_OF_ORDER_CHANGED,
        SECURITY_CHANGED,
        MAINTENANCE_CHANGED,
        LOCK_STATE_CHANGED,
    }

    public enum LogCategories
    {
        None,
        Generic,
        Error,
        Failure,
        EXCEPTION,
        DISPATCHER,
        EXECUTION,
        Task,
        Files,
        User,
        Network,
    }

    [Flags]
    public enum TimeLeftWarningType
    {
        None = 0,
        Visual = 1,
        Audible = 2,
        Minimize = 4,
        All = Visual | Audible | Minimize,
    }

    public enum OrderStatus
    {
        Pending,
        Accepted,
        Completed,
        Canceled,
        // The server's names for the same states: a started order is accepted, a rejected one canceled, and a
        // time-out (notified only for a started order) completes it.
        ORDERED_STARTED = Accepted,
        ORDERED_REJECTED = Canceled,
        ORDER_TIMEDOUT = Completed,
    }

    [Flags]
    public enum ExecutableOptionType
    {
        None = 0,
        AutoLaunch = 1,
        KillChildren = 2,
        MonitorChildren = 4,
        MultiRun = 8,
        ShellExecute = 16,
        TimeBasedCost = 32,
        DisableConcurrentExecRestriction = 64,
        TransferChargingStateControl = 128,
    }

    public enum PersonalUserFileType
    {
        Directory,
        File,
    }

    public enum ModuleScopes
    {
        Client,
    }

    public enum SecurityPolicyType
    {
        TaskManager,
    }

    public enum ModificationType
    {
        Add,
        Alter,
        Remove,
    }

    public enum EntityEventType
    {
        ADDED,
        ALTERED,
        REMOVED,
    }
}
