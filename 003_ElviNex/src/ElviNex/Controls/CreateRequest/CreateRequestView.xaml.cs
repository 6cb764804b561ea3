/*
 * Code-behind for the create-request view that only lets digits through as typed text input.
 */
using ElviNex.Controls.DeviceHealthDetails;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElviNex.Controls.CreateRequest
{
    /// <summary>
    /// Interaction logic for CreateRequestView.xaml
    /// </summary>
    public partial class CreateRequestView : UserControl
    {
        public CreateRequestView()
        {
            InitializeComponent();
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters, so typing "a" matches and is
            // rejected, while typing "7" does not match and is accepted.
            Regex regex = new Regex("[^0-9]+");
            // Setting Handled to true stops the typed text from reaching the text box.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
