using System.Collections.Generic;
using System.IO;
using System.Text;

namespace HistoricalDataFile {
    /// <summary>
    /// The names of the devices, in the order they were first seen. A device's row in this file is
    /// the DeviceRowId that its device states refer to.
    /// </summary>
    internal class DeviceTableFileManager : HDFileManager {
        #region Constructors
        public DeviceTableFileManager(string path) {
            folder = path;
        }
        public DeviceTableFileManager() {
        }
        #endregion

        #region Abstract members implementation
        protected override string FileName { get { return "DeviceTable.his"; } }
        protected override string Signature { get { return "HPHDDEVT"; } }
        /// <summary>
        /// The device name in UTF-8, padded with zero bytes.
        /// </summary>
        protected override ulong RecordSize { get { return 256; } }
        #endregion

        #region Public methods
        public void WriteToFile(string device) {
            byte[] record = new byte[RecordSize];
            byte[] name = Encoding.UTF8.GetBytes(device);
            System.Array.Copy(name, record, System.Math.Min(name.Length, record.Length));
            AppendBW.Write(record);
            AppendBW.Flush();
        }

        public List<string> ReadFromFile() {
            List<string> devices = new List<string>();
            if (!File.Exists(FilePath))
                return devices;
            using (FileStream fs = OpenForRead()) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    ulong recordCount = GetRecordCount(fs, HeaderSize, RecordSize);
                    SeekRecord(fs, 0);
                    for (ulong i = 0; i < recordCount; i++)
                        devices.Add(Encoding.UTF8.GetString(br.ReadBytes((int)RecordSize)).TrimEnd('\0'));
                }
            }
            return devices;
        }
        #endregion
    }
}
