namespace PAProgramAccess
{
    /// <summary>
    /// On/off status of a radio device. HardwareAccess uses ON/OFF, HistoricalDataWriter DeviceOn;
    /// DeviceOn is the same value as ON.
    /// </summary>
    [System.Serializable()]
    public enum DeviceStatus
    {
        OFF = 0,
        ON = 1,
        DeviceOn = ON
    }
}
