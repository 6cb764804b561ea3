/*
 * Code-behind for the device health details view that opens clicked hyperlinks in the system's
 * default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ElviNex.Controls.DeviceHealthDetails
{
    /// <summary>
    /// Interaction logic for DeviceHealthDetailsView.xaml
    /// </summary>
    public partial class DeviceHealthDetailsView : UserControl
    {
        public DeviceHealthDetailsView()
        {
            InitializeComponent();
        }

        public void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute set to true lets the operating system pick the program that opens
            // the URI, such as the default browser for a web address.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled keeps the control from also trying to navigate to the URI
            // itself.
            e.Handled = true;
        }
    }
}
