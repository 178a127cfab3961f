// Stand-in for Microsoft.AspNetCore.Components.WebView.Wpf (the WPF Blazor web view, which no registry serves):
// a WPF control with the members the client uses. It renders nothing: it creates no WebView2 control, so its
// WebView stays null and the client's host window reports that no web view was created.
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializingEventArgs : EventArgs
    {
        public CoreWebView2EnvironmentOptions EnvironmentOptions { get; set; }
    }
}

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class RootComponent
    {
        public Type ComponentType { get; set; }

        public string Selector { get; set; }
    }

    public class BlazorWebView : Control, IAsyncDisposable
    {
        public IServiceProvider Services { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new();

        public EventHandler<BlazorWebViewInitializingEventArgs> BlazorWebViewInitializing { get; set; }

        public string HostPage { get; set; }

        public Microsoft.Web.WebView2.Wpf.WebView2 WebView { get; }

        /// <summary>
        /// Serves the files under the content root, or none when it does not exist.
        /// </summary>
        public virtual IFileProvider CreateFileProvider(string contentRootDir)
            => Directory.Exists(contentRootDir) ? new PhysicalFileProvider(contentRootDir) : new NullFileProvider();

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }

    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the Blazor web view services of the served Components.WebView package.
        /// </summary>
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services)
            => services.AddBlazorWebView();
    }
}
