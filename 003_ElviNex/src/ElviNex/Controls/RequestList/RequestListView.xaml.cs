/*
 * Code-behind of the request list view; it only builds the XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElviNex.Controls.RequestList
{
    /// <summary>
    /// Interaction logic for RequestListView.xaml
    /// </summary>
    public partial class RequestListView : UserControl
    {
        public RequestListView()
        {
            InitializeComponent();
        }
    }
}
