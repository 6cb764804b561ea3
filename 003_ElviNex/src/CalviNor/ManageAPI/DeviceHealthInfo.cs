using System;
using System.Collections.Generic;

namespace CalviNor.ManageAPI
{
    /// <summary>
    /// DeviceHealthInfo class for retrieving additional information about a device with the selected device serial from the ManageAPI
    /// </summary>
    public class DeviceHealthInfo
    {
        /// <summary>
        /// Represents the DeviceHealthStatus of the device with the selected serial number
        /// </summary>
        public DeviceHealthStatus HealthStatus { get; set; }
        /// <summary>
        /// Represents the number of HealthEvents in the LastNDaysNumberOfEvents amount of days for the device with the selected serial number
        /// </summary>
        public int NumberOfDeviceHealthEvents { get; set; }
        /// <summary>
        /// Represents the date/timestamp when the device's health status was last updated on the ManageAPI
        /// </summary>
        public DateTime LastDeviceHealthUpdate { get; set; }
        /// <summary>
        /// Represents the date/timestamp when the device with the selected serial number last checked in with the ManageAPI
        /// </summary>
        public DateTime LastDeviceCheckIn { get; set; }
        /// <summary>
        /// List of HealthEvents for the device with the selected serial number in the last LastNDaysNumberOfEvents days
        /// </summary>
        public List<DeviceHealthEvent> DeviceHealthEvents { get; set; }

    }
}
