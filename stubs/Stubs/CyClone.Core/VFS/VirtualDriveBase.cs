// Stand-in for CyClone.Core's VirtualDriveBase and StorageType (outside library, not available): the
// state every virtual drive keeps and the mount contract it fulfils. Nothing here asks for
// impersonation, so actions run as the current user.
namespace CyClone.Core;

public enum StorageType
{
    stFile
}

public abstract class VirtualDriveBase
{
    public bool IsReadOnly { get; protected set; }

    public bool IsMounted { get; protected set; }

    public abstract void Mount();

    public abstract void Unmount(bool force);

    protected void RunImpersonatedIfRequired(Action action) => action();

    protected FileAccess GetFileAccessFlags() => IsReadOnly ? FileAccess.Read : FileAccess.ReadWrite;
}
