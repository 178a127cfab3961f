// Stand-in for the root Gizmo namespace of the UI contracts library (outside library, not available): the
// login, user profile, rating, registration, password recovery and order status types the client names.
namespace Gizmo;

public enum LoginState
{
    LoggedOut,
    LoggingIn,
    LoggedIn,
}

public enum LoginResult
{
    Success,
}

public enum RegistrationVerificationMethod
{
}

public enum PasswordRecoveryCompleteResultCode
{
}

/// <summary>
/// Cast from the server's order status by numeric value.
/// </summary>
public enum OrderStatus
{
}

public interface IUserProfile
{
    bool IsGuest { get; }

    DateTime BirthDate { get; }
}

public interface IRating
{
}
