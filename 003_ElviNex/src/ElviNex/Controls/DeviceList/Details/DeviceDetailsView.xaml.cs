using System.Windows.Controls;

namespace ElviNex.Controls.DeviceList.Details
{
    /// <summary>
    /// Interaction logic for DeviceDetailsView.xaml
    /// </summary>
    public partial class DeviceDetailsView : UserControl
    {
        /// <summary>
        /// Caliburn pairs this view with DeviceDetailsViewModel by naming convention.
        /// </summary>
        public DeviceDetailsView()
        {
            InitializeComponent();
        }
    }
}
