/*
 * Code-behind for the pager view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ElviNex.Controls.ListPager
{
    public partial class ListPagerView : UserControl
    {
        public ListPagerView()
        {
            this.InitializeComponent();
        }
    }
}
