/*
 * WPF splash window whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using Gizmo.Client.Properties;

using System.Windows;
using System.Windows.Controls;

namespace Gizmo.Client.UI
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>

    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
