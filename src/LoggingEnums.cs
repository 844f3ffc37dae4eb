/*
 * Logging verbosity and log-file write mode choices, with the names used when the configuration is
 * read from or written to XML.
 */
using System.Xml.Serialization;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    public enum LoggingLevel
    {
        [XmlEnum("Info")]
        Info = 1, 
        [XmlEnum("Verbose")]
        Verbose = 2
    }

    public enum LoggingMode
    {
        [XmlEnum("Overwrite")]
        Overwrite = 1,
        [XmlEnum("Append")]
        Append = 2
    }
}
