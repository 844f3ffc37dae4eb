/*
 * Reads and writes a single object of type T as XML through XmlSerializer. Common file and parse
 * failures are turned into ApplicationException, with the file name in the message and the
 * original exception kept as the inner exception. The program uses it to load its configuration
 * and to write a blank one.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Security;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    public class XmlHelper<T>
    {
        /// <summary>
        /// Gets XML data from the specified file name.
        /// </summary>
        /// <param name="fileName">The file containing the XML data.</param>
        /// <returns>Data deserialized from the file.</returns>
        public static T GetXmlData(string fileName)
        {
            // Declared outside the try so the finally block can close it whichever path the method
            // takes.
            TextReader reader = null;
            try
            {
                reader = new StreamReader(fileName);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings();
                // Any DTD makes the read fail instead of being processed, and with no resolver the
                // parser fetches no external resources.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                // By default XmlReader.Create leaves the underlying TextReader open when the
                // XmlReader is disposed, so the finally block still has to close it.
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    // Deserialize reports content that does not fit T as
                    // InvalidOperationException, which none of these catches handle, so it reaches
                    // the caller unwrapped.
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
            catch (FileNotFoundException e)
            {
                throw new ApplicationException(string.Format("File {0} was not found.", fileName), e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ApplicationException("The ASPNET account does not have the access necessary to access the file at " + fileName + ". Change the access permissions for the ASPNET account.", e);
            }
            catch (XmlException e)
            {
                throw new ApplicationException(string.Format("XML Parsing error with file {0}.", fileName), e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Persists XML data to a file.
        /// </summary>
        /// <param name="fileName">The file to which to persist the data.</param>
        /// <param name="data">The data to persist to a file.</param>
        public static void SaveXmlData(string fileName, T data)
        {
            TextWriter writer = null;
            try
            {
                // StreamWriter creates the file or replaces an existing one of that name; it does
                // not append.
                writer = new StreamWriter(fileName);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, data);
                return;
            }
            catch (SecurityException e)
            {
                throw new ApplicationException("You don't have access to write to the file at " + fileName + ".", e);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Error Saving XML Data", e);
            }
            finally
            {
                // Closing the writer flushes the serialized text, so the file is complete only
                // once this finally block has run.
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }
    }
}
