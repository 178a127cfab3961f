/*
 * A window whose code only loads its XAML-defined layout, with no behavior of its own.
 */
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Gizmo.DAL.Entities;
using Microsoft.Extensions.Hosting;
using WinRT;
using Gizmo;


namespace Gizmo.Client.UI
{
    /// <summary>
    /// Interaction logic for ManagerUI.xaml
    /// </summary>
    public partial class ManagerUI : Window
    {
        public ManagerUI()
        {
            InitializeComponent();
        }
    }
}
