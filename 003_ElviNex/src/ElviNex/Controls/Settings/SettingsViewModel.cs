/*
 * Hosts the two settings steps as a one-active conductor and wires how they hand off to each
 * other. Leaving the URL step copies its URL into the permissions step, clears that step's CanNext
 * and activates it. Back from the permissions step reactivates the URL step, and its Next
 * publishes navigation to the tab shell. On activation, a saved transfer URL skips the wizard
 * entirely. IsLoading stays true from construction until that first decision is made.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElviNex.Controls.Settings.PermissionsCheck;
using ElviNex.Controls.Settings.ServerUrl;
using ElviNex.Controls.TabShell;
using ElviNex.Services;
using Serilog;

namespace ElviNex.Controls.Settings
{
    public class SettingsViewModel : Conductor<Screen>.Collection.OneActive
    {
        private readonly ApplicationSettingsService settingsService;
        private readonly IEventAggregator eventAggregator;
        private readonly INavigationService navigationService;
        private bool isLoading;
        private ServerUrlViewModel serverUrlViewModel;
        private PermissionsCheckViewModel permissionCheckViewModel;

        public SettingsViewModel(ApplicationSettingsService settingsService, IEventAggregator eventAggregator, INavigationService navigationService)
        {
            // Stays true until activation has chosen between skipping and showing the wizard.
            IsLoading = true;
            this.settingsService = settingsService;
            this.eventAggregator = eventAggregator;
            this.navigationService = navigationService;
            Activated += SettingsViewModel_Activated;

            // The permissions step is built first. Its Back lambda reads the serverUrlViewModel
            // field only when invoked, which happens after that field has been assigned below.
            permissionCheckViewModel = new PermissionsCheckViewModel(settingsService,
                async () => { await ChangeActiveItemAsync(serverUrlViewModel, true); },
                () => { NavigateToDeviceList();}
                );

            serverUrlViewModel = new ServerUrlViewModel(settingsService, async () =>
            {
                permissionCheckViewModel.ServerUrl = serverUrlViewModel.ServerUrl;
                // CanNext is reset on each entry, so Next always waits for a fresh Test against
                // the URL just handed over.
                permissionCheckViewModel.CanNext = false;
                await ChangeActiveItemAsync(permissionCheckViewModel , true);
            });

        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyOfPropertyChange(()=>IsLoading);
            }
        }

        private async Task SettingsViewModel_Activated(object sender, ActivationEventArgs e)
        {
            string siteUri = settingsService.GetTransferUrl();
            // Any non-empty saved URL skips the wizard; reachability is not checked here.
            if (!string.IsNullOrEmpty(siteUri))
            {
                NavigateToDeviceList();
            }
            else
            {
                await ChangeActiveItemAsync(serverUrlViewModel, true);
            }

            IsLoading = false;
        }

        private async void NavigateToDeviceList()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent { TypeToNavigateTo = typeof(TabShellViewModel) });
        }

        public void DownloadGuide()
        {
            // UseShellExecute lets the operating system open the web address with its default
            // handler, which Process.Start needs for a URL on .NET Core.
            Process.Start(new ProcessStartInfo(@"http://files.vendor-site.example/guides/software/EnhancedConnectivityBundleOverview.pdf") { UseShellExecute = true });
        }

        public void ContactUs()
        {
            Process.Start(new ProcessStartInfo(@"https://vendor-site.example/contact/contact-sales.php") { UseShellExecute = true });
        }
    }
}
