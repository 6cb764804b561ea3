using System.Windows.Controls;

namespace ElviNex.Controls.LiveView
{
    public partial class LiveViewView : UserControl
    {
        /// <summary>
        /// Its XAML holds only an empty grid.
        /// </summary>
        public LiveViewView()
        {

        }
    }
}
