/*
 * Hosts the device, request and transfer lists as tabs of a conductor that keeps one tab active,
 * and starts on the device list once Loaded runs. It listens on the event aggregator: a navigation
 * event asking for the create-request screen builds a new form and sets ShowCreateRequest, and a
 * close event clears that flag again. ShowSettingsDialog asks for the transfer server address,
 * tests it, and saves it only if the test passes.
 */
using Caliburn.Micro;
using ElviNex.Controls.CreateRequest;
using ElviNex.Controls.DeviceHealthDetails;
using ElviNex.Controls.DeviceList;
using ElviNex.Controls.RequestList;
using ElviNex.Controls.Shell;
using ElviNex.Controls.TransferList;
using ElviNex.Services;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;

namespace ElviNex.Controls.TabShell
{
    public class TabShellViewModel : Conductor<IScreen>.Collection.OneActive, IShell, IHandle<NavigationEvent>, IHandle<CreateRequest.CloseCreateRequestEvent>
    {
        private readonly TransferClientFactory transferClientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly ApplicationSettingsService appSettings;
        private readonly ServerInfoService serverInfoService;
        private DeviceListViewModel deviceList;

        public TabShellViewModel(DeviceListViewModel deviceList, RequestListViewModel requestListViewModel, DeviceHealthDetailsViewModel deviceHealthDetailsViewModel, TransferClientFactory transferClientFactory, TransferListViewModel transferListViewModel, IEventAggregator eventAggregator, ApplicationSettingsService appSettings, ServerInfoService serverInfoService)
        {
            // The callback is registered on the process-wide ServicePointManager, so each instance
            // built adds one more handler; it accepts a certificate only when no SSL policy error
            // was reported.
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
            {
                return error == SslPolicyErrors.None;
            };

            // Adding items does not activate them; the device list becomes active only when Loaded
            // runs.
            Items.Add(deviceList);
            Items.Add(requestListViewModel);
            Items.Add(transferListViewModel);

            this.deviceList = deviceList;

            DisplayName = "WELRIVEX File Transfer";
            this.transferClientFactory = transferClientFactory;
            this.eventAggregator = eventAggregator;
            this.appSettings = appSettings;
            this.serverInfoService = serverInfoService;

            // Without this subscription neither HandleAsync method is called; handlers run on the
            // thread that published the event.
            this.eventAggregator.SubscribeOnPublishedThread(this);
        }

        public async Task Loaded()
        {
            await ActivateItemAsync(deviceList);
        }

        public async Task ShowSettingsDialog()
        {
            var mainview = Application.Current.Windows.OfType<ShellView>().FirstOrDefault();

            // The input box is prefilled with the stored address, and res is null or empty when
            // the user cancels or clears it.
            var res = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowInputAsync(mainview, "File Transfer Setup", $"Enter the url of your File Transfer Server (ex: https://myserver.local:5004)", new MahApps.Metro.Controls.Dialogs.MetroDialogSettings { DefaultText = appSettings.GetTransferUrl() });
            // TestTransferUrl returning null is taken as a passed test.
            if (!string.IsNullOrEmpty(res) && await appSettings.TestTransferUrl(res) == null)
            {
                appSettings.SetTransferServerUrl(res);
            }
            // Asks again for an address that fails its test; cancelling or leaving it empty ends.
            else if (!string.IsNullOrEmpty(res))
            {
                await ShowSettingsDialog();
            }
        }

        public bool ShowCreateRequest { get; set; }
        public CreateRequestViewModel CreateRequestContent { get; set; }

        public Task HandleAsync(NavigationEvent message, CancellationToken token)
        {
            // Navigation to any other type is ignored here.
            if (typeof(CreateRequestViewModel) == message.TypeToNavigateTo)
            {
                // A new form is built on every request, so anything typed into an earlier one is
                // dropped.
                CreateRequestContent = new CreateRequestViewModel(appSettings, transferClientFactory, eventAggregator, serverInfoService);
                // These are plain auto-properties, so each change must be announced by hand for
                // the bindings to update.
                NotifyOfPropertyChange(() => CreateRequestContent);
                ShowCreateRequest = true;
                NotifyOfPropertyChange(() => ShowCreateRequest);
            }
            return Task.FromResult(true);
        }

        public Task HandleAsync(CloseCreateRequestEvent message, CancellationToken token)
        {
            // Only the flag is cleared; CreateRequestContent keeps the last form until the next
            // navigation replaces it.
            ShowCreateRequest = false;
            NotifyOfPropertyChange(() => ShowCreateRequest);
            return Task.FromResult(true);
        }
    }
}
