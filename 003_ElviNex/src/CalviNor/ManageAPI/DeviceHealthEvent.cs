/*
 * Holds one health event reported for a device: its code and text, when it started and was
 * transmitted, whether it has cleared, and the log messages attached to it.
 */
using Newtonsoft.Json;
using CalviNor.ManageAPI;
using System;
using System.Collections.Generic;

namespace CalviNor.ManageAPI
{
    public class DeviceHealthEvent
    {
        public int Id { get; set; }

        public int DeviceId { get; set; }

        public DateTime EventTransmittedDateTime { get; set; }

        public DateTime EventStartDateTime { get; set; }

        public Code EventCode { get; set; }

        public string Event { get; set; }

        public bool IsCleared { get; set; }

        public List<DeviceHealthLogMessage> HealthLogMessages { get; set; }
    }
}
