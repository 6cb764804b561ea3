/*
 * Code-behind for the live view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ElviNex.Controls.LiveView
{
    public partial class LiveViewView : UserControl
    {
        public LiveViewView()
        {
            InitializeComponent();

        }
    }
}
