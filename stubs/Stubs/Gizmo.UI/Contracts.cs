// Stand-in for Gizmo.UI of the UI library (outside library, not available): the alert and image types, and
// the interfaces of the host window, the notifications host and the input language service that the client
// program implements for the UI.
using System.Globalization;

namespace Gizmo.UI;

public enum AlertTypes
{
    Info,
    Warning,
    Error,
}

public enum ImageType
{
    App,
    AppExe,
    Product,
}

public interface IHostWindow
{
    nint Handle { get; }

    bool IsWebViewProcessId(int processId);
}

public interface INotificationsHost
{
}

public interface IInputLanguageService
{
    IEnumerable<CultureInfo> AvailableInputLanguages { get; }

    event EventHandler<EventArgs> LangauageChange;
}
