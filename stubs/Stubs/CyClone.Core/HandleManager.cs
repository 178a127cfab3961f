// Stand-in for CyClone.Core's HandleManager and DispatcherFactory (outside library, not available): the
// shares the other side may reach through a dispatcher, each with its access list, and the dispatcher the
// library talks through. The dispatcher contract lives in the program's own SharedLib.Dispatcher, which
// builds on these stubs, so the dispatcher is held as an object here.
using CyClone.Security;

namespace CyClone.Core;

public static class HandleManager
{
    public static Dictionary<string, cyAccessList> SharesList { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public static class DispatcherFactory
{
    public static object Dispatcher { get; set; }
}
