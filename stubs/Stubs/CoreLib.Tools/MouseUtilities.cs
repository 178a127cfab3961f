// Stand-in for CoreLib.Tools' MouseUtilities (outside library, not available): the cursor's screen
// position through GetCursorPos.
using Win32API.Headers;
using Win32API.Modules;

namespace CoreLib.Tools
{
    public static class MouseUtilities
    {
        public static POINT GetMousePosition()
        {
            User32.GetCursorPos(out POINT point);
            return point;
        }
    }
}
