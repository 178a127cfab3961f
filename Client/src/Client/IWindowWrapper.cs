namespace Client;

/// <summary>
/// A window handle given to Windows Forms as the owner of a dialog.
/// </summary>
public class IWindowWrapper : System.Windows.Forms.IWin32Window
{
    public IWindowWrapper(nint handle)
    {
        Handle = handle;
    }

    public nint Handle { get; }
}
