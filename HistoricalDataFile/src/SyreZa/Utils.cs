namespace SyreZa
{
    using System;

    public static class Utils
    {
        public enum WindowsVersion
        {
            OTHER,
            WINDOWS_XP,
            WINDOWS_VISTA,
            WINDOWS_7
        }

        /// <summary>
        /// Folder the program was installed to (where its executable and data files are).
        /// </summary>
        public static string InstallDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }

        public static WindowsVersion GetWindowsVersion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return WindowsVersion.OTHER;
            if (os.Version.Major == 5 && os.Version.Minor >= 1)
                return WindowsVersion.WINDOWS_XP;
            if (os.Version.Major == 6 && os.Version.Minor == 0)
                return WindowsVersion.WINDOWS_VISTA;
            if (os.Version.Major == 6 && os.Version.Minor == 1)
                return WindowsVersion.WINDOWS_7;
            return WindowsVersion.OTHER;
        }
    }
}
