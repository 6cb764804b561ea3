using System.Windows.Controls;

namespace ElviNex.Controls.DeviceList
{
    /// <summary>
    /// Interaction logic for DeviceListView.xaml
    /// </summary>
    public partial class DeviceListView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro pairs this view with DeviceListViewModel by name.
        /// </summary>
        public DeviceListView()
        {
            InitializeComponent();
        }
    }
}
