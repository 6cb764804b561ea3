using System.Windows.Controls;

namespace ElviNex.Controls.Settings.ServerUrl
{
    /// <summary>
    /// Interaction logic for ServerUrlView.xaml
    /// </summary>
    public partial class ServerUrlView : UserControl
    {
        /// <summary>
        /// View for the server address step.
        /// </summary>
        public ServerUrlView()
        {
            InitializeComponent();
        }
    }
}
