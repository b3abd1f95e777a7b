/*
 * Declares shared codes for error conditions and power source kinds, plus delegate signatures for
 * telling listeners about radio device list updates and error flag changes.
 */
using System.Collections.Generic;

namespace HardwareAccess
{
    public enum ErrorFlag 
    {
        SystemID_Missing_From_DAT = 0,
        Device_Missing_From_DAT = 1,
        Bad_XSD_File = 2,
        Bad_DAT_File = 3,
        Unknown_Power_Plan = 4,
        ALS_Is_Enabled = 5,
        PMC_Calibrating = 6,
        Travel_Adapter_Plugged = 7,
        PMC_Data_Overflow = 8,
        PMC_F10_Disabled = 9,
        Prediction_Mode = 10
    }

    public enum SystemPowerSourceType
    {
        PowerSourceAC = 0,
        /// <summary>
        /// Unassigned members count up from AC, so DC is 1, NoBattery 2 and Unknown 3.
        /// </summary>
        PowerSourceDC,
        PowerSourceNoBattery,
        PowerSourceUnknown
    }

    public delegate void UpdateAllRadioDevicesEvent(List<PAProgramAccess.RadioHardware> radioDeviceList);

    public delegate void UpdateErrorFlagEvent();

}
