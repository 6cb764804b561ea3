using System.Windows;
using System.Windows.Controls;

namespace ElviNex.Controls.RequestList
{
    /// <summary>
    /// Interaction logic for RequestListView.xaml
    /// </summary>
    public partial class RequestListView : UserControl
    {
        /// <summary>
        /// Does not call InitializeComponent, so the XAML content is never loaded by this
        /// constructor.
        /// </summary>
        public RequestListView()
        {
        }
    }
}
