// Stand-in for the shared library's IWindowWrapper (SharedLib.Notifications, outside library, not
// available): a window handle given to Windows Forms as the owner of a dialog.
namespace SharedLib.Notifications
{
    public class IWindowWrapper : System.Windows.Forms.IWin32Window
    {
        public IWindowWrapper(nint handle)
        {
            Handle = handle;
        }

        public nint Handle { get; }
    }
}
