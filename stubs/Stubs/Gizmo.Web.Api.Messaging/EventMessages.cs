// Stand-in for the user API's event messages (Gizmo.Web.Api.Messaging, outside library, not available): what
// the server pushes to the client, passed on raw to subscribers; a user being disabled also bans the session.
namespace Gizmo.Web.Api.Messaging;

public interface IAPIEventMessage
{
}

public class UserEnabledChangedEventMessage : IAPIEventMessage
{
    public bool Disabled { get; set; }
}
