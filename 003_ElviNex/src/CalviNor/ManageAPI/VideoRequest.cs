using System;

namespace CalviNor.ManageAPI
{

    /// <summary>
    /// VideoRequest class for exposing, manipulating, and converting video request properties for UI
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.11.0 (Newtonsoft.Json v12.0.0.0)")]
    public class VideoRequest
    {

        /// <summary>
        /// Represents the DesiredStart property (DateTimeOffset?) formatted as a local time (DateTime) in the format for use in video requests
        /// </summary>
        public string DateRange
        {
            get
            {
                DateTime? dateStart = this.DesiredStart.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(this.DesiredStart.Value.UtcDateTime, TimeZoneInfo.Local) : null;
                DateTime? dateStop = this.DesiredStop.HasValue ? TimeZoneInfo.ConvertTimeFromUtc(this.DesiredStop.Value.UtcDateTime, TimeZoneInfo.Local) : null;

                return FormatStart(dateStart) + " - " + FormatEnd(dateStart, dateStop);
            }
        }

        /// <summary>
        /// Represents the Completed property (bool) of VideoRequest converted to a friendlier complete or pending display for UI
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return this.Completed != null;
            }
        }

        /// <summary>
        /// Represents the list of cameras displayed for binding to UI field.  (none / empty, single camera name or comma separated delimited names if multiple cameras)
        /// </summary>
        public string CamerasDisplay
        {
            get
            {
                return this.Cameras?.Replace(",", ", ") ?? "";
            }        
        }

        /// <summary>
        /// Represents the local date/time of the Created property of VideoRequest for display in UI
        /// </summary>
        public DateTime CreatedLocal {
            get 
            {
                return TimeZoneInfo.ConvertTimeFromUtc(this.Created.Value.UtcDateTime, TimeZoneInfo.Local);
            }
        }
        /// <summary>
        /// Represents the local date/time of the Completed property of VideoRequest if marked as completed converted to friendly format for display in UI
        /// </summary>
        public string CompletedLocal
        {
            get
            {
                if (this.Completed == null)
                    return "Pending";
                else
                    return "Completed - " + TimeZoneInfo.ConvertTimeFromUtc(this.Completed.Value.UtcDateTime, TimeZoneInfo.Local).ToString("g");
            }
        }

        /// <summary>
        /// Helper function for converting the video request start time to display format for the DateRange property.
        /// </summary>
        /// <param name="offset">The offset time (DateTimeOffset?) to format.</param>
        /// <returns>A string representing the formatted start or empty property if start is null.</returns>
        private string FormatStart(System.Nullable<System.DateTimeOffset> offset)
        {
            if (!offset.HasValue)
                return "";
            return offset.Value.ToString("g");
        }

        /// <summary>
        /// Helper function for converting the video request start and end time to display format for the DateRange property.
        /// </summary>
        /// <param name="start">The start time (DateTimeOffset?) for formatting.</param>
        /// <param name="end">The end time (DateTimeOffset?) for formatting.</param>
        /// <returns>A string representing the formatted start or empty property if end is null.</returns>
        private string FormatEnd(System.Nullable<System.DateTimeOffset> start, System.Nullable<System.DateTimeOffset> end)
        {
            if (!end.HasValue)
                return "";
            else if (!start.HasValue)
                return end.Value.ToString("g");
            else if (start.Value.Date == end.Value.Date)
                return end.Value.ToString("hh:mm tt");
            else
                return end.Value.ToString("g");
        }

        /// <summary>
        /// Represents the SendEmailTo property of VideoRequest except displays none if property is null
        /// </summary>
        public string SendEmailToDisplay
        {
            get
            {
                return SendEmailTo ?? "None";
            }
        }
        /// <summary>
        /// Represents the Requestor property of VideoRequest except displays unknown if property is null
        /// </summary>
        public string RequestorDisplay
        {
            get
            {
                return Requestor ?? "Unknown";
            }
        }

        /// <summary>
        /// Represents the Id property of VideoRequest. This is the id/GUID created by the ManageAPI when the video request is first created.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("id", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Id { get; set; }
        /// <summary>
        /// Represents the Created property of VideoRequest. This is the date/timestamp when the video request was created (DesiredStart, DesiredEnd, Cameras, or group info cannot be changed)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("created", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? Created { get; set; }
        /// <summary>
        /// Represents the video request's DesiredStart property. This is the desired start time of the video that will be transferred (if before available recordings) the closest start time before this one will be used.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("desiredStart", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? DesiredStart { get; set; }
        /// <summary>
        /// Represents the video request's DesiredStop property. This is the desired stop time of the video that will be transferred (if after available recordings) the closest stop time before this one will be used.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("desiredStop", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? DesiredStop { get; set; }
        /// <summary>
        /// Represents the comma delimited list of camera names that should be transferred for this video request.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cameras", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Cameras { get; set; }
        /// <summary>
        /// Represents the Completed property which is the date/timestamp of when the video request was completed (null while the request is pending).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("completed", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public System.DateTimeOffset? Completed { get; set; }

        /// <summary>
        /// Represents the DeviceId property. This is not really needed and comes down in the manageRequestList by default.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? DeviceId { get; set; }
        /// <summary>
        /// Represents the Transfers property which is deprecated and will not be mapped to anything in the UI.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("transfers", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public int? Transfers { get; set; }
        /// <summary>
        /// Represents the Serial property which is deprecated and will not be mapped to anything in the UI.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceSerial", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string DeviceSerial { get; set; }
        /// <summary>
        /// Represents the UnitId property which is deprecated and will not be mapped to anything in the UI.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("deviceUnitId", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string DeviceUnitId { get; set; }
        /// <summary>
        /// Represents the Requestor property which is the name of the person that requested a particular video request. This is optional on client and can be set/modified in the web portal for ManageAPI.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("requestor", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string Requestor { get; set; }
        /// <summary>
        /// Represents the SendEmailTo property which is the email address where the ManageAPI should send an email when the video request is ready. This can also be set/modified in the ManageAPI web portal.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sendEmailTo", Required=Newtonsoft.Json.Required.AllowNull, NullValueHandling=Newtonsoft.Json.NullValueHandling.Include)]
        public string SendEmailTo { get; set; }
    }
}
