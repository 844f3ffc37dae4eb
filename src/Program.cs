/*
 * Runs a console import of enrollment data, with command-line switches picking a single action.
 * The default action reads an XML configuration and points the static LoggingHelper at the log
 * file, level and mode it names. It then parses the CSV import file into Enrollment records and
 * saves them through SubSonic. ReadConfigurationFile has to run before any other logging because
 * it sets that shared logger state; on failure it switches logging to a fixed error log and
 * returns null. In overwrite mode, imported enrollments of every user found in the file are
 * deleted before the new ones are saved, on one shared connection.
 */
using System;
using System.Collections.Generic;
using Wad.Elbert.Data;
using SubSonic;
using SubSonic.Utilities;
using System.Data.Common;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using DeployLX.Licensing.v5;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    class Program
    {
        #region <<Constants>>
        /// <summary>
        /// Relative names resolve against the current directory; this name is used when there are
        /// no arguments, or when a config switch has no usable file name after it.
        /// </summary>
        private const string defaultConfigFileName = "PeopleEnroll.config";
        private const string defaultImportFileName = "PeopleEnroll_Template.csv";
        private const string defaultLogFileName = "PeopleEnroll.log";
        /// <summary>
        /// Receives configuration failures, because the configured log file name is not available
        /// when the configuration itself could not be read.
        /// </summary>
        private const string fatalConfigErrorLogFileName = "PeopleEnroll_FatalConfigurationError.log";
        #endregion

        /// <summary>
        /// None marks an unrecognized argument, which falls to the usage text through the default
        /// case in Main's switch.
        /// </summary>
        private enum CommandLineOptions
        {
            None,
            ProcessConfigurationFile,
            ProcessConfigurationFileAppend,
            RegisterLicense,
            ShowUsage,
            WriteBlankConfig
        }

        /// <summary>
        /// Arguments are scanned left to right and the last recognized switch wins, except that
        /// /configfile and /configfileappend stop the scan, so anything after their file name is
        /// ignored. Example: "/register /help" shows usage, while "/configfile a.config /register"
        /// imports using a.config.
        /// </summary>
        static void Main(string[] args)
        {
            string configFileName = defaultConfigFileName;

            // With no arguments the loop never runs, so the default config file is processed in
            // overwrite mode.
            CommandLineOptions appOption = CommandLineOptions.ProcessConfigurationFile;

            for (int index = 0; index < args.Length; index++)
            {
                // Comparisons ignore case, so "/REGISTER" matches too.
                if (args[index].Equals("/register", StringComparison.CurrentCultureIgnoreCase))
                {
                    appOption = CommandLineOptions.RegisterLicense;
                }
                else if (args[index].Equals("/writeblankconfig", StringComparison.CurrentCultureIgnoreCase))
                {
                    appOption = CommandLineOptions.WriteBlankConfig;
                }
                else if (args[index].Equals("/?", StringComparison.CurrentCultureIgnoreCase) ||
                    args[index].Equals("/h", StringComparison.CurrentCultureIgnoreCase) ||
                    args[index].Equals("/help", StringComparison.CurrentCultureIgnoreCase))
                {
                    appOption = CommandLineOptions.ShowUsage;
                }
                else if (args[index].Equals("/configfile", StringComparison.CurrentCultureIgnoreCase))
                {
                    appOption = CommandLineOptions.ProcessConfigurationFile;
                    // The next argument becomes the file name only if it exists and is non-empty,
                    // whatever text it holds; otherwise configFileName keeps the default.
                    if (index < args.Length - 1 && args[index + 1] != null && args[index + 1].Length > 0)
                    {
                        configFileName = args[index + 1];
                    }
                    // Ending the scan here keeps the file name argument from being read as an
                    // unknown switch, which would reset the choice to None.
                    break;
                }
                else if (args[index].Equals("/configfileappend", StringComparison.CurrentCultureIgnoreCase))
                {
                    appOption = CommandLineOptions.ProcessConfigurationFileAppend;
                    if (index < args.Length - 1 && args[index + 1] != null && args[index + 1].Length > 0)
                    {
                        configFileName = args[index + 1];
                    }
                    break;
                }
                else
                {
                    // An unknown argument resets the choice, but a later recognized switch still
                    // overrides it. Example: "/x /help" shows usage through ShowUsage, and "/help
                    // /x" shows usage through None.
                    appOption = CommandLineOptions.None;
                }
            }

            switch (appOption)
            {
                case CommandLineOptions.ProcessConfigurationFile:
                    // False -> overwrite
                    ProcessConfigurationFile(configFileName, false);
                    break;
                case CommandLineOptions.ProcessConfigurationFileAppend:
                    // True -> Append
                    ProcessConfigurationFile(configFileName, true);
                    break;
                case CommandLineOptions.RegisterLicense:
                    CheckLicense();
                    break;
                case CommandLineOptions.ShowUsage:
                    ShowUsage();
                    break;
                case CommandLineOptions.WriteBlankConfig:
                    WriteBlankConfigurationFile();
                    break;
                default:
                    ShowUsage();
                    break;
            } // switch (appOption)

            // The exit code is zero whatever action ran, including an import that logged an error.
            System.Environment.Exit(0);
        }

        private static void ShowUsage()
        {
            Console.WriteLine();
            Console.WriteLine("PeopleEnroll Command Line Options");
            Console.WriteLine();
            Console.WriteLine(String.Format("NOTE: If you pass no command line options, the application will run using the default configuration file at {0}.", defaultConfigFileName));
            Console.WriteLine();
            Console.WriteLine("<command name> [options]");
            Console.WriteLine("/? OR /h OR /help : Shows the usage information for PeopleEnroll.");
            Console.WriteLine();
            Console.WriteLine("/register : Shows the license registration screen to allow you to register the application.");
            Console.WriteLine();
            Console.WriteLine(String.Format("/writeblankconfig : Writes a default configuration to a configuration file named {0}.", defaultConfigFileName));
            Console.WriteLine();
            Console.WriteLine(String.Format("/configfile [config file name] : Uses the specified [config file name] to read parameters to use for importing enrollment data. If you do not specify a [config file name], the default config file of {0} is used.", defaultConfigFileName));
            Console.WriteLine();
            Console.WriteLine(String.Format("/configfileappend [config file name] : Uses the specified [config file name] to read parameters to use for importing enrollment data. Enrollment data is appended.  If you do not specify a [config file name], the default config file of {0} is used.", defaultConfigFileName));
        }

        /// <summary>
        /// Writes a starter configuration with Info logging in Append mode and the default import
        /// and log file names. The relative name puts it in the current directory, and any existing
        /// file of that name is replaced.
        /// </summary>
        private static void WriteBlankConfigurationFile()
        {
            Config config = new Config();
            config.LogFileName = defaultLogFileName;
            config.LoggingLevel = MitaNix.PeoplePassword.DataImportConsole.LoggingLevel.Info;
            config.LoggingMode = MitaNix.PeoplePassword.DataImportConsole.LoggingMode.Append;
            config.ImportFile = defaultImportFileName;
            XmlHelper<Config>.SaveXmlData(defaultConfigFileName, config);
            Console.WriteLine(String.Format(@"Created a blank configuration file with default configuration options at {0}\{1}.", Directory.GetCurrentDirectory(), defaultConfigFileName));
        }

        /// <summary>
        /// Returns the deserialized configuration and, as a side effect, points the static
        /// LoggingHelper at its log file, level and mode. On any failure it logs the cause to the
        /// fatal-configuration log and returns null. A null name is rejected, and an empty one
        /// falls back to the default.
        /// </summary>
        private static Config ReadConfigurationFile(string configFileName)
        {
            Config config = null;
            if (configFileName != null)
            {
                // If we get an empty config file name then we will use the default
                if (configFileName.Length == 0)
                {
                    configFileName = defaultConfigFileName;
                }
                try
                {
                    // Load the configuration
                    config = XmlHelper<Config>.GetXmlData(configFileName);
                    // These run only after GetXmlData returns, so a file that fails to load never
                    // changes the logger settings.
                    LoggingHelper.LogFile = config.LogFileName;
                    LoggingHelper.LoggingLevel = config.LoggingLevel;
                    LoggingHelper.LoggingMode = config.LoggingMode;
                }
                catch (System.Exception ex)
                {
                    // Switches logging to the fixed error log so the failure is recorded even
                    // though no configured log file is known.
                    LoggingHelper.LogFile = fatalConfigErrorLogFileName;
                    LoggingHelper.LoggingMode = LoggingMode.Append;
                    LoggingHelper.WriteMessage(string.Format("{0}--Fatal Configuration Error: {1}", System.DateTime.Now.ToString(), ex.Message), LoggingLevel.Info);
                }
            }
            else
            {
                LoggingHelper.LogFile = fatalConfigErrorLogFileName;
                LoggingHelper.LoggingMode = LoggingMode.Append;
                LoggingHelper.WriteMessage(string.Format("{0}--Fatal Configuration Error: The configuration file name is not valid because it is null. Please use a valid configuration file name.", System.DateTime.Now.ToString()), LoggingLevel.Info); 
            }
            // If there was a fatal error then we don't want to return a configuration
            
            return config;
        }

        /// <summary>
        /// Runs one import: it reads the configuration, parses the import file into CSV rows, and
        /// turns those rows into Enrollment objects while collecting the IDs of matched users. Then
        /// it saves the enrollments. The append flag only controls whether those users' earlier
        /// imported enrollments are deleted first. Errors after the configuration is read are
        /// logged, not rethrown.
        /// </summary>
        private static void ProcessConfigurationFile(string configFileName, bool append)
        {
            // Taken before the configuration is read, so the start message carries the time
            // processing began even though it can only be logged afterwards.
            System.DateTime startDateTime = System.DateTime.Now;

            // Read the configuration file and check to see if the configuration file read properly
            Config config = ReadConfigurationFile(configFileName);
            if (config == null)
            {
                // This only puts it to the console--not to the log because it should be fixed correctly and it might not have gotten read correctly to log to a file.
                Console.WriteLine(string.Format("The application could not read the configuration. Please check the {0} file for more information about the cause of the issue.", fatalConfigErrorLogFileName));
                return;
            }

            LoggingHelper.WriteMessage(string.Format("{0}--Starting Enrollment Data Import Processing", startDateTime.ToString()), LoggingLevel.Info);

            try
            {
                // Parse the data from the CSV file back into a series of strings so we get what was in the file itself        
                List<List<string>> parsedCsvTemplateData = Utility.ParseCsvData(new FileStream(config.ImportFile, FileMode.Open));

                // Parse the template so it converts all the strings back into enrollment objects
                List<int> userIds = new List<int>();
                // The parser adds the ID of each matched user to userIds, once per row. A user on
                // several rows simply repeats the delete below, which then finds nothing more to
                // remove.
                List<Enrollment> enrollments = Utility.ParseEnrollmentTemplate(parsedCsvTemplateData, userIds);

                // Share a single connection across the delete and save operations
                using (new SubSonic.SharedDbConnectionScope())
                {
                    // In overwrite mode only rows whose enrollmentSource is Imported are removed
                    // for each user, so enrollments from other sources survive. All deletes finish
                    // before any save, so newly saved rows are never deleted.
                    if (!append)
                    {
                        foreach (int userId in userIds)
                        {
                            Query toDelete = new Query("Enrollment").
                                WHERE("enrollmentSource", (int)EnrollmentSource.Imported).
                                AND("userID", userId);
                            toDelete.QueryType = QueryType.Delete;
                            toDelete.Execute();
                        }
                    }

                    // A malformed header makes ParseEnrollmentTemplate throw before this point, so
                    // no enrollment is deleted or saved in that case.
                    foreach (Enrollment enrollment in enrollments)
                    {
                        enrollment.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // config cannot be null here, because the null case returned earlier.
                Console.WriteLine(String.Format("An application error occurred. Please check the {0} log file for more information about the error so you can correct it.", config.LogFileName));
                LoggingHelper.WriteMessage(String.Format("{0}--Unhandled exception occurred: {1}", DateTime.Now.ToString(), ex.ToString()), LoggingLevel.Info);
            }

            // Written after the catch as well, so a run that read its configuration logs an ending
            // line whether or not the import failed.
            LoggingHelper.WriteMessage(String.Format("{0}--Ending Enrollment Data Import Processing", DateTime.Now), LoggingLevel.Info);
        }

        /// <summary>
        /// Runs the license requirement check. A NoLicenseException prints the message, the error
        /// text and its stack trace, then ends the process at once with exit code zero. When the
        /// check passes nothing is printed and Main continues to its own exit.
        /// </summary>
        private static void CheckLicense()
        {
            LicenseHelper licenseHelper = new LicenseHelper();

            try
            {
                licenseHelper.Required();
            }
            catch (NoLicenseException noLicense)
            {
                Console.WriteLine(String.Format("You do not have a valid license available to run the application. Please register a valid license and you may review the license search details below for more information about the license error. You may also contact Example Software support at {0} for assistance obtaining a valid license.", "support@vendor.example"));
                Console.WriteLine();
                Console.WriteLine(String.Format("Gory License Error Details: {0}", noLicense.Message));
                Console.WriteLine(noLicense.StackTrace);
                System.Environment.Exit(0);
            }
            
        }
    }
}
