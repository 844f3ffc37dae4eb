/*
 * Holds the console's settings mapped by XmlSerializer to a root element named ConfigurationSet.
 * The log file name, logging level, logging mode and import file are each an attribute of that
 * root, filled through the public setters.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    [Serializable()]
    [XmlRoot("ConfigurationSet")]
    public class Config
    {
        private string _logFileName;
        [XmlAttribute("LogFileName")]
        public string LogFileName
        {
            get { return _logFileName; }
            set { _logFileName = value; }
        }

        private LoggingLevel _loggingLevel;
        /// <summary>
        /// The attribute text must name a LoggingLevel member, because XmlSerializer maps enums by
        /// member name.
        /// </summary>
        [XmlAttribute("LoggingLevel")]
        public LoggingLevel LoggingLevel
        {
            get { return _loggingLevel; }
            set { _loggingLevel = value; }
        }

        private LoggingMode _loggingMode;
        [XmlAttribute("LoggingMode")]
        public LoggingMode LoggingMode
        {
            get { return _loggingMode; }
            set { _loggingMode = value; }
        }

        private string _importFile;
        [XmlAttribute("ImportFile")]
        public string ImportFile
        {
            get { return _importFile; }
            set { _importFile = value; }
        }
    }
}
