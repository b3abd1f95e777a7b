using System;
using System.IO;
using System.Text;

namespace HistoricalDataFile {
    /// <summary>
    /// Base of the table file managers. Each table is one file in the historical data folder: an
    /// ASCII signature as its header, then records of a fixed size.
    /// </summary>
    internal abstract class HDFileManager {
        protected string folder = HistoricalDataAccess.DefaultFolder;
        private FileStream appendFS;
        private BinaryWriter appendBW;

        #region Abstract members
        protected abstract string FileName { get; }
        protected abstract string Signature { get; }
        protected abstract ulong RecordSize { get; }
        #endregion

        #region Properties
        protected uint HeaderSize { get { return (uint)Signature.Length; } }
        // The folder already ends with its separator, as the test paths are built the same way.
        public string FilePath { get { return folder + FileName; } }
        protected FileStream AppendFS { get { return appendFS; } }
        protected BinaryWriter AppendBW { get { return appendBW; } }
        /// <summary>
        /// Number of whole records in the file opened for append.
        /// </summary>
        public ulong RecordCount { get { return ((ulong)appendFS.Length - HeaderSize) / RecordSize; } }
        #endregion

        #region Public methods
        /// <summary>
        /// Opens the file for writing at its end, creating it with its header when it is missing.
        /// A file whose header is not this table's signature is refused; a torn last record is cut.
        /// </summary>
        public virtual void OpenForAppend() {
            string directory = Path.GetDirectoryName(FilePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            FileStream fs = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try {
                CheckHeader(fs);
                fs.SetLength(fs.Length - (long)(((ulong)fs.Length - HeaderSize) % RecordSize));
            }
            catch {
                fs.Close();
                throw;
            }
            fs.Seek(0, SeekOrigin.End);
            appendFS = fs;
            appendBW = new BinaryWriter(fs);
        }

        public void CloseForAppend() {
            if (appendBW != null)
                appendBW.Close();
            if (appendFS != null)
                appendFS.Close();
            appendBW = null;
            appendFS = null;
        }

        public void DeleteFile() {
            CloseForAppend();
            if (File.Exists(FilePath))
                File.Delete(FilePath);
        }

        /// <summary>
        /// Keeps the first records of the file opened for append and drops the rest.
        /// </summary>
        public void Truncate(ulong recordCount) {
            AppendBW.Flush();
            AppendFS.SetLength((long)(HeaderSize + recordCount * RecordSize));
            AppendFS.Seek(0, SeekOrigin.End);
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Opens another stream on the file, so it can be read while it is appended to.
        /// </summary>
        protected FileStream OpenForRead() {
            return new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        protected static ulong GetRecordCount(FileStream fs, uint headerSize, ulong recordSize) {
            return (ulong)fs.Length < headerSize ? 0 : ((ulong)fs.Length - headerSize) / recordSize;
        }

        protected void SeekRecord(Stream stream, ulong index) {
            stream.Seek((long)(HeaderSize + index * RecordSize), SeekOrigin.Begin);
        }
        #endregion

        private void CheckHeader(FileStream fs) {
            byte[] signature = Encoding.ASCII.GetBytes(Signature);
            byte[] header = new byte[signature.Length];
            int read = fs.Read(header, 0, header.Length);
            for (int i = 0; i < read; i++) {
                if (header[i] != signature[i])
                    throw new HDFileSignatureException(FilePath);
            }
            if (read < signature.Length) {
                // A new file, or one whose header was cut short while it was written.
                fs.SetLength(0);
                fs.Write(signature, 0, signature.Length);
                fs.Flush();
            }
        }
    }

    /// <summary>
    /// A historical data file whose header can not be used.
    /// </summary>
    public class HDFileHeaderException : Exception {
        public HDFileHeaderException(string message) : base(message) {
        }
    }

    /// <summary>
    /// A historical data file that does not start with its table's signature.
    /// </summary>
    public class HDFileSignatureException : HDFileHeaderException {
        public HDFileSignatureException(string filePath) : base("Wrong signature in " + filePath) {
        }
    }
}
