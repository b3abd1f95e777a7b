namespace DatFile {
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    ///     Loads the DAT file installed next to the program, after validating it against its XSD.
    /// </summary>
    public static class DatFileLoader {
        public const string DatFileName = "PowerAssistant.dat";
        public const string XsdFileName = "PowerAssistant.xsd";

        /// <summary>
        ///     The loaded DAT file; null when none is loaded.
        /// </summary>
        public static PowerAssistantData DatFile { get; private set; }

        /// <summary>
        ///     Loads the DAT file from the install folder.
        /// </summary>
        public static void Load()
        {
            Load(Path.Combine(SyreZa.Utils.InstallDir, DatFileName));
        }

        /// <summary>
        ///     Validates the given DAT file against the installed XSD and deserializes it. On any
        ///     failure the exception (e.g. DATFileValidationFailedException) is thrown and DatFile
        ///     stays null.
        /// </summary>
        public static void Load(string datFileName)
        {
            DatFile = null;
            new XMLValidator().validate(datFileName, Path.Combine(SyreZa.Utils.InstallDir, XsdFileName));
            using (FileStream stream = File.OpenRead(datFileName)) {
                DatFile = (PowerAssistantData)new XmlSerializer(typeof(PowerAssistantData)).Deserialize(stream);
            }
        }

        /// <summary>
        ///     True when both hold the same elements, in any order; null counts as empty.
        /// </summary>
        public static bool SameElements<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            return new HashSet<T>(first ?? Enumerable.Empty<T>()).SetEquals(second ?? Enumerable.Empty<T>());
        }
    }
} // namespace DatFile
