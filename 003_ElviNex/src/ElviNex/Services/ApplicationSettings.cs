/*
 * Settings saved as JSON: the server URL, the API key, and the notification email with its on/off
 * flag.
 */
namespace ElviNex.Services
{
    public class ApplicationSettings
    {
        public string ApplicationUrl { get; set; }
        public string ApiKey { get; set; }
        public string NotificationEmail { get; set; }
        public bool SendNotificationEmail { get; set; }
    }
}
