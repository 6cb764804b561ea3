using System.Windows.Controls;

namespace ElviNex.Controls.ManageApiKey
{
    /// <summary>
    /// Interaction logic for ManageApiKeyView.xaml
    /// </summary>
    public partial class ManageApiKeyView : UserControl
    {
        public ManageApiKeyView()
        {
            // Loads the XAML so the named buttons exist for binding by name.
            InitializeComponent();
        }
    }
}
