// Stand-in for CyClone.Core.Common's CBHelperBase (outside library, not available): tells whether the
// driver of a callback component is installed. The components here are stand-ins that come without a
// driver, so none is.
namespace CyClone.Core.Common;

public abstract class CBHelperBase<T>
{
    public static bool DriverInstalled => false;
}
