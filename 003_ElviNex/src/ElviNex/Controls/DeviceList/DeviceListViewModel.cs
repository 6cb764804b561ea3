/*
 * Loads the device list from the server, wraps it in a filterable collection view and sends
 * navigation to a device's details when one is selected. Load fetches all devices through the
 * factory's retry policy and drops disabled ones unless ShowHideDisabledDevices is on. It then
 * builds a fresh collection and default view with the text filter attached. Load runs when the
 * screen is activated, on Reload and when the disabled-devices toggle changes. A connection
 * failure is logged and shown in a dialog that can start the load again. A DataSourceProvider
 * subclass returns a view model filled with fixed sample devices.
 */
using Caliburn.Micro;
using System.Linq;
using CalviNor.ManageAPI;
using Polly;
using ElviNex.Controls.DeviceList.Details;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Serilog;
using System.Net.Http;
using ElviNex.Services;
using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows.Threading;

namespace ElviNex.Controls.DeviceList
{
    public class DeviceListViewModel : Screen, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the retry policy, the API client and the connection-failed dialog used by Load;
        /// only the three-argument constructor sets it.
        /// </summary>
        private readonly TransferClientFactory transferClientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly ServerInfoService serverInfoService;

        /// <summary>
        /// Separate from the Screen's own PropertyChanged; only the ShowHideDisabledDevices setter
        /// raises it, and the ServerInfoService constructor hooks Load to it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChangedEvent;

        /// <summary>
        /// False by default, so Load removes every device whose IsDisabled is true.
        /// </summary>
        private bool showDisabled = false;
        public override string DisplayName { get; set; } = "Devices";

        /// <summary>
        /// Leaves every service null; the sample data provider below builds its instance with this
        /// constructor.
        /// </summary>
        public DeviceListViewModel()
        {

        }

        public DeviceListViewModel(ServerInfoService serverInfoService)
        {
            this.serverInfoService = serverInfoService;
            PropertyChangedEvent += async (s, e) => await Load();
        }

        public DeviceListViewModel(
            TransferClientFactory transferClientFactory, 
            IEventAggregator eventAggregator,
            ServerInfoService serverInfoService)
        {
            this.transferClientFactory = transferClientFactory;
            this.eventAggregator = eventAggregator;
            this.serverInfoService = serverInfoService;

            // Each activation of the screen reloads, so the list is fetched again whenever the
            // screen becomes active.
            Activated += DeviceListViewModel_Activated;
        }

        private async Task DeviceListViewModel_Activated(object sender, ActivationEventArgs e)
        {
            await Load();
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value.Equals(_isEnabled)) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        /// <summary>
        /// Used as the collection view's Filter predicate. For example, the filter "lix 4" becomes
        /// "LIX 4", which is inside "GARRILIX 42", so that item stays visible.
        /// </summary>
        public bool DeviceFilterContains(object de)
        {
            var d = de as DeviceListItem;
            // Case-insensitive match on UnitId or Serial; a null field matches nothing. An empty
            // filter shows every device.
            return !string.IsNullOrEmpty(DeviceFilter) ? d.UnitId?.ToUpper()?.Contains(DeviceFilter.ToUpper()) == true || d.Serial?.ToUpper()?.Contains(DeviceFilter.ToUpper()) == true : true;
        }

        private string deviceFilter;
        public string DeviceFilter
        {
            get => deviceFilter; 
            set
            {
                deviceFilter = value;
                NotifyOfPropertyChange("DeviceFilter");

                // Refresh runs the filter again over the current view; the null check covers
                // typing before the first load has built a view.
                DevicesView?.Refresh();
            }
        }

        private bool canReload;
        public bool CanReload
        {
            get { return canReload; }
            set
            {
                canReload = value;
                NotifyOfPropertyChange(() => CanReload);
            }
        }

        /// <summary>
        /// Caliburn action whose guard is CanReload, so the bound button is disabled while a load
        /// is running.
        /// </summary>
        public async void Reload()
        {
            await Load();
        }

        private async Task Load()
        {
            try
            {
                // Reload stays disabled while fetching. It is turned back on after a successful
                // load, or when the user closes the connection-failed dialog.
                CanReload = false;

                // Get() is called inside the lambda, so every attempt the policy makes asks the
                // factory for a client. A null Result becomes an empty list.
                var response = await transferClientFactory.GetRetryPolicy().ExecuteAsync(() => transferClientFactory.Get().DevicesAllAsync());
                var devices = response.Result ?? new List<DeviceListItem>();

                if (!showDisabled) devices = devices.Where(x => x.IsDisabled == false).ToList();

                // A new collection and view are built on every load. Devices raises no change
                // notification, so bindings pick up the new data through DevicesView.
                Devices = new ObservableCollection<DeviceListItem>(devices);

                DevicesView = CollectionViewSource.GetDefaultView(Devices);
                // The filter is attached again on each new view, so the current DeviceFilter text
                // also applies to the reloaded list.
                DevicesView.Filter = DeviceFilterContains;

                CanReload = true;
            }
            catch (HttpRequestException ex)
            {
                // Only HttpRequestException is caught here; any other exception leaves Load.
                Log.Error(ex, "Error loading devices");

                // Retry tries the load again; closing the dialog ends it and enables Reload.
                MessageDialogResult res = await transferClientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    // Retry starts a whole new Load, including its retry policy, so each further
                    // failure shows another dialog from a nested call.
                    await Load();
                }
                else
                {
                    CanReload = true;
                }
            }
        }

        /// <summary>
        /// The event carries the details screen type and the chosen device's Id to whatever handles
        /// NavigationEvent on the UI thread.
        /// </summary>
        public async void DeviceSelect(DeviceListItem device)
        {
            await eventAggregator.PublishOnUIThreadAsync(new NavigationEvent()
            {
                TypeToNavigateTo = typeof(DeviceDetailsViewModel),
                ItemId = device.Id
            });
        }

        public ObservableCollection<DeviceListItem> Devices { get; set; }

        private ICollectionView devicesView;
        /// <summary>
        /// The source the list binds to; its Filter is DeviceFilterContains.
        /// </summary>
        public ICollectionView DevicesView
        {
            get { return devicesView; }
            set
            {
                devicesView = value;
                NotifyOfPropertyChange("DevicesView");
            }
        }

        /// <summary>
        /// The setter stores the flag, starts Load without awaiting it, then raises
        /// PropertyChangedEvent. Load runs up to its first incomplete await before the event is
        /// raised.
        /// </summary>
        public bool ShowHideDisabledDevices
        {
            get => showDisabled;
            set
            {
                showDisabled = value;

                //Reexecute Load method for repopulating list
                Load();

                PropertyChangedEvent?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowHideDisabledDevices)));
            }
        }

        /// <summary>
        /// Without a ServerInfoService, as with the parameterless constructor, this reports true.
        /// </summary>
        public bool ServerSupportsDeviceHealth => serverInfoService == null ? true : serverInfoService.DeviceHealthSupported;
    }

    /// <summary>
    /// Returns a DeviceListViewModel with fixed devices as the provider's query result.
    /// </summary>
    class SampleDeviceListViewModelDataProvider : DataSourceProvider
    {
        /// <summary>
        /// Three devices, one each for the Healthy, Warning and Error statuses. Only the Error
        /// device carries a health event with one log message.
        /// </summary>
        DeviceListViewModel GenerateSampleData()
        {
            var data = new DeviceListViewModel()
            {
                Devices = new ObservableCollection<DeviceListItem>()
                {
                    new DeviceListItem()
                    {
                        Id = 1,
                        Serial = "1609S8HD001",
                        UnitId = "GARRILIX 42",
                        AlarmTransfer = true,
                        Cameras = 4,
                        LastConnected = DateTimeOffset.UtcNow.AddDays(-4),
                        Timezone = "America/New_York",
                        LastTransfer = DateTimeOffset.UtcNow.AddDays(-5),
                        DeviceHealthStatus = DeviceHealthStatus.Healthy
                    },
                    new DeviceListItem()
                    {
                        Id = 1,
                        Serial = "1ew9S8HD001",
                        UnitId = "GARRILIX 42",
                        AlarmTransfer = true,
                        Cameras = 4,
                        LastConnected = DateTimeOffset.UtcNow.AddDays(-4),
                        Timezone = "America/New_York",
                        LastTransfer = DateTimeOffset.UtcNow.AddDays(-5),
                        DeviceHealthStatus = DeviceHealthStatus.Warning
                    },
                    new DeviceListItem()
                    {
                        Id = 2,
                        Serial = "1709S8HD001",
                        UnitId = "GARRILIX 52",
                        AlarmTransfer = true,
                        Cameras = 3,
                        LastConnected = DateTimeOffset.UtcNow.AddDays(-4),
                        Timezone = "America/New_York",
                        LastTransfer = DateTimeOffset.UtcNow.AddDays(-5),
                        DeviceHealthStatus = DeviceHealthStatus.Error,
                        DeviceHealthEvents = new List<DeviceHealthEvent>() 
                        { 
                            new DeviceHealthEvent() 
                            { 
                                Id = 1, 
                                EventStartDateTime = DateTime.UtcNow, 
                                EventTransmittedDateTime = DateTime.UtcNow,
                                IsCleared = false,
                                HealthLogMessages = new List<DeviceHealthLogMessage>()
                                {
                                    new DeviceHealthLogMessage() 
                                    {
                                        ParsedLogMessage = "Test",
                                        MessageDateTime = DateTime.Now
                                    }
                                }
                            } 
                        }
                    }
                }
            };

            // Load never runs for this instance, so the view is created here. No filter is
            // attached.
            data.DevicesView = CollectionViewSource.GetDefaultView(data.Devices);

            return data;
        }

        protected sealed override void BeginQuery()
        {
            // The query finishes at once: OnQueryFinished hands the sample view model over as the
            // provider's data.
            OnQueryFinished(GenerateSampleData());
        }
    }
}
