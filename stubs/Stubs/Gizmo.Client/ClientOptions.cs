// Stand-in for the client options of the UI library (Gizmo.Client, outside library, not available): the
// options the server sends and the client caches as options.json, whose sections the UI reads through
// IOptions, and the reservation options the client builds from its settings.
using MessagePack;

namespace Gizmo.Client;

[MessagePackObject(true)]
public class ClientOptions
{
    public ClientInterfaceOptions ClientInterface { get; set; } = new();

    public IntegrationOptions Integration { get; set; } = new();

    public HostQRCodeOptions HostQRCode { get; set; } = new();

    public LoginRotatorOptions LoginRotator { get; set; } = new();

    /// <summary>
    /// Replaces sections missing from a cached or received file with default ones.
    /// </summary>
    public void ResetInvalidToDefault()
    {
        ClientInterface ??= new();
        Integration ??= new();
        HostQRCode ??= new();
        LoginRotator ??= new();
    }
}

[MessagePackObject(true)]
public class ClientInterfaceOptions
{
    public string PreferedLanguage { get; set; }
}

[MessagePackObject(true)]
public class IntegrationOptions
{
    public string LocationId { get; set; }

    public string StoreId { get; set; }
}

[MessagePackObject(true)]
public class HostQRCodeOptions
{
    public bool IsBase64 { get; set; }
}

[MessagePackObject(true)]
public class LoginRotatorOptions
{
    public string Path { get; set; }
}

public class ClientReservationOptions
{
    public bool EnableLoginBlock { get; init; }

    public int LoginBlockTime { get; init; }

    public bool EnableLoginUnblock { get; init; }

    public int LoginUnblockTime { get; init; }
}
