// Stand-in for CoreLib.WindowsAPI's NativeConstants (outside library, not available): the client imports it
// with a using static and takes nothing from it.
namespace CoreLib.WindowsAPI;

public static class NativeConstants
{
}
