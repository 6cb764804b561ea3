/*
 * Builds the WPF application: the single-instance check runs before the XAML resources load, and
 * then logging is set up and details of the machine are written to the log.
 */
using System.Windows;
using ElviNex.Services.PVPlayerPipeClient;
using ElviNex.Services;

namespace ElviNex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {       
            PVPlayerClient.EnsureSingleInstance();
            InitializeComponent();

            // Serilog's default logger discards events, so nothing logged before this line reaches
            // the file.
            FileLogger.SetupFileLogger();
            FileLogger.LogEnvironment();
        }
    }
}
