/*
 * A conductor screen that shows one device's details with a request list and a transfer list as
 * child screens. Each time it is activated it fetches the device by DeviceId through the retry
 * policy, records whether the server version supports device health, and shows the live view
 * button unless the device is a BCScout. It then passes the id to both children, loads the request
 * list and makes it the active child. The navigation methods publish a NavigationEvent on the UI
 * thread, and all of them except Back carry DeviceId.
 */
using Caliburn.Micro;
using CalviNor.ManageAPI;
using ElviNex.Controls.CreateRequest;
using ElviNex.Controls.DeviceHealthDetails;
using ElviNex.Controls.LiveView;
using ElviNex.Controls.RequestList;
using ElviNex.Controls.TabShell;
using ElviNex.Controls.TransferList;
using ElviNex.DeviceTypeImage;
using ElviNex.Services;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElviNex.Controls.DeviceList.Details
{
    public class DeviceDetailsViewModel : Conductor<Screen>.Collection.OneActive
    {
        public int DeviceId { get; set; }
        public DeviceListItem CurrentDevice { get; set; }

        /// <summary>
        /// Starts false, and Load only ever sets it to true, for any device type other than
        /// BCScout.
        /// </summary>
        public bool ShowLiveViewButton { get; set; } = false;
        private readonly TransferClientFactory clientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly TransferListViewModel transferListViewModel;
        private readonly RequestListViewModel requestListViewModel;
        private readonly ServerInfoService serverInfoService;
        public override string DisplayName { get; set; } = "Details";

        public DeviceDetailsViewModel(TransferClientFactory clientFactory, IEventAggregator eventAggregator,
            TransferListViewModel transferListViewModel, RequestListViewModel requestListViewModel,
            ServerInfoService serverInfoService)
        {
            this.clientFactory = clientFactory;
            this.eventAggregator = eventAggregator;

            this.transferListViewModel = transferListViewModel;
            this.requestListViewModel = requestListViewModel;
            // The two children are added once, here; Load later chooses the request list as the
            // active one.
            Items.Add(requestListViewModel);
            Items.Add(transferListViewModel);
            // Load runs on every activation, so the device and its lists are fetched again each
            // time the screen is shown.
            Activated += DeviceDetailsViewModel_Activated;
            this.serverInfoService = serverInfoService;
        }

        private async Task DeviceDetailsViewModel_Activated(object sender, ActivationEventArgs e)
        {
            await Load();
        }

        private async Task Load()
        {
            try
            {
                var device = await clientFactory.GetRetryPolicy()
                .ExecuteAsync(() => clientFactory.Get().DevicesAsync(DeviceId));
                CurrentDevice = device.Result;
                // The server version is compared field by field: a server reporting 2.5.0 gets
                // false, while 2.5.1 or 2.6 gets true.
                CurrentDevice.ServerSupportsDeviceHealth =
                    serverInfoService.ServerInfo.Version >= new Version("2.5.1");

                var device_type = DeviceHelpers.DetermineFromSerialNumber(CurrentDevice.Serial);

                // BCScout is the only type checked here; any other type, including one the helper
                // cannot identify, shows the button.
                if (device_type != DeviceType.BCScout)
                {
                    ShowLiveViewButton = true;
                    NotifyOfPropertyChange(() => ShowLiveViewButton);
                }

                NotifyOfPropertyChange(() => CurrentDevice);
                // The transfer list only receives the id, while the request list is loaded
                // straight away with the id from the fetched device, which must have a value.
                transferListViewModel.DeviceId = DeviceId;
                await requestListViewModel.Load(CurrentDevice.Id.Value);
                await ActivateItemAsync(requestListViewModel);
            }
            catch (HttpRequestException e)
            {
                // Only HTTP failures are caught; after a retry is accepted, Load runs again from
                // the start.
                Log.Error(e, $"Error loading device");
                var res = await clientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    await Load();
                }
            }
        }

        /// <summary>
        /// Asks the navigation handler to open the live view for this device id.
        /// </summary>
        public async void LiveView()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent
            {
                TypeToNavigateTo = typeof(LiveViewViewModel),
                ItemId = DeviceId
            });
        }
        /// <summary>
        /// Leaves the details screen by navigating back to the tab shell, with no item id.
        /// </summary>
        public async void Back()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent
            {
                TypeToNavigateTo = typeof(TabShellViewModel)
            });
        }
        /// <summary>
        /// Navigates to the create-request screen for this device id.
        /// </summary>
        public async void CreateRequest()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent
            {
                TypeToNavigateTo = typeof(CreateRequestViewModel),
                ItemId = DeviceId
            });
        }

        /// <summary>
        /// Navigates to the device health details screen for this device id.
        /// </summary>
        public async void DeviceHealth()
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent
            {
                TypeToNavigateTo = typeof(DeviceHealthDetailsViewModel),
                ItemId = DeviceId
            });
        }
    }
}
