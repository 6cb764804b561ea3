/*
 * Shows a live image feed from one camera of a selected device, received over a SignalR hub. The
 * constructor builds the hub connection and its LiveStream handler. Loaded then fetches the device
 * named by DeviceId, loads the device list and starts the connection. Picking a camera asks the
 * hub to add this client to that device's stream group, and frames whose serial matches Device
 * arrive as CurrentFrame. Device, PreviousDevice and CameraNumber record which group to leave when
 * the device or camera changes, and the three Visibility properties switch between the not-active,
 * select-camera and loading states.
 */
using Caliburn.Micro;
using Microsoft.AspNetCore.SignalR.Client;
using MahApps.Metro.Controls.Dialogs;
using CalviNor.ManageAPI;
using ElviNex.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Polly;

namespace ElviNex.Controls.LiveView
{
    /// <summary>
    /// Payload of a LiveStream hub message. Only Serial is compared against the selected device,
    /// and the whole object then becomes CurrentFrame for the view to show.
    /// </summary>
    public class ImageFrame
    {
        public string Serial { get; set; }
        public int Camera { get; set; }
        public string Image { get; set; }
    }

    public class LiveViewViewModel : Screen
    {
        private readonly TransferClientFactory clientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly HubConnection connection;
        private DeviceListItem _device;
        private ImageFrame currentFrame;
        private Visibility showSelectCamera = Visibility.Hidden;
        private Visibility showImageLoading = Visibility.Hidden;
        private Visibility showNotActive = Visibility.Hidden;

        public LiveViewViewModel(TransferClientFactory clientFactory, ApplicationSettingsService applicationSettingsService, IEventAggregator eventAggregator)
        {
            DisplayName = "Live View";
            NotifyOfPropertyChange(() => DisplayName);
            this.clientFactory = clientFactory;
            this.eventAggregator = eventAggregator;

            // Without a settings service no hub connection is built or subscribed.
            if (applicationSettingsService != null)
            {
                this.connection = new HubConnectionBuilder()
                    .WithUrl(new Uri(new Uri(applicationSettingsService.GetTransferUrl()), "/deviceHub"))
                    .WithAutomaticReconnect()
                    .Build();

                this.connection.On<ImageFrame>("LiveStream", (frame) =>
                {
                    // Frames from other devices are dropped. The first matching frame after a
                    // camera pick also hides the loading indicator.
                    if (frame.Serial == this.Device.Serial)
                    {
                        if (this.ShowImageLoading == Visibility.Visible)
                        {
                            this.ShowImageLoading = Visibility.Hidden;
                        }
                        this.CurrentFrame = frame;
                    }
                });

                connection.Closed += async (error) =>
                {
                    // Before reconnecting after a close, waits a random whole number of seconds
                    // from 0 to 4, since Next(0, 5) returns 0 through 4 and the result is
                    // multiplied by 1000 milliseconds.
                    await Task.Delay(new Random().Next(0, 5) * 1000);
                    await connection.StartAsync();
                };
            }
        }

        /// <summary>
        /// Replaced as a whole by LoadDevices, which raises its change notification by hand.
        /// </summary>
        public List<DeviceListItem> Devices { get; set; }

        public List<int> SelectedCameras { get; set; }

        public DeviceListItem Device
        {
            get
            {
                return this._device;
            }
            set
            {
                this._device = value;
                NotifyOfPropertyChange(() => Device);
            }
        }

        /// <summary>
        /// The device loaded last time, kept so the next device change can leave its stream group.
        /// </summary>
        public DeviceListItem PreviousDevice { get; set; }

        /// <summary>
        /// DeviceChangedInternal loads the device with this id; while it is null, the current
        /// device and panels stay as they are.
        /// </summary>
        public int? DeviceId { get; set; }

        public Visibility ShowSelectCamera
        {
            get
            {
                return showSelectCamera;
            }
            set
            {
                showSelectCamera = value;
                NotifyOfPropertyChange(() => ShowSelectCamera);
            }
        }

        public Visibility ShowImageLoading
        {
            get
            {
                return showImageLoading;
            }
            set
            {
                showImageLoading = value;
                NotifyOfPropertyChange(() => ShowImageLoading);
            }
        }

        public Visibility ShowNotActive
        {
            get
            {
                return showNotActive;
            }
            set
            {
                showNotActive = value;
                NotifyOfPropertyChange(() => ShowNotActive);
            }
        }

        /// <summary>
        /// Derived from CurrentFrame, so the CurrentFrame setter raises this change as well.
        /// </summary>
        public bool ImageLoaded
        {
            get
            {
                return this.CurrentFrame != null;
            }
        }

        public ImageFrame CurrentFrame
        {
            get => currentFrame;
            set
            {
                currentFrame = value;
                NotifyOfPropertyChange(() => CurrentFrame);
                NotifyOfPropertyChange(() => ImageLoaded);
            }
        }

        public int CameraNumber { get; set; }

        public void CameraSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.AddedItems.Count > 0)
            {
                // A camera without a number is stored as 0.
                this.CameraNumber = args.AddedItems.Cast<DeviceCameraModel>().First().CameraNumber ?? 0;
                // A failed join is logged and shows the camera picker again, after this handler.
                _ = this.connection.InvokeAsync("AddToStreamGroup", this.Device.Serial, args.AddedItems.Cast<DeviceCameraModel>().First().CameraNumber)
                    .ContinueWith(t =>
                    {
                        Log.Error(t.Exception, "Error joining the camera's stream");
                        this.ShowImageLoading = Visibility.Hidden;
                        this.ShowSelectCamera = Visibility.Visible;
                    }, System.Threading.CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
                // These run before the hub call completes, and a failed join reverses them later
                // on the UI context.
                this.ShowImageLoading = Visibility.Visible;
                this.ShowNotActive = Visibility.Hidden;
                this.ShowSelectCamera = Visibility.Hidden;
            }

            if (args.RemovedItems.Count > 0)
            {
                // The camera that was deselected leaves its group on the same device.
                _ = this.connection.InvokeAsync("RemoveFromStreamGroup", this.Device.Serial, args.RemovedItems.Cast<DeviceCameraModel>().First().CameraNumber);
            }
        }


        private async Task DeviceChangedInternal()
        {
            try
            {
                // Leaves the group for the camera remembered in CameraNumber; while no camera has
                // been selected it stays 0 and this step is skipped.
                if (this.PreviousDevice != null && CameraNumber > 0)
                {
                    await this.connection.InvokeAsync("RemoveFromStreamGroup", this.PreviousDevice.Serial, this.CameraNumber);
                }

                if (this.DeviceId.HasValue)
                {
                    // The fetch runs through the factory's retry policy, and an
                    // HttpRequestException that gets past it lands in the catch below.
                    var device = await this.clientFactory.GetRetryPolicy().ExecuteAsync(() => this.clientFactory.Get().DevicesAsync(this.DeviceId.Value));
                    this.Device = device.Result;
                    this.PreviousDevice = this.Device;
                    // Reset so the old camera's group is not left a second time and a camera must
                    // be picked for the new device; the old frame is cleared with it.
                    this.CameraNumber = 0;
                    this.CurrentFrame = null;

                    // A device counts as active only if it was seen within the last minute. At
                    // 12:00:00, a last connection at 11:58:30 is earlier than 11:59:00, so the
                    // not-active panel shows.
                    if (this.Device.LastConnectedLocal < DateTime.Now.AddMinutes(-1))
                    {
                        this.ShowNotActive = Visibility.Visible;
                        ShowImageLoading = Visibility.Hidden;
                        ShowSelectCamera = Visibility.Hidden;
                    }
                    else
                    {
                        this.ShowNotActive = Visibility.Hidden;
                        ShowImageLoading = Visibility.Hidden;
                        ShowSelectCamera = Visibility.Visible;
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading device");
                MessageDialogResult res = await clientFactory.ShowConnectionFailed("Retry");
                // Retries each time the user picks Retry.
                if (res == MessageDialogResult.Affirmative)
                {
                    await DeviceChangedInternal();
                }
            }
        }

        public async void DeviceChanged()
        {
            await DeviceChangedInternal();
        }

        /// <summary>
        /// The selected device is loaded first, then the device list, and only after both is the
        /// hub connection started.
        /// </summary>
        public async void Loaded()
        {
            await DeviceChangedInternal();
            await LoadDevices();
            // Loaded runs again each time the view is shown again; the connection starts once.
            if (connection.State == HubConnectionState.Disconnected)
            {
                await connection.StartAsync();
            }
        }

        private async Task LoadDevices()
        {
            try
            {
                // Follows the same retry-and-dialog pattern as DeviceChangedInternal; declining
                // the dialog leaves Devices as it was.
                var devices = await clientFactory.GetRetryPolicy().ExecuteAsync(() => clientFactory.Get().DevicesAllAsync());
                this.Devices = devices.Result.ToList();
                NotifyOfPropertyChange(() => Devices);
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading devices");
                MessageDialogResult res = await clientFactory.ShowConnectionFailed("Retry");
                if (res == MessageDialogResult.Affirmative)
                {
                    await LoadDevices();
                }
            }
        }
    }
}
