using CoreLib.Hooking;

namespace Client;

/// <summary>
/// The client as plugins see it: its input and shell hooks.
/// </summary>
public interface IClient
{
    IKeyboardHook KeyBoardHook { get; }

    IMouseLowLevelHook MouseHook { get; }

    IShellHook ShellHook { get; }
}
