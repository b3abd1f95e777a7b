namespace PAProgramAccess
{
    /// <summary>
    /// Kind of a radio device (RadioHardware.Type).
    /// </summary>
    [System.Serializable()]
    public enum RadioType
    {
        Unknown = 0,
        Wlan,
        Bluetooth,
        Wwan
    }
}
