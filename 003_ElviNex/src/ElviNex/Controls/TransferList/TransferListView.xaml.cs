using System.Windows.Controls;

namespace ElviNex.Controls.TransferList
{
    /// <summary>
    /// Interaction logic for TransferListView.xaml
    /// </summary>
    public partial class TransferListView : UserControl
    {
        public TransferListView()
        {
            // Only loads the XAML layout; no code-behind logic lives here.
            InitializeComponent();
        }
    }
}
