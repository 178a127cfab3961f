// Stand-in for namespaces of outside libraries (not available) that the project imports but names nothing
// from. A namespace with no type does not reach another assembly, so each holds one internal marker.

namespace CoreLib.Commanding { internal static class NamespaceMarker { } }
namespace CoreLib.Cryptography { internal static class NamespaceMarker { } }
namespace CoreLib.Extensions { internal static class NamespaceMarker { } }
namespace CoreLib.InteropServices { internal static class NamespaceMarker { } }
namespace CoreLib.Net.Dispatcher { internal static class NamespaceMarker { } }
namespace CoreLib.Net.Protocol { internal static class NamespaceMarker { } }
namespace CoreLib.Threading { internal static class NamespaceMarker { } }
namespace CyClone.Commanding { internal static class NamespaceMarker { } }
namespace CyClone.Core.Common { internal static class NamespaceMarker { } }
namespace CyClone.Core.Process { internal static class NamespaceMarker { } }
namespace DataInterfaces { internal static class NamespaceMarker { } }
namespace Gizmo.Client.Plugins { internal static class NamespaceMarker { } }
namespace Gizmo.Models { internal static class NamespaceMarker { } }
namespace NetLib.IO { internal static class NamespaceMarker { } }
namespace NetLib.Security.Authentication { internal static class NamespaceMarker { } }
namespace PluginLib { internal static class NamespaceMarker { } }
namespace SharedLib.Converters { internal static class NamespaceMarker { } }
namespace SharedLib.Notifications { internal static class NamespaceMarker { } }
namespace SharedLib.Operations { internal static class NamespaceMarker { } }
namespace SharedLib.Pipe.Messages { internal static class NamespaceMarker { } }
namespace SharedLib.Protocol { internal static class NamespaceMarker { } }
