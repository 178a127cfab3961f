// Stand-in for CoreLib.Tools' PowerTool (outside library, not available): shuts down, restarts or logs
// off Windows through its shutdown command; true when the command accepted the request.
using System.Diagnostics;

namespace CoreLib.Tools;

public static class PowerTool
{
    public static bool Shutdown(bool force) => Run("/s /t 0", force);

    public static bool Reboot(bool force) => Run("/r /t 0", force);

    public static bool LogOff(bool force) => Run("/l", force);

    private static bool Run(string arguments, bool force)
    {
        var startInfo = new ProcessStartInfo("shutdown", force ? arguments + " /f" : arguments)
        {
            CreateNoWindow = true,
            UseShellExecute = false
        };
        using var process = Process.Start(startInfo);
        if (process == null)
            return false;
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
