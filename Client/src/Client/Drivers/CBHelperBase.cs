using callback.CBFSConnect;
using callback.CBFSFilter;

namespace Client.Drivers;

/// <summary>
/// Whether the driver of the callback component <typeparamref name="T"/> is installed, asked once
/// from the component itself.
/// </summary>
public abstract class CBHelperBase<T> where T : new()
{
    /// <summary>
    /// The product id the client's callback drivers are installed under (GizmoClient.OnStartup).
    /// </summary>
    private const string PRODUCT_GUID = "{db531ebb-5c4f-457a-bba0-33ef7f2171c0}";

    private static bool? _driverInstalled;

    /// <summary>
    /// A driver status of 0 means not installed.
    /// </summary>
    public static bool DriverInstalled => _driverInstalled ??= GetDriverStatus(new T()) != 0;

    private static int GetDriverStatus(T component) => component switch
    {
        Cbprocess process => process.GetDriverStatus(PRODUCT_GUID),
        Cbregistry registry => registry.GetDriverStatus(PRODUCT_GUID),
        Cbfilter filter => filter.GetDriverStatus(PRODUCT_GUID),
        Cbfs fileSystem => fileSystem.GetDriverStatus(PRODUCT_GUID),
        _ => 0
    };
}
