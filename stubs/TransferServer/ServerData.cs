namespace TransferServer;

/// <summary>
/// The data file, read once at start (camelCase JSON; unknown fields such as "_about" are
/// skipped). Changes made while running (new requests, auto-registered keys) stay in memory.
/// </summary>
public class ServerData
{
    public string ServerVersion { get; set; }
    public string StoragePath { get; set; }
    public List<string> ApiKeys { get; set; } = new();
    public bool AutoRegistration { get; set; }
    public List<Device> Devices { get; set; } = new();
    public List<VideoRequest> VideoRequests { get; set; } = new();
    public List<TransferGroup> TransferGroups { get; set; } = new();
}

public class Device
{
    public int Id { get; set; }
    public string Serial { get; set; }
    public string UnitId { get; set; }
    public bool? AlarmTransfer { get; set; }
    public DateTimeOffset? LastConnected { get; set; }
    public DateTimeOffset? LastTransfer { get; set; }
    public string Timezone { get; set; }
    /// <summary>Enabled or Disabled.</summary>
    public string Status { get; set; } = "Enabled";
    /// <summary>NotSupported, Unknown, Healthy, Error or Warning.</summary>
    public string DeviceHealthStatus { get; set; } = "NotSupported";
    public List<Camera> CameraList { get; set; } = new();
    public List<HealthEvent> DeviceHealthEvents { get; set; } = new();
}

public class Camera
{
    public long? Id { get; set; }
    public int? CameraNumber { get; set; }
    public string CameraName { get; set; }
    /// <summary>Base64 picture; the live stream of this camera sends it as every frame.</summary>
    public string Image { get; set; }
}

public class HealthEvent
{
    public int Id { get; set; }
    public DateTime EventTransmittedDateTime { get; set; }
    public DateTime EventStartDateTime { get; set; }
    /// <summary>CAMERA_LOST, CAMERA_RECOVERED, DISK_LOST, DISK_RECOVERED, GPS_FAILURE or POWER_LOST.</summary>
    public string EventCode { get; set; }
    public string Event { get; set; }
    public bool IsCleared { get; set; }
    public List<HealthLogMessage> HealthLogMessages { get; set; } = new();
}

public class HealthLogMessage
{
    public int Id { get; set; }
    public DateTime MessageDateTime { get; set; }
    public string ParsedLogMessage { get; set; }
    public string RawLogMessage { get; set; }
}

public class VideoRequest
{
    public string Id { get; set; }
    public DateTimeOffset? Created { get; set; }
    public DateTimeOffset? DesiredStart { get; set; }
    public DateTimeOffset? DesiredStop { get; set; }
    /// <summary>Camera names, comma-separated.</summary>
    public string Cameras { get; set; }
    /// <summary>Null while the request is pending.</summary>
    public DateTimeOffset? Completed { get; set; }
    public int? DeviceId { get; set; }
    public string Requestor { get; set; }
    public string SendEmailTo { get; set; }
}

/// <summary>
/// Files transferred together: one recording hour of a device ("Alarm", "StopArm", ...) or, with
/// RequestId set, the answer to a video request.
/// </summary>
public class TransferGroup
{
    public string RequestId { get; set; }
    public int? DeviceId { get; set; }
    /// <summary>yyyyMMdd-HHmm or yyMMdd-HH.</summary>
    public string Date { get; set; }
    public string Group { get; set; }
    public List<TransferItem> Items { get; set; } = new();
}

public class TransferItem
{
    public int? Id { get; set; }
    public DateTimeOffset? Completed { get; set; }
    public double? TransferTimeSeconds { get; set; }
    public string Filename { get; set; }
    public long? ContentLength { get; set; }
    public int? StorageLocationId { get; set; }
    public string StorageLocationPath { get; set; }
}

/// <summary>The body of POST api/videorequest.</summary>
public class CreateRequestBody
{
    public int DeviceId { get; set; }
    public DateTimeOffset DesiredStart { get; set; }
    public DateTimeOffset DesiredStop { get; set; }
    public string Requestor { get; set; }
    public string SendEmailTo { get; set; }
    public List<int> Cameras { get; set; } = new();
}
