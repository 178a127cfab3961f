// Stand-in for Gizmo.Client.UI.Services of the UI library (outside library, not available): the client UI's
// notification and dialog services, the in-memory source the client options are loaded into, the UI
// composition service, and the extensions that register them with the host.
using Gizmo.UI;
using Gizmo.UI.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Gizmo.Client.UI.Services;

public interface IClientNotificationService
{
    Task<AddComponentResult> ShowAlertNotification(AlertTypes alertType, string title, string message, IDictionary<string, object> parameters = null, NotificationAddOptions options = default);
}

public interface IClientDialogService
{
}

/// <summary>
/// Notifications are shown by the UI renderer, which is a stand-in here: no alert can be added.
/// </summary>
internal sealed class ClientNotificationService : IClientNotificationService
{
    public Task<AddComponentResult> ShowAlertNotification(AlertTypes alertType, string title, string message, IDictionary<string, object> parameters = null, NotificationAddOptions options = default)
        => Task.FromResult(new AddComponentResult(AddComponentResultCode.Failed, Task.CompletedTask));
}

internal sealed class ClientDialogService : IClientDialogService
{
}

/// <summary>
/// A configuration source that is its own provider; loading a JSON stream replaces its data and reloads the
/// options bound to it.
/// </summary>
public sealed class UIOptionsInMemoryConfigurationSource : ConfigurationProvider, IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => this;

    public void Load(Stream stream)
    {
        IConfigurationRoot json = new ConfigurationBuilder().AddJsonStream(stream).Build();
        Data = json.AsEnumerable()
            .Where(pair => pair.Value != null)
            .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
        OnReload();
    }
}

/// <summary>
/// Finds the UI module the host window shows. The web view renderer is a stand-in here, so no module is
/// composed and the service stays uninitialized.
/// </summary>
public sealed class DesktopUICompositionService
{
    public bool IsInitialized { get; }

    public string BasePath { get; }

    public Type RootComponentType { get; }
}

public static class ClientUIServiceCollectionExtensions
{
    public static IServiceCollection AddClientServices(this IServiceCollection services)
    {
        services.TryAddSingleton<GlobalCancellationService>();
        services.TryAddSingleton<ILocalizationService, LocalizationService>();
        services.TryAddSingleton<DesktopUICompositionService>();
        services.TryAddSingleton(sp => ((IConfigurationRoot)sp.GetRequiredService<IConfiguration>()).Providers
            .OfType<UIOptionsInMemoryConfigurationSource>()
            .First());
        return services;
    }

    /// <summary>
    /// Binds each options section to the section of the client options with the same name.
    /// </summary>
    public static IServiceCollection AddClientOptions(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<ClientInterfaceOptions>(configuration.GetSection(nameof(ClientOptions.ClientInterface)));
        services.Configure<IntegrationOptions>(configuration.GetSection(nameof(ClientOptions.Integration)));
        services.Configure<HostQRCodeOptions>(configuration.GetSection(nameof(ClientOptions.HostQRCode)));
        services.Configure<LoginRotatorOptions>(configuration.GetSection(nameof(ClientOptions.LoginRotator)));
        return services;
    }

    public static IServiceCollection AddDialogService<TDialogService>(this IServiceCollection services) where TDialogService : class
    {
        services.TryAddSingleton(typeof(TDialogService), typeof(ClientDialogService));
        return services;
    }

    public static IServiceCollection AddNotificationsService<TNotificationService>(this IServiceCollection services) where TNotificationService : class
    {
        services.TryAddSingleton(typeof(TNotificationService), typeof(ClientNotificationService));
        return services;
    }

    public static IConfigurationBuilder AddClientConfigurationSource(this IConfigurationBuilder builder)
        => builder.Add(new UIOptionsInMemoryConfigurationSource());
}
