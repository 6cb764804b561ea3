using System.Windows.Controls;

namespace ElviNex.Controls.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// View for the settings wizard shell.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
