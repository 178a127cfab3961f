/*
 * Reads the server's notification from slot 0; for an event, it deserializes slot 1 with the
 * typeless serializer, so the payload's runtime type picks the client's matching ProcessEventArgs
 * overload. An operation or event type that is not matched returns false, and no result is ever
 * set.
 */
using Gizmo.Web.Api.Messaging;
using SharedLib;
using SharedLib.Commands;

namespace Client.Parsers;

/// <summary>
/// The server's events: slot 1 of an event notification carries the event's arguments, which go to the client's
/// handler for their type; a reservation change carries nothing.
/// </summary>
internal sealed class ServiceToClientCommandParser : CommandParserBase
{
    public ServiceToClientCommandParser() : base(CommandType.ServiceToClient)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        switch (Operation<ServiceToClient>(data))
        {
            case ServiceToClient.ReservationChange:
                Client.RaiseReservationChange();
                return true;
            case ServiceToClient.EventNotify:
                // The cases are tried in order, so a concrete event type listed above
                // IEntityEventArgs goes to its own overload even if it also implements that
                // interface.
                switch (TypelessArgument(data, 1))
                {
                    case ServerService.UserBalanceEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case UsageSessionChangeEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case ServerService.AppRatedEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case ServerService.AppStatEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case ServerService.OrderStatusChangeEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case IEntityEventArgs args:
                        Client.ProcessEventArgs(args);
                        return true;
                    case IAPIEventMessage message:
                        Client.ProcessAPIEventMessage(message);
                        return true;
                }
                // An event of none of these types, or a null payload, ends up here and is reported
                // as not supported.
                return false;
            default:
                return false;
        }
    }
}
