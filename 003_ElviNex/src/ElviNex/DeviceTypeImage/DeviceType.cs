namespace ElviNex.DeviceTypeImage
{
    /// <summary>
    /// The recorder models that DeviceHelpers tells apart by serial number.
    /// </summary>
    public enum DeviceType
    {
        DR200,
        PD1800,
        PD1900,
        BC4,
        DR,
        Hybrid8chDVR,
        BCScout
    }
}
