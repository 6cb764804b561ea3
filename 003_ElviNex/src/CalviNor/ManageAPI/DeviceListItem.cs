using ElviNex.DeviceTypeImage;
using System;
using System.Collections.Generic;
namespace CalviNor.ManageAPI {
    
    
    /// <summary>
    /// DeviceListItem class for exposing, manipulating, and converting device list item properties for UI
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.11.0 (Newtonsoft.Json v12.0.0.0)")]
    public class DeviceListItem {
        
        /// <summary>
        /// Represents the LastConnected property of DeviceListItem (DateTimeOffset?) formatted as a local time (DateTime?) for binding to UI field
        /// </summary>
        public DateTime? LastConnectedLocal
        {
            get
            {
                if (this.LastConnected.HasValue)
                    return TimeZoneInfo.ConvertTimeFromUtc(this.LastConnected.Value.UtcDateTime, TimeZoneInfo.Local);
                else
                    return null;    
            }
        }

        /// <summary>
        /// Represents the AlarmTransfer property of DeviceListItem (bool?) converted to string format for binding to UI field.  (Yes = bool == true),(No = bool == false/null)
        /// </summary>
        public string TransferAlarmVideos {
            get {
                return this.AlarmTransfer == true ? "Yes" : "No";
            }
        }
        
        /// <summary>
        /// Represents the selected device's image path which is determined by the device type and if it has an alarm transfer (bool) property
        /// </summary>
        public string ImagePath
        {
            get
            {
                return DeviceHelpers.GetImagePath(this.Serial);
            }
        }
        
        /// <summary>
        /// Represents the selected device's type/model which is determined by the device serial number for binding to the UI field
        /// </summary>
        public string DeviceType
        {
            get
            {
                DeviceType? deviceType = DeviceHelpers.DetermineFromSerialNumber(this.Serial);
                if (deviceType == ElviNex.DeviceTypeImage.DeviceType.DR200)
                {
                    return "DR-200 System";
                }
                else if (deviceType == ElviNex.DeviceTypeImage.DeviceType.PD1800)
                {
                    return "DVR-808 System";
                }
                else if (deviceType == ElviNex.DeviceTypeImage.DeviceType.PD1900)
                {
                    return "DVR-900 System";
                }
                return "";
            }
        }
        /// <summary>
        /// Represents the DeviceStatus type as a string for display based on the DeviceHealthStatus that was retrieved from the ManageAPI
        /// </summary>
        public string DeviceHealthStatusDisplayText
        {
            get
            {
                switch (this.DeviceHealthStatus)
                {
                    case ManageAPI.DeviceHealthStatus.NotSupported:
                        return "Not Supported";
                    case ManageAPI.DeviceHealthStatus.Unknown:
                        return "Unknown";
                    case ManageAPI.DeviceHealthStatus.Healthy:
                        return "OK";
                    case ManageAPI.DeviceHealthStatus.Error:
                        return $@"{this.HealthEventLogMessageCount} Event(s) in past 14 days";
                    case ManageAPI.DeviceHealthStatus.Warning:
                        return $"Inactive";
                }
                return "Unknown";
            }
        }
        /// <summary>
        /// Represents the device's activate/deactivate property which determines if data transfers will occur for this device on the destination from the source in UI
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return this.Status == DeviceStatus.Disabled;
            }
        }
        public bool ServerSupportsDeviceHealth { get; set; }
        /// <summary>
        /// Controls whether or not to display the "Device Details" button depending on if server supports device health and current device health status not not supported
        /// </summary>
        public bool ShowDeviceHealthButton
        {
            get
            {
                return this.ServerSupportsDeviceHealth && this.DeviceHealthStatus != DeviceHealthStatus.NotSupported;
            }
        }

        [Newtonsoft.Json.JsonProperty("id", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? Id { get; set; }

        [Newtonsoft.Json.JsonProperty("serial", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Serial { get; set; }

        [Newtonsoft.Json.JsonProperty("unitId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string UnitId { get; set; }

        /// <summary>
        /// Determines whether Alarms will be transferred. Supported on DR-200 and DVR-900 systems. null = no, true = yes
        /// </summary>
        [Newtonsoft.Json.JsonProperty("alarmTransfer", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public bool? AlarmTransfer { get; set; }

        /// <summary>
        /// DEPRECATED; will always return 0. Please see cameraList property instead.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cameras", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? Cameras { get; set; }

        [Newtonsoft.Json.JsonProperty("lastConnected", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? LastConnected { get; set; }

        [Newtonsoft.Json.JsonProperty("lastTransfer", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? LastTransfer { get; set; }

        [Newtonsoft.Json.JsonProperty("cameraList", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.Collections.Generic.ICollection<DeviceCameraModel> CameraList { get; set; }
        /// <summary>
        /// Represents the timezone string which is the id found in ManageAPI (IANA format/no offsets)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timezone", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Timezone { get; set; }
        /// <summary>
        /// Represents the DeviceStatus property of DeviceListItem to make determining if a device should be transfer (Online = Transfer video/data, Disable = Don't transfer data)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("status", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public DeviceStatus Status { get; set; }
        /// <summary>
        /// Represents the DeviceHealthStatus property of DeviceListItem to make determining if a device is healthy and operating properly (Healthy = OK status, Error = Not OK status)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceHealthStatus", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public DeviceHealthStatus DeviceHealthStatus { get; set; }

        public List<DeviceHealthEvent> DeviceHealthEvents { get; set; }
        public int HealthEventLogMessageCount { get; set; }

    }
}
