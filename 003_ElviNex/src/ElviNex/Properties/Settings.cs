using System.Configuration;

namespace ElviNex.Properties
{
    /// <summary>
    /// The user settings of older versions; only the server address is left, which
    /// ApplicationSettingsService moves into the settings file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TransferServerUrl
        {
            get => (string)this[nameof(TransferServerUrl)];
            set => this[nameof(TransferServerUrl)] = value;
        }
    }
}
