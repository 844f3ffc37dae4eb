/*
 * Writes timestamped log lines to one file, using process-wide static settings that callers change
 * through the properties before logging. Every WriteMessage opens, writes and closes the file, so
 * no handle is held between calls.
 */
using System;
using System.IO;
using System.Text;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    public class LoggingHelper
    {
        #region Fields
        private static string _logFile = @"MitaNixLogFile.txt";
        private static LoggingLevel _loggingLevel = LoggingLevel.Info;
        private static LoggingMode _loggingMode = LoggingMode.Append;
        #endregion

        #region Properties
        public static string LogFile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }

        public static LoggingLevel LoggingLevel
        {
            get { return _loggingLevel; }
            set { _loggingLevel = value; }
        }

        public static LoggingMode LoggingMode
        {
            get { return _loggingMode; }
            set { _loggingMode = value; }
        }
        #endregion

        #region Methods
        #region Instance Methods
        public static void WriteMessage(string message, LoggingLevel loggingLevel)
        {
            // Empty or null messages are skipped. A message is written when its level is at or
            // below the configured level, which is Info by default.
            if (message != null && message.Length > 0 && loggingLevel <= LoggingLevel)
            {
                FileStream fileStream = null;
                if (LoggingMode == LoggingMode.Overwrite)
                {
                    fileStream = File.Open(_logFile, FileMode.Create, FileAccess.Write);
                    // Overwrite truncates the file only on the first write, then switches to
                    // Append so later messages keep the earlier ones.
                    LoggingMode = LoggingMode.Append;
                }
                else
                {
                    fileStream = File.Open(_logFile, FileMode.Append, FileAccess.Write);
                }

                // Each line starts with a fourteen-digit local timestamp and a colon. ASCII
                // encoding turns characters outside ASCII into '?'.
                Byte[] encodedText = new ASCIIEncoding().GetBytes(String.Format("{0}:{1}\r\n", DateTime.Now.ToString("yyyyMMddHHmmss"), message));
                fileStream.Write(encodedText, 0, encodedText.Length);
                fileStream.Close();
            }
        }
        #endregion
        #endregion
    }
}
