/*
 * Code-behind for the tab shell view, which only loads its XAML layout when constructed.
 */
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using static ElviNex.Controls.RequestList.RequestListView;

namespace ElviNex.Controls.TabShell
{
    /// <summary>
    /// Interaction logic for TabShellView.xaml
    /// </summary>
    public partial class TabShellView : UserControl
    {
        public TabShellView()
        {
            InitializeComponent();
        }
    }
}
