/*
 * Builds a video request for one device from a chosen device, camera numbers, a start time, a
 * length in minutes and an optional notification email, then sends it through the transfer client.
 * Loaded first reloads the device named by DeviceId, if any, and then fetches the list of enabled
 * devices. DeviceChanged reloads the device and resets the start time, length and camera
 * selection. SelectedCameras, Device and the validation state together decide CanCreate, which
 * Caliburn.Micro uses to enable the Create action. A successful create or a Cancel publishes a
 * CloseCreateRequestEvent on the UI thread, and HTTP failures are logged before a
 * connection-failed prompt is shown.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using ElviNex.DeviceTypeImage;
using ElviNex.Services;
using ElviNex.Validation;
using CalviNor.ManageAPI;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace ElviNex.Controls.CreateRequest
{
    public class CreateRequestViewModel : ValidatedViewModel
    {
        public const string RequestLengthErrorMessage = "Length must be between 5 minutes and 720 minutes(12 hours).";
        public const string EmailErrorMessage = "Email is not valid.";
        private readonly TransferClientFactory clientFactory;
        private readonly IEventAggregator eventAggregator;
        private readonly ApplicationSettingsService settingsService;
        private readonly ServerInfoService serverInfoService;
        private string notificationEmail;
        private bool sendEmailNotification = false;

        /// <summary>
        /// Sets only the default length; the services, DisplayName and SelectedCameras are left
        /// unset by this constructor.
        /// </summary>
        public CreateRequestViewModel() : base()
        {
            RequestLength = 5;
        }

        public CreateRequestViewModel(ApplicationSettingsService settingsService,
                    TransferClientFactory clientFactory,
                    IEventAggregator eventAggregator,
                    ServerInfoService serverInfoService) : base()
        {
            DisplayName = "Create a Video Request";
            NotifyOfPropertyChange(() => DisplayName);

            this.clientFactory = clientFactory;
            this.eventAggregator = eventAggregator;
            this.settingsService = settingsService;
            this.serverInfoService = serverInfoService;
            // The saved settings seed the email address and the notify flag, so the form opens
            // with the user's last choices.
            var settings = settingsService.GetSettings();
            NotificationEmail = settings.NotificationEmail;
            SendEmailNotification = settings.SendNotificationEmail;
            SelectedCameras = new List<int>();
            RequestLength = 5;
        }

        /// <summary>
        /// The camera picker is hidden for BC4 devices because DeviceChangedInternal picks camera 1
        /// for them automatically.
        /// </summary>
        public bool ShowSelectCameras
        {
            get
            {
                return Device != null && !IsBodyCam4;
            }
        }

        /// <summary>
        /// The operating system account name, sent as the Requestor of each request.
        /// </summary>
        public static string CurrentUser
        {
            get
            {
                return Environment.UserName;
            }
        }

        /// <summary>
        /// The address is checked only while SendEmailNotification is true, so an empty or bad
        /// address does not block a request that sends no email.
        /// </summary>
        [EmailAddressIf("SendEmailNotification", true, ErrorMessage = EmailErrorMessage)]
        public string NotificationEmail
        {
            get
            {
                return notificationEmail;
            }
            set
            {
                notificationEmail = value;
                NotifyOfPropertyChange(() => NotificationEmail);
                NotifyOfPropertyChange(() => CanCreate);
            }
        }

        public bool SendEmailNotification
        {
            get
            {
                return sendEmailNotification;
            }
            set
            {
                sendEmailNotification = value;
                NotifyOfPropertyChange(() => SendEmailNotification);
                // NotificationEmail is raised again so that its conditional email check runs again
                // when the flag flips.
                NotifyOfPropertyChange(() => NotificationEmail);
                NotifyOfPropertyChange(() => CanCreate);
            }
        }

        public List<DeviceListItem> Devices { set; get; }

        public List<int> SelectedCameras { set; get; }

        private DateTime? from;
        public DateTime? From
        {
            get
            {
                return from;
            }
            set
            {
                from = value;
                NotifyOfPropertyChange(() => From);
            }
        }

        private int? requestLength;
        /// <summary>
        /// Length is required and must be 5 to 720 minutes; 4 or 721 fails, and so does an empty
        /// value.
        /// </summary>
        [Range(5, 720, ErrorMessage = RequestLengthErrorMessage)]
        [Required(ErrorMessage = RequestLengthErrorMessage)]
        public int? RequestLength
        {
            get
            {
                return requestLength;
            }
            set
            {
                requestLength = value;
                NotifyOfPropertyChange(() => RequestLength);
                NotifyOfPropertyChange(() => CanCreate);
            }
        }


        private DeviceListItem _device;
        public DeviceListItem Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                this.NotifyOfPropertyChange("Device");
            }
        }

        public bool CanCreate
        {
            get
            {
                // Needs a device, at least one camera and every validation rule passing.
                return Device != null && SelectedCameras.Count > 0 && IsValid;
            }
        }

        public int? DeviceId { get; set; }

        /// <summary>
        /// Keeps SelectedCameras in step with the list's multi-select by camera number; selecting
        /// cameras 2 and 3 and then deselecting 2 leaves [3].
        /// </summary>
        public void CameraSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            args.AddedItems.Cast<DeviceCameraModel>().ToList().ForEach(i => SelectedCameras.Add(i.CameraNumber.Value));
            args.RemovedItems.Cast<DeviceCameraModel>().ToList().ForEach(i => SelectedCameras.Remove(i.CameraNumber.Value));
            NotifyOfPropertyChange(() => CanCreate);
        }

        private bool IsBodyCam4
        {
            get
            {
                // The device type is worked out from the serial number alone.
                return Device != null && DeviceHelpers.DetermineFromSerialNumber(Device.Serial) == DeviceType.BC4;
            }
        }

        private async Task DeviceChangedInternal()
        {

            try
            {
                if (DeviceId != null)
                {
                    var retryPolicy = clientFactory.GetRetryPolicy();
                    // The fetch runs under the factory's retry policy, and Result holds the device
                    // returned by the call.
                    Device = (await retryPolicy.ExecuteAsync(() => clientFactory.Get().DevicesAsync(DeviceId.Value))).Result;
                }
                // The device is loaded first so that SetInitialDates can read its LastConnected
                // time; the camera list is then replaced, dropping any earlier picks.
                SetInitialDates();
                SelectedCameras = new List<int>();
                if (IsBodyCam4) SelectedCameras.Add(1);
                // Both notices are raised because the device and camera list both changed.
                NotifyOfPropertyChange(() => ShowSelectCameras);
                NotifyOfPropertyChange(() => CanCreate);
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading device");
                // The whole load is retried by calling itself when the user picks Retry in the
                // connection-failed prompt; closing the prompt ends it.
                if (await clientFactory.ShowConnectionFailed("Retry") == MessageDialogResult.Affirmative)
                {
                    await DeviceChangedInternal();
                }
            }
        }

        public async void DeviceChanged()
        {
            await DeviceChangedInternal();
        }

        private void SetInitialDates()
        {
            // For example, a LastConnected time of 14:00 UTC with a UTC+1 local zone gives 13:55
            // UTC, shown as 14:55 local.
            if (Device?.LastConnected != null)
            {
                // Starts the window 5 minutes before the device last connected, in local time, so
                // the default clip covers the lead-up to that connection. LastConnected is
                // converted from its UTC time.
                From = TimeZoneInfo.ConvertTimeFromUtc(Device.LastConnected.Value.AddMinutes(-5).UtcDateTime, TimeZoneInfo.Local);
            }
            else
            {
                // With no last connection known, the window starts 10 minutes before the current
                // local time.
                From = DateTime.Now.AddMinutes(-10);
            }
            // Every device change resets the length to the 5-minute minimum.
            RequestLength = 5;
        }


        public async void Loaded()
        {
            // The device is loaded before the list, so the device's details and the reset dates
            // are in place before the list arrives.
            await DeviceChangedInternal();
            await LoadDevices();
        }

        private async Task LoadDevices()
        {
            try
            {
                var retryPolicy = clientFactory.GetRetryPolicy();
                var result = await retryPolicy.ExecuteAsync(() => clientFactory.Get().DevicesAllAsync());
                // Only devices whose status is Enabled are offered.
                Devices = result.Result.Where(d => d.Status == DeviceStatus.Enabled).ToList();
                NotifyOfPropertyChange(() => Devices);
                // Device is raised again so that bindings on it are read again once Devices has
                // been replaced.
                NotifyOfPropertyChange(() => Device);
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error loading devices");
                // Retry loads the device list again.
                if (await clientFactory.ShowConnectionFailed("Retry") == MessageDialogResult.Affirmative)
                {
                    await LoadDevices();
                }
            }
        }

        /// <summary>
        /// The stop time is the start plus the length; a From of 09:00 with a length of 30 gives
        /// 09:30. From, RequestLength and Device must be set, which CanCreate makes sure of for the
        /// bound button.
        /// </summary>
        public async void Create()
        {
            try
            {
                var request = new CreateRequestModel
                {
                    Cameras = SelectedCameras,
                    DesiredStart = From.Value,
                    DesiredStop = From.Value.AddMinutes(RequestLength.Value),
                    DeviceId = Device.Id.Value,
                    Requestor = CurrentUser,
                    SendEmailTo = SendEmailNotification ? NotificationEmail: null
                };
                var ret = await clientFactory.Get().VideoRequestAsync(request);
                // Only a 200 with a body closes the form; any other answer leaves it open with
                // nothing shown.
                if (ret.StatusCode == 200 && ret.Result != null)
                {
                    await eventAggregator.PublishOnUIThreadAsync(new CloseCreateRequestEvent { CreatedRequest = ret.Result, DeviceId = Device.Id.Value });
                    if(SendEmailNotification)
                    {
                        // The address is stored only after a successful request, so a failed
                        // create keeps the previously saved one.
                        settingsService.SetNotificationEmail(NotificationEmail);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Log.Error(ex, "Error saving.");
                // Unlike the load methods, a failed create offers no retry; the user must press
                // Create again.
                await clientFactory.ShowConnectionFailed("OK");
            }
        }

        public async void Cancel()
        {
            // The event carries no created request or device id, so listeners can tell a cancel
            // from a create.
            await eventAggregator.PublishOnUIThreadAsync(new CloseCreateRequestEvent { });
        }

        public bool TransferEmailSupported
        {
            get
            {
                // With no server info service, email is treated as supported.
                if (serverInfoService == null) return true;
                return serverInfoService.TransferEmailSupported;
            }
        }
    }
}
