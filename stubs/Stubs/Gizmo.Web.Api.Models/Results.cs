// Stand-in for the user API's results (Gizmo.Web.Api.Models, outside library, not available): paged lists and
// operation results the server returns as MessagePack, the host QR code the client makes itself, and the
// password recovery method setting.
using MessagePack;

namespace Gizmo.Web.Api.Models;

[MessagePackObject(true)] public class PagedList<T> { }
[MessagePackObject(true)] public class UpdateResult { }
[MessagePackObject(true)] public class CreateResult { }
[MessagePackObject(true)] public class UserProductAvailabilityCheckResult { }

public class HostQRCodeResult
{
    public string QRCode { get; set; }
}

public enum UserRecoveryMethod
{
    None,
}
