using System.Windows.Controls;

namespace ElviNex.Controls.RequestDetails
{
    /// <summary>
    /// Interaction logic for RequestDetailsView.xaml
    /// </summary>
    public partial class RequestDetailsView : UserControl
    {
        public RequestDetailsView()
        {
            InitializeComponent();
        }
    }
}
