namespace DatFile {
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    ///     XSD File Not Found Exception. Thrown by the XMLValidator if a XSD is not found.
    /// </summary>
    public class XSDFileNotFoundException : Exception {
        public XSDFileNotFoundException(string message) : base(message) {}
    }
    /// <summary>
    ///     XSD File Invalid Exception. Thrown by the XMLValidator if a XSD cannot be read.
    /// </summary>
    public class XSDFileInvalidException : Exception {
        public XSDFileInvalidException(string message) : base(message) {}
    }
    /// <summary>
    ///     DAT File Not Found Exception. Thrown by the XMLValidator if a DAT file is not found.
    /// </summary>
    public class DATFileNotFoundException : Exception {
        public DATFileNotFoundException(string message) : base(message) {}
    }
    /// <summary>
    ///     DAT File Validation Failed Exception. Thrown by the XMLValidator if a DAT file fails validation.
    /// </summary>
    public class DATFileValidationFailedException : Exception {
        public DATFileValidationFailedException(string message) : base(message) {}
    }

    /// <summary>
    ///     XML Validator class. Validates the XML data in a .dat file against a XSD.
    /// </summary>
    public class XMLValidator {
        /// <summary>
        /// Shared by both handlers and cleared at the start of each validate call, so one instance
        /// must not validate two files at once.
        /// </summary>
        string errors = "";

        /// <summary>
        ///     Validation event handler
        /// </summary>
        /// <param name="sender">Sender object. Not used in this method</param>
        /// <param name="args">Event arguments. Used to get the errors and append them to the error list.</param>
        void ValidationHandler(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Collects every warning and error instead of stopping at the first, so all problems
            // are reported together with their line and column.
            errors += String.Format("(Ln {0}, Col {1}) {2}\r\n",
                args.Exception.LineNumber, args.Exception.LinePosition, args.Message);
        }

        /// <summary>
        ///     Loads the XSD file into an XML schema object
        /// </summary>
        /// <param name="xsdFileName">Name of the XML schema to load</param>
        /// <returns>Returns an XML schema that can be used in an XML validator</returns>
        XmlSchema LoadSchema(string xsdFileName)
        {
            try {
                using (XmlTextReader tr = new XmlTextReader(xsdFileName)) {
                    // DTDs are refused, so a schema file that declares one fails with XmlException
                    // and becomes XSDFileInvalidException.
                    tr.DtdProcessing = DtdProcessing.Prohibit;
                    // Schema problems reported through the handler go into errors and surface only
                    // after the data file has been read.
                    return XmlSchema.Read(tr, new System.Xml.Schema.ValidationEventHandler(ValidationHandler));
                }
            } catch (FileNotFoundException e) {
                throw new XSDFileNotFoundException(e.Message);
            } catch (XmlException e) {
                throw new XSDFileInvalidException(e.Message);
            }
        }

        /// <summary>
        ///     Builds the set of XML Reader Settings with schema to use for validation
        /// </summary>
        /// <param name="schema">Schema to be validated against</param>
        /// <returns>XML Reader Settings to be used for validation</returns>
        XmlReaderSettings GetReaderSettings(XmlSchema schema)
        {
            XmlReaderSettings settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema
            };
            // The same handler is registered here so that validation issues are collected rather
            // than thrown.
            settings.Schemas.Add(schema);
            settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationHandler);

            return settings;
        }
        
        /// <summary>
        ///     Validates the given DAT file against the given XSD
        /// </summary>
        /// <param name="datFileName">Name of the DAT file to validate</param>
        /// <param name="xsdFileName">Name of the XSD file to validate the DAT file against</param>
        public void validate(string datFileName, string xsdFileName)
        {
            // Clears messages left over from an earlier call.
            errors = "";

            // Load schema file
            XmlSchema schema = LoadSchema(xsdFileName);
            XmlReaderSettings settings = GetReaderSettings(schema);

            // Validate the data file using the schema
            try
            {
                // Reading to the end makes the validating reader check the whole document.
                using (XmlReader reader = XmlReader.Create(datFileName, settings))
                {
                    while (reader.Read()) ;
                }
            }
            catch (FileNotFoundException ex)
            {
                throw new DATFileNotFoundException(ex.Message);
            }
            catch (XmlException ex)
            {
                // Malformed XML is thrown immediately and is not collected through the handler.
                throw new DATFileValidationFailedException("Error validating the DAT file: " + datFileName + ".\r\n"
                    + ex.Message);
            }

            // Schema violations do not stop the read; they are raised here as one exception
            // listing all of them.
            if (errors != "")
            {
                throw new DATFileValidationFailedException("Error validating the DAT file: " + datFileName + ".\r\n"
                    + "Errors:\r\n" + errors);
            }
        }
    }
} // namespace DatFile
