using Caliburn.Micro;
using ElviNex.Controls.ManageApiKey;
using ElviNex.Controls.TabShell;

namespace ElviNex.Controls.AppSettings
{
    /// <summary>
    /// The settings page of the shell's Settings button. Each action is published as navigation,
    /// which the shell carries out: edit the server address, manage the API key, or go back to the
    /// tabs.
    /// </summary>
    public class AppSettingsViewModel : Screen
    {
        private readonly IEventAggregator eventAggregator;

        public AppSettingsViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            DisplayName = "Settings";
        }

        public async void EditServerUrl()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(MockEditServerUrlViewModel) });
        }

        public async void ManageApiKey()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(ManageApiKeyViewModel) });
        }

        public async void Back()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(TabShellViewModel) });
        }
    }
}
