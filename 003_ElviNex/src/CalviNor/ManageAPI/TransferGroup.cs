using System;

namespace CalviNor.ManageAPI
{

    /// <summary>
    /// TransferGroup class for exposing and converting transfer group list properties for UI
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.11.0 (Newtonsoft.Json v12.0.0.0)")]
    public class TransferGroup
    {
        /// <summary>
        /// Represents the Date property of TransferGroup converted as local DateTime date for UI.
        /// </summary>
        public DateTime GroupDate
        {
            get
            {
                if (this.Date.Substring(6, 1) == "-")
                {
                    // yyMMdd-HH, e.g. 221105-00
                    var year = Int32.Parse("20" + this.Date.Substring(0, 2));
                    var month = Int32.Parse(this.Date.Substring(2, 2));
                    var day = Int32.Parse(this.Date.Substring(4, 2));
                    var hour = Int32.Parse(this.Date.Substring(7, 2));
                    return new DateTime(year, month, day, hour, 00, 00);
                }
                else
                {
                    // yyyyMMdd-HHmm, e.g. 20220305-0200
                    var year = Int32.Parse(this.Date.Substring(0, 4));
                    var month = Int32.Parse(this.Date.Substring(4, 2));
                    var day = Int32.Parse(this.Date.Substring(6, 2));
                    var hour = Int32.Parse(this.Date.Substring(9, 2));
                    return new DateTime(year, month, day, hour, 00, 00);
                }
            }
        }
        /// <summary>
        /// Represents the specific request id from the ManageAPI for tracking
        /// </summary>
        [Newtonsoft.Json.JsonProperty("requestId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string RequestId { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? DeviceId { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceSerial", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string DeviceSerial { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceUnitId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string DeviceUnitId { get; set; }
        /// <summary>
        /// Represents string date returned by ManageAPI which the UI has to take apart and convert into a valid display date/time [GroupDate]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("date", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Date { get; set; }
        /// <summary>
        /// Represents the group name which will display in UI
        /// </summary>
        [Newtonsoft.Json.JsonProperty("group", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Group { get; set; }
        /// <summary>
        /// Represents the number of transfer groups in this date range (video request [DateTimeOffset Start-Stop] for device [Serial]) if device was requested thru video request page
        /// </summary>
        [Newtonsoft.Json.JsonProperty("itemCount", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? ItemCount { get; set; }
    }
}
