using System.Windows.Controls;

namespace ElviNex.Controls.RequestDetails
{
    /// <summary>
    /// Interaction logic for RequestDetailsView.xaml
    /// </summary>
    public partial class RequestDetailsView : UserControl
    {
        /// <summary>
        /// Does not call InitializeComponent, so the XAML content is never loaded by this
        /// constructor.
        /// </summary>
        public RequestDetailsView()
        {
        }
    }
}
