// Stands in for the PMC power meter (the embedded controller's power measurement): its reading,
// sample rate, flags and calibration come from stubs/machine.ini (Pmc...).
using PAProgramAccess;

namespace GalviTix.Stubs
{
    public class PowerMeter
    {
        private readonly MachineSettings _settings;

        public PowerMeter(MachineSettings settings)
        {
            _settings = settings;
        }

        public long SampleRate
        {
            get { return (long)_settings.GetDouble("PmcSampleRate", 1000); }
        }

        public PMCCapabilities Capabilities
        {
            get { return new PMCCapabilities(_settings.GetBool("PmcPresent", false), SampleRate); }
        }

        public PMCCalibrationData Calibration
        {
            get
            {
                return new PMCCalibrationData(_settings.GetDouble("PmcGain", 1), _settings.GetDouble("PmcOffset", 0), _settings.GetBool("PmcCalibrated", false));
            }
        }

        public PMCData Read()
        {
            return new PMCData((uint)_settings.GetDouble("PmcRawMilliWatts", 0), 1, SampleRate, _settings.GetBool("PmcCalibrated", false),
                _settings.GetBool("PmcF10Disabled", false), _settings.GetBool("PmcTravelAdapterPlugged", false));
        }
    }
}
