/*
 * Fetches one device by DeviceId through the client factory's retry policy and turns its health
 * events into a list of display rows for a grid. Each log message under each event becomes one
 * row, labelled with a category and given a troubleshooting link chosen by the device type derived
 * from the serial number. Rows are sorted newest first and exposed through DeviceHealthView.
 * Loaded and DeviceChanged both run that row-building path, while Load instead wraps a summary
 * DeviceHealthInfo. On an HttpRequestException each path logs the error, offers a retry dialog and
 * calls itself again if the user agrees.
 */
using Caliburn.Micro;
using CalviNor.ManageAPI;
using ElviNex.DeviceTypeImage;
using ElviNex.Services;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Navigation;

namespace ElviNex.Controls.DeviceHealthDetails
{
    public class DeviceHealthDetailsViewModel : Screen
    {
        DeviceListItem _device;
        /// <summary>
        /// The setter raises a change notification so bindings to the device refresh whenever a new
        /// device is fetched.
        /// </summary>
        public DeviceListItem Device
        {
            get { return _device; }
            set { _device = value; NotifyOfPropertyChange("Device"); }
        }
        public DeviceListItem PreviousDevice { get; set; }
        /// <summary>
        /// DeviceChangedInternal does nothing while this is null, and Load reads its Value, so it
        /// has to be set before either runs.
        /// </summary>
        public int? DeviceId { get; set; }

        private readonly TransferClientFactory clientFactory;
        private readonly IEventAggregator eventAggregator;
        public DeviceHealthInfo DeviceHealthInfo { get; set; }
        private ICollectionView deviceHealthView;
        /// <summary>
        /// The setter raises a change notification because each load replaces the whole view rather
        /// than changing the one already bound.
        /// </summary>
        public ICollectionView DeviceHealthView
        {
            get { return deviceHealthView; }
            set { deviceHealthView = value; NotifyOfPropertyChange("DeviceHealthView"); }
        }

        /// <summary>
        /// One grid row per health log message; LogDateTime keeps the raw time for sorting, while
        /// Date holds the text that is shown.
        /// </summary>
        public class DeviceHealthDisplayInfo
        {
            public DateTime LogDateTime { get; set; }
            public string Date { get; set; }
            public string CodeText { get; set; }
            public string MessageText { get; set; }
            public string TroubleshootHyperLink { get; set; }
        }

        /// <summary>
        /// Each link array uses the same index order, 0 GPS, 1 camera, 2 disk and 3 power, and the
        /// event-code switch below depends on that order.
        /// </summary>
        private readonly string[] PD1900Links = new string[] { "https://device-support.example/support/troubleshooting/pd1900.php#gps", "https://device-support.example/support/troubleshooting/pd1900.php#camera", "https://device-support.example/support/troubleshooting/pd1900.php#disk", "https://device-support.example/support/troubleshooting/pd1900.php#power" };
        private readonly string[] driveRecorderLinks = new string[] { "https://device-support.example/support/troubleshooting/dr200v2.php#gps", "https://device-support.example/support/troubleshooting/dr200v2.php#camera", "https://device-support.example/support/troubleshooting/dr200v2.php#disk", "https://device-support.example/support/troubleshooting/dr200v2.php#power" };
        private readonly string[] Hybrid8chDVRLinks = new string[] { "https://device-support.example/support/troubleshooting/pd1902.php#gps", "https://device-support.example/support/troubleshooting/pd1902.php#camera", "https://device-support.example/support/troubleshooting/pd1902.php#disk", "https://device-support.example/support/troubleshooting/pd1902.php#power" };

        public DeviceHealthDetailsViewModel(TransferClientFactory clientFactory, IEventAggregator eventAggregator)
        {
            DisplayName = "Device Health Details";
            NotifyOfPropertyChange(() => DisplayName);
            this.eventAggregator = eventAggregator;
            this.clientFactory = clientFactory;
        }

        /// <summary>
        /// Builds the health rows for the current DeviceId: fetch the device, pick a link set by
        /// type, flatten events into rows, sort them and publish the view.
        /// </summary>
        private async Task DeviceChangedInternal()
        {
            try
            {
                if (DeviceId.HasValue)
                {
                    // The retry policy wraps the whole call, and each attempt asks the factory for
                    // a client through Get.
                    var device = await clientFactory.GetRetryPolicy()
                    .ExecuteAsync(() => clientFactory.Get().DevicesAsync(DeviceId.Value));
                    Device = device.Result;

                    var device_type = DeviceHelpers.DetermineFromSerialNumber(Device.Serial);

                    // When the device type matches none of the three cases, this stays an array of
                    // four nulls, so rows for that device get a null troubleshooting link.
                    var linksToUse = new string[4];
                    switch (device_type)
                    {
                        case DeviceType.PD1900:
                            linksToUse = PD1900Links;
                            break;
                        case DeviceType.Hybrid8chDVR:
                            linksToUse = Hybrid8chDVRLinks;
                            break;
                        case DeviceType.DR:
                            linksToUse = driveRecorderLinks;
                            break;

                    }

                    List<DeviceHealthDisplayInfo> healthEvents = new List<DeviceHealthDisplayInfo>();

                    // A device with no health events still gets a view, built over an empty list.
                    if (Device.DeviceHealthEvents != null)
                    {
                        foreach (DeviceHealthEvent healthEvent in Device.DeviceHealthEvents)
                        {
                            if (healthEvent.HealthLogMessages != null)
                            {
                                // The parent event's code applies to each of its messages, so an
                                // event with three log messages yields three rows with the same
                                // label and link.
                                foreach (var logMessage in healthEvent.HealthLogMessages)
                                {
                                    DeviceHealthDisplayInfo info = new DeviceHealthDisplayInfo();
                                    info.LogDateTime = logMessage.MessageDateTime;
                                    // The short date and short time are joined with a space, both
                                    // formatted in the current culture.
                                    info.Date = logMessage.MessageDateTime.ToShortDateString() + " " + logMessage.MessageDateTime.ToShortTimeString();
                                    info.MessageText = logMessage.ParsedLogMessage;


                                    // Lost and recovered codes share one label and one link; any
                                    // code not listed here leaves CodeText and the link null, but
                                    // the row is still added.
                                    switch (healthEvent.EventCode)
                                    {
                                        case Code.CAMERA_LOST:
                                            info.CodeText = "Camera";
                                            info.TroubleshootHyperLink = linksToUse[1];
                                            break;
                                        case Code.CAMERA_RECOVERED:
                                            info.CodeText = "Camera";
                                            info.TroubleshootHyperLink = linksToUse[1];
                                            break;
                                        case Code.DISK_LOST:
                                            info.CodeText = "Disk";
                                            info.TroubleshootHyperLink = linksToUse[2];
                                            break;
                                        case Code.DISK_RECOVERED:
                                            info.CodeText = "Disk";
                                            info.TroubleshootHyperLink = linksToUse[2];
                                            break;
                                        case Code.GPS_FAILURE:
                                            info.CodeText = "GPS";
                                            info.TroubleshootHyperLink = linksToUse[0];
                                            break;
                                        case Code.POWER_LOST:
                                            info.CodeText = "Power";
                                            info.TroubleshootHyperLink = linksToUse[3];
                                            break;
                                    }

                                    healthEvents.Add(info);
                                }
                            }
                        }
                    }

                    // Sorting uses the DateTime value rather than the formatted Date string, so
                    // the newest message comes first whatever the culture's date format.
                    healthEvents = healthEvents.OrderByDescending(he => he.LogDateTime).ToList();

                    // The view is built over a new list on each call, replacing the previous one.
                    DeviceHealthView = CollectionViewSource.GetDefaultView(healthEvents);
                }
            }
            catch (HttpRequestException e)
            {
                // Only HTTP failures are caught here; retrying calls the method again, so repeated
                // failures can show the dialog again each time.
                Log.Error(e, $"Error loading device health");
                var res = await clientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    await DeviceChangedInternal();
                }
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited by its caller, and an exception other than the
        /// one handled inside is raised on the calling context.
        /// </summary>
        public async void DeviceChanged()
        {
            await DeviceChangedInternal();
        }

        /// <summary>
        /// Fetches the device and builds a single summary object from it instead of the per-message
        /// rows.
        /// </summary>
        private async Task Load()
        {
            try
            {
                var device = await clientFactory.GetRetryPolicy()
                .ExecuteAsync(() => clientFactory.Get().DevicesAsync(DeviceId!.Value));
                Device = device.Result;
                NotifyOfPropertyChange(() => Device);

                // The event count and the earliest EventTransmittedDateTime come from
                // DeviceHealthEvents, and LastConnectedLocal is read through Value, so both must
                // be present on the fetched device.
                DeviceHealthInfo = new DeviceHealthInfo
                {
                    HealthStatus = Device.DeviceHealthStatus,
                    NumberOfDeviceHealthEvents = Device.DeviceHealthEvents.Count,
                    LastDeviceHealthUpdate = Device!.DeviceHealthEvents.Select(he => he.EventTransmittedDateTime).Min(),
                    LastDeviceCheckIn = Device.LastConnectedLocal.Value,
                    DeviceHealthEvents = Device.DeviceHealthEvents
                };

                // The view wraps the single summary object, replacing any row view set earlier.
                DeviceHealthView = CollectionViewSource.GetDefaultView(DeviceHealthInfo);

                NotifyOfPropertyChange(() => DeviceHealthInfo);
            }
            catch (HttpRequestException e)
            {
                Log.Error(e, $"Error loading device health");
                var res = await clientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    await Load();
                }
            }
        }

        /// <summary>
        /// Runs the same row-building path as DeviceChanged.
        /// </summary>
        public async void Loaded()
        {
            await DeviceChangedInternal();
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Like the view's handler, this opens the URI through the shell and marks the
            // navigation handled.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
