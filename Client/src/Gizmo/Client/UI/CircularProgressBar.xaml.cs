using System.Windows;
using System.Windows.Controls;
using Gizmo.UI.Services;

namespace Gizmo.Client.UI;

/// <summary>
/// Interaction logic for CircularProgressBar.xaml
/// </summary>
public partial class CircularProgressBar : UserControl
{
    /// <summary>
    /// Only loads the XAML; the spinner transforms are declared in markup.
    /// </summary>
    public CircularProgressBar()
    {
        this.InitializeComponent();
    }
}
