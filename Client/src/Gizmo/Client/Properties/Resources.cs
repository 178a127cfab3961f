using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Gizmo.Client.Properties
{
    /// <summary>
    /// The texts and the art of the client's windows; the art is a resource of this assembly.
    /// </summary>
    internal static class Resources
    {
        internal const string StateStarting = "Starting...";
        internal const string StateLogin = "Please log in.";
        internal const string StateOutOfOrder = "Out of order.";

        internal static ImageSource Splash => new BitmapImage(new Uri("pack://application:,,,/src/Gizmo/Client/Properties/Splash.png"));
    }
}
