/*
 * Code-behind for the permissions-check view; the constructor only builds the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ElviNex.Controls.Settings.PermissionsCheck
{
    /// <summary>
    /// Interaction logic for PermissionsCheckView.xaml
    /// </summary>
    public partial class PermissionsCheckView : UserControl
    {
        public PermissionsCheckView()
        {
            InitializeComponent();
        }
    }
}
