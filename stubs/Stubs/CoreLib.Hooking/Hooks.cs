// Stand-in for CoreLib.Hooking's keyboard, low level mouse, shell and window event hooks (outside
// library, not available): OS hooks; none is installed here, so they hold nothing and raise nothing.
namespace CoreLib.Hooking;

public interface IKeyboardHook
{
}

public interface IMouseLowLevelHook
{
}

public interface IShellHook
{
}

public class KeyboardHook : IKeyboardHook
{
}

public class MouseLowLevelHook : IMouseLowLevelHook
{
}

public class ShellHook : IShellHook
{
}

public class WindowEventHook
{
}
