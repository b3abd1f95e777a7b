using System;
using System.Globalization;
using System.Windows;
using HardwareAccess;

namespace NorlaTro
{
    /// <summary>
    /// Start: connects to the service, loads the DAT file and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Seconds to wait for the service at start.
        /// </summary>
        const int ConnectTimeout = 30;

        public static Hardware hardwareLayer;
        public static RegionInfo CurrentRegion = RegionInfo.CurrentRegion;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                hardwareLayer = Hardware.Create(Dispatcher, Hardware.ServicePort.PowerAssistantPort, ConnectTimeout);
            }
            catch (UnableToConnectException ex)
            {
                SyreZa.Logger.WriteException(ex);
                PAMessageBox.Show(null, NorlaTro.Properties.Resources.UNABLE_TO_CONNECT);
                Shutdown(-1);
                return;
            }

            try
            {
                DatFile.DatFileLoader.Load();
                DatFileAccess.IsValid(false);
            }
            catch (DatFile.XSDFileNotFoundException ex) { OnDatFileError(ErrorFlag.Bad_XSD_File, ex); }
            catch (DatFile.XSDFileInvalidException ex) { OnDatFileError(ErrorFlag.Bad_XSD_File, ex); }
            catch (DatFile.DATFileNotFoundException ex) { OnDatFileError(ErrorFlag.Bad_DAT_File, ex); }
            catch (DatFile.DATFileValidationFailedException ex) { OnDatFileError(ErrorFlag.Bad_DAT_File, ex); }

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        static void OnDatFileError(ErrorFlag flag, Exception ex)
        {
            SyreZa.Logger.WriteException(ex);
            hardwareLayer.SetErrorFlag(flag);
        }
    }
}
