// Stand-in for CoreLib.Hooking's keyboard, low level mouse, shell and window event hooks (outside
// library, not available): OS hooks; none is installed here (Install and Uninstall hook nothing), so they hold
// nothing and raise nothing.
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
    public void Install() { }

    public void Uninstall() { }
}

public class MouseLowLevelHook : IMouseLowLevelHook
{
    public void Install() { }

    public void Uninstall() { }
}

public class ShellHook : IShellHook
{
    public void Install() { }

    public void Uninstall() { }
}

public class WindowEventHook
{
}
