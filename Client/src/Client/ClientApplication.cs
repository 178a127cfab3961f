/*
 * Starts the WPF client by building a generic host with logging, Blazor WebView, dialog,
 * notification and client services, then seeding UI options before the host runs. Options are read
 * from a cached JSON file under the client data path. They fall back to a new ClientOptions when
 * the file is absent, unreadable or deserializes to null, and are then serialized into the
 * in-memory configuration source. Next the preferred culture is applied on the dispatcher and
 * WebView user data is deleted. Only then is the client started and the host run, and any
 * exception in that last stage goes to CrashExit.
 */
using CoreLib;
using Gizmo;
using Gizmo.Client;
using Gizmo.Client.UI;
using Gizmo.Client.UI.Services;
using Gizmo.DAL;
using Gizmo.UI;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using SharedLib;
using SharedLib.Configuration;
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace Client;

public partial class ClientApplication : Application
{
    /// <summary>
    /// Assigned only in OnStartup, so Host returns null if read before startup has built the host.
    /// </summary>
    private IHost _host;
    public ClientApplication()
    {
        /// manager UI needs to close the application on ending session.
        /// it doesn't when the ShutdownMode is set to OnLastWindowClose
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
    }
    public IHost Host => _host;

    /// <summary>
    /// Runs as async void: the awaits hand control back to WPF while startup continues, and most
    /// steps catch and log their own failures so a later step still runs.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        IHostBuilder builder = new HostBuilder()
            .ConfigureServices((context, serviceCollection) => 
            {
                serviceCollection.AddLogging(logging =>
                {
                    logging.AddSerilog(Log.Logger);
                    // Uses the level from EntryPoint when TryGetLogLevel succeeds, otherwise only
                    // errors and above are logged; per-category overrides are then added as
                    // filters.
                    if (EntryPoint.TryGetLogLevel(out var logLevel)) 
                    {
                        logging.SetMinimumLevel(logLevel);
                    }
                    else
                    {
                        logging.SetMinimumLevel(LogLevel.Error);
                    }

                    foreach (var kv in EntryPoint.LOG_OVERRIDES) 
                    {
                        logging.AddFilter(kv.Key, kv.Value);
                    }
                });

                serviceCollection.AddWpfBlazorWebView();
                serviceCollection.AddClientOptions(context.Configuration);
                serviceCollection.AddDialogService<IClientDialogService>();
                serviceCollection.AddNotificationsService<IClientNotificationService>();
                serviceCollection.AddSingleton<GizmoClient>();
                // IGizmoClient, and IImageService below, both resolve to the same GizmoClient
                // singleton instead of creating separate instances.
                serviceCollection.AddSingleton<IGizmoClient>(sp => sp.GetRequiredService<GizmoClient>());
                
                serviceCollection.AddTransient<Gizmo.Client.UI.ViewModels.ManagerLoginViewModel>();
                serviceCollection.AddTransient<ManagerUI>();
                serviceCollection.AddSingleton<Gizmo.Client.UI.ViewModels.ClientSplashWindowModel>();
                serviceCollection.AddSingleton<SplashWindow>();
                
                serviceCollection.AddSingleton<IInputLanguageService, InputLanguagesService>();
                serviceCollection.AddSingleton<IHostWindow, HostWindow>();
                serviceCollection.AddSingleton<INotificationsHost,NotificationsHost>();
                serviceCollection.AddSingleton<IImageService>(sp => sp.GetRequiredService<GizmoClient>());
                serviceCollection.AddClientServices();
            })
            .ConfigureAppConfiguration((context, configurationBuilder) =>
            {
                configurationBuilder.AddClientConfigurationSource();
            });

        _host = builder.Build();
        // Exposes the service provider as the application resource keyed "services".
        this.Resources.Add("services", _host.Services);

        GizmoClient client = _host.Services.GetRequiredService<GizmoClient>();
        ILogger<ClientApplication> logger = _host.Services.GetRequiredService<ILogger<ClientApplication>>();
        var clientDataPath = ClientSettings.GetRegistryDataPath();
        logger.LogInformation("Current client data path '{dataPath}'.", string.IsNullOrWhiteSpace(clientDataPath) ? "NOT SET" : clientDataPath);
        // An empty path and a path with no directory on disk both fall back to the default data
        // path.
        if (string.IsNullOrEmpty(clientDataPath) || !Directory.Exists(clientDataPath))
        {
            logger.LogInformation("Current client data path not found, using default '{dataPath}'.", EntryPoint.DEFAULT_CLIENT_DATA_PATH);
            clientDataPath = EntryPoint.DEFAULT_CLIENT_DATA_PATH;
        }

        ClientOptions? options = null;
        string optionFilePath = Path.Combine(clientDataPath, "cache", "options.json");
        if (File.Exists(optionFilePath))
        {
            try
            {
                using (FileStream file = new FileStream(optionFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Deserialize can yield null, for example for a JSON null literal; that case
                    // and load errors both end in the default options below.
                    options = JsonSerializer.Deserialize<ClientOptions>(file);
                }
                logger.LogInformation("Loaded cleint options from file '{optionsFile}'.", optionFilePath);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to load cleint options from file '{optionsFile}'.", optionFilePath);
            }
        }
        else
        {
            logger.LogInformation("Client options file not found at '{optionsFile}'.", optionFilePath);
        }

        if (options == null)
        {
            options = new ClientOptions();
        }

        // Runs on loaded and default options alike, so whatever is serialized next has passed
        // through ResetInvalidToDefault.
        options.ResetInvalidToDefault();

        try
        {
            using (MemoryStream ms = new MemoryStream()) 
            {
                UIOptionsInMemoryConfigurationSource source = _host.Services.GetRequiredService<UIOptionsInMemoryConfigurationSource>();
                JsonSerializer.Serialize(ms, options);
                // Serialize leaves the stream position at the end, so without rewinding Load would
                // start reading at the end of the data.
                ms.Seek(0, SeekOrigin.Begin);
                source.Load(ms);
            }
        }
        catch (Exception ex) 
        {
            logger.LogCritical(ex, "Failed to load client options file into configuration source.");
        }

        var clientInterfaceOptions = _host.Services.GetRequiredService<Microsoft.Extensions.Options.IOptions<ClientInterfaceOptions>>();
        // A null, empty or whitespace preferred language leaves the current cultures unchanged.
        string? preferedCulture = clientInterfaceOptions.Value.PreferedLanguage;
        if (!string.IsNullOrWhiteSpace(preferedCulture)) 
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(preferedCulture);
                // Default thread cultures apply to threads that have not set their own culture,
                // and here they are set from the UI dispatcher.
                await this.Dispatcher.InvokeAsync(() =>
                {
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                });
            }
            catch (CultureNotFoundException ex)
            {
                logger.LogWarning(ex, "Invalid prefered language culture specified in client options. Culture {culture}", preferedCulture);
            }
            catch (Exception ex)
            {
                logger.LogCritical(ex, "Could not apply prefered language culure.");
            }
        }

        try
        {
            // Deletes the WebView user data folder recursively; a missing folder or locked files
            // only produce a warning, and startup continues.
            Directory.Delete(HostWindow.WebViewUserDataPath, true);
        }
        catch(Exception ex)
        {
            logger.LogWarning(ex, "Failed to delete local web view data at path {path}.", HostWindow.WebViewUserDataPath);
        }

        try
        {
            base.OnStartup(e);
            // ProtoSetup.InitTypes runs before the client starts, and RunAsync waits until the
            // host stops, so this method only finishes at shutdown.
            ProtoSetup.InitTypes();
            await client.StartAsync(e.Args);
            await _host.RunAsync();
        }
        catch (Exception ex)
        {
            // Any exception from base startup, type setup, client start or the host run ends the
            // process through CrashExit.
            EntryPoint.CrashExit(ex);
        }
    }
}
