// Stands in for the Windows XP power scheme API (SetActivePwrScheme in powrprof.dll), which
// cannot be had here: the request is only written to the log.
using SyreZa;

namespace HardwareAccess
{
    public static class Win32Api
    {
        public static bool SetActivePowerScheme(int powerSchemeIndex)
        {
            Logger.WriteInfo("SetActivePowerScheme(" + powerSchemeIndex + ") requested (stand-in, no OS power scheme here).");
            return true;
        }
    }
}
