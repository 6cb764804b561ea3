/*
 * Code-behind for the main MetroWindow; its constructor only builds the layout declared in the
 * XAML.
 */
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ElviNex.Services;

namespace ElviNex.Controls.Shell
{
    public partial class ShellView : MetroWindow
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
