// Stand-in for Gizmo.UI.Services of the UI library (outside library, not available): the global cancellation
// service, the localization service and the result of adding a UI component such as a notification.
namespace Gizmo.UI.Services;

/// <summary>
/// Hands out token sources linked to one process-wide source, so every UI operation ends when it is cancelled.
/// </summary>
public sealed class GlobalCancellationService : IDisposable
{
    private readonly CancellationTokenSource _source = new();

    public CancellationTokenSource GetLinkedTokenSource(CancellationToken cancellationToken)
        => CancellationTokenSource.CreateLinkedTokenSource(_source.Token, cancellationToken);

    public void Dispose() => _source.Dispose();
}

public interface ILocalizationService
{
    string GetString(string key);

    string GetString(string key, params object[] args);
}

/// <summary>
/// No string tables are shipped here, so a key stands for its own text.
/// </summary>
internal sealed class LocalizationService : ILocalizationService
{
    public string GetString(string key) => key;

    public string GetString(string key, params object[] args) => string.Format(GetString(key), args);
}

[Flags]
public enum NotificationAddOptions
{
    DefaultAcknowledge = 1,
}

public enum AddComponentResultCode
{
    OK,
    Failed,
}

public sealed class AddComponentResult(AddComponentResultCode result, Task completion)
{
    public AddComponentResultCode Result { get; } = result;

    /// <summary>
    /// Completes when the added component is closed.
    /// </summary>
    public Task WaitForResultAsync() => completion;
}
