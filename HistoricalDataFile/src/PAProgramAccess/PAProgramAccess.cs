/*
 * Describes radio hardware devices and calibration gain and offset values, plus an equality
 * comparer that treats two RadioHardware objects as one device when their DeviceId strings match.
 * Values are set through constructors, and afterwards only RadioStatus and FriendlyName can
 * change.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace PAProgramAccess
{
    [System.Serializable()]
    public class RadioHardware
    {
        public RadioHardware(bool powered, DeviceStatus deviceStatus, RadioType radioType, string deviceId, byte powerSource, bool logicalDevice, string friendlyName)
        {
            Powered = powered;
            Type = radioType;
            DeviceId = deviceId;
            PowerSource = powerSource;
            RadioStatus = deviceStatus;
            IsLogicalDevice = logicalDevice;
            FriendlyName = friendlyName;
        }
        /// <summary>
        /// Copy constructor that takes each property from rh, so the copy's status or name can
        /// later be reassigned without changing rh.
        /// </summary>
        public RadioHardware(RadioHardware rh)
        {
            Powered = rh.Powered;
            Type = rh.Type;
            DeviceId = rh.DeviceId;
            PowerSource = rh.PowerSource;
            RadioStatus = rh.RadioStatus;
            IsLogicalDevice = rh.IsLogicalDevice;
            FriendlyName = rh.FriendlyName;
        }
        public bool Powered { get; private set; }
        public DeviceStatus RadioStatus { get; set; }
        public RadioType Type { get; private set; }
        public string DeviceId { get; private set; }
        public byte PowerSource { get; private set; }
        public bool IsLogicalDevice { get; private set; }
        public string FriendlyName { get; set;}
    }

    [System.Serializable()]
    public class PMCCalibrationData
    {
        public PMCCalibrationData(double gain, double offset, bool isCalibrated)
        {
            Gain = gain;
            Offset = offset;
            IsCalibrated = isCalibrated; 
        }

        public double Gain { get; private set; }
        public double Offset { get; private set; }
        public bool IsCalibrated { get; private set; }
    }

    public class RadioHardwareByDeviceIDComparer : IEqualityComparer<RadioHardware>
    {
        public bool Equals(RadioHardware x, RadioHardware y)
        {
            // Only DeviceId is compared, so devices that differ in status, name or power still
            // count as equal.
            return x.DeviceId == y.DeviceId;
        }

        public int GetHashCode(RadioHardware x)
        {
            // A constant meets the rule that equal objects must hash equally, whatever their
            // DeviceId.
            return 0;
        } 
    }
}
