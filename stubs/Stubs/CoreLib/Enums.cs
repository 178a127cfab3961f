// Stand-in for CoreLib's ProcessExitCode, PowerStates and ResultStatus (outside library, not available):
// the process exit codes the client leaves with, the power actions it can take, and the outcome of an
// operation.
namespace CoreLib;

public enum ProcessExitCode
{
    Shutdown = 0,
    Restart = 1,
    Crash = 2,
    ForceLogoff = 3,
    ClientPowerSate = 4
}

public enum PowerStates
{
    Shutdown,
    Reboot,
    LogOff,
    Standby,
    Hibernate
}

public enum ResultStatus
{
    Ok,
    Fail
}
