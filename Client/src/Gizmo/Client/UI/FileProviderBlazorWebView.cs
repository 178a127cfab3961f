/*
 * A BlazorWebView that also serves files from providers given by the caller, merged with the
 * default content-root provider into one composite provider.
 */
using System.Linq;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.FileProviders;

namespace Gizmo.Client.UI;

public class FileProviderBlazorWebView : BlazorWebView
{
    public IFileProvider[] _fileProviders;

    public FileProviderBlazorWebView(params IFileProvider[] fileProviders)
    {
        _fileProviders = fileProviders;
    }

    public override IFileProvider CreateFileProvider(string contentRootDir)
    {
        // The default provider is appended last, so the supplied providers are searched first for
        // any path.
        return new CompositeFileProvider(_fileProviders.Append(base.CreateFileProvider(contentRootDir)).ToArray());
    }
}
