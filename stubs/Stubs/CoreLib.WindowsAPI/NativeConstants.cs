// Stand-in for CoreLib.WindowsAPI's NativeConstants (outside library, not available): the operating
// system the process runs on.
namespace CoreLib.WindowsAPI;

public static class NativeConstants
{
    public static readonly OperatingSystem OPERATING_SYSTEM = Environment.OSVersion;
}
