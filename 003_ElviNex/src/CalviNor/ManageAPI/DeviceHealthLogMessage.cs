/*
 * Holds one log line with its time, kept both raw and parsed, and tied to a health event through
 * DeviceHealthEventId.
 */
using System;

namespace CalviNor.ManageAPI
{
    public class DeviceHealthLogMessage
    {
        public int Id { get; set; }

        public int DeviceHealthEventId { get; set; }

        public DateTime MessageDateTime { get; set; }

        public string ParsedLogMessage { get; set; }

        public string RawLogMessage { get; set; }
    }
}
