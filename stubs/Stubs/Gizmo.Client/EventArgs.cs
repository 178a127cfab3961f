// Stand-in for the Gizmo.Client event arguments of the UI library (outside library, not available): what the
// client program raises to the UI when its state, the user, the server's entities or the connection change.
using SharedLib;

namespace Gizmo.Client;

public class StartUpEventArgs : EventArgs { }

public class ShutDownEventArgs(bool restart, bool crashed) : EventArgs
{
    public bool Restart { get; } = restart;
    public bool Crashed { get; } = crashed;
}

public class UserLoginStateChangeEventArgs(IUserProfile userProfile, LoginState state) : EventArgs
{
    public IUserProfile UserProfile { get; } = userProfile;
    public LoginState State { get; } = state;
}

public class UserPasswordChangeEventArgs(string newPassword) : EventArgs
{
    public string NewPassword { get; } = newPassword;
}

public class UserProfileChangeArgs(IUserProfile newProfile, IUserProfile oldProfile) : EventArgs
{
    public IUserProfile NewProfile { get; } = newProfile;
    public IUserProfile OldProfile { get; } = oldProfile;
}

public class LockStateEventArgs(bool isLocked) : EventArgs
{
    public bool IsLocked { get; } = isLocked;
}

public class UserLockChangeEventArgs : EventArgs
{
    public bool IsLocked { get; init; }
}

public class IdChangeEventArgs(int newId, int oldId) : EventArgs
{
    public int NewId { get; } = newId;
    public int OldId { get; } = oldId;
}

public class SecurityStateArgs(bool isEnabled, bool wasEnabled, bool activeProfile = false) : EventArgs
{
    public bool IsEnabled { get; } = isEnabled;
    public bool WasEnabled { get; } = wasEnabled;
    public bool ActiveProfile { get; } = activeProfile;
}

/// <summary>
/// The activity is the client's own start-up activity enum value.
/// </summary>
public class ClientActivityEventArgs(Enum activity) : EventArgs
{
    public Enum Activity { get; } = activity;
}

public class OutOfOrderStateEventArgs(bool isOutOfOrder) : EventArgs
{
    public bool IsOutOfOrder { get; } = isOutOfOrder;
}

public class MaintenanceEventArgs(bool isEnabled) : EventArgs
{
    public bool IsEnabled { get; } = isEnabled;
}

public class ApplicationRateEventArgs(int appId, IRating overallRating, IRating userRating) : EventArgs
{
    public int AppId { get; } = appId;
    public IRating OverallRating { get; } = overallRating;
    public IRating UserRating { get; } = userRating;
}

public class ClientExecutionContextStateArgs(int executableId, int newState, int oldState, object stateObject) : EventArgs
{
    public int ExecutableId { get; } = executableId;
    public int NewState { get; } = newState;
    public int OldState { get; } = oldState;
    public object StateObject { get; } = stateObject;
}

public class ProfilesChangeEventArgs(bool isInitial) : EventArgs
{
    public bool IsInitial { get; } = isInitial;
}

public class GroupConfigurationChangeEventArgs : EventArgs { }

public class UserBalanceEventArgs(int userId, ServerService.UserBalance balance) : EventArgs
{
    public int UserId { get; } = userId;
    public ServerService.UserBalance Balance { get; } = balance;
}

public class UsageSessionChangeEventArgs : EventArgs { }

public class UserIdleEventArgs : EventArgs { }

public class OrderStatusChangeEventArgs(int userId, int orderId, OrderStatus newStatus, OrderStatus? oldStatus) : EventArgs
{
    public int UserId { get; } = userId;
    public int OrderId { get; } = orderId;
    public OrderStatus NewStatus { get; } = newStatus;
    public OrderStatus? OldStatus { get; } = oldStatus;
}

public class LanguageChangeEventArgs(string language, string preferedUILanguage) : EventArgs
{
    public string Language { get; } = language;
    public string PreferedUILanguage { get; } = preferedUILanguage;
}

public class ReservationChangeEventArgs : EventArgs { }

public class GracePeriodChangeEventArgs : EventArgs
{
    public bool IsInGracePeriod { get; init; }
    public int GracePeriodTime { get; init; }
}

public class ConnectionStateEventArgs : EventArgs
{
    public bool IsConnected { get; init; }
    public bool IsConnecting { get; init; }
}

// Entity change events: the client creates them through Activator with (entity id, modification type).

public class AppEnterpriseChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class AppCategoryChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class HostGroupChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class AppChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class AppExeChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class FeedChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class NewsChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class PersonalFileChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
public class AppLinkChangeEventArgs(int id, ModificationType modificationType) : ModificationEventArgs(id, modificationType) { }
