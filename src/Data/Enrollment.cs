/*
 * Maps a row of the Enrollment table through ActiveRecord. The seven-argument constructor fills a
 * new record's columns through SetColumnValue, which marks each of them dirty so that Save inserts
 * them all. Response is the one column that can be read and changed afterwards.
 */
using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "Enrollment" table: one of a user's questions with its answer, both encrypted.
    /// </summary>
    public class Enrollment : ActiveRecord<Enrollment>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Enrollment", Columns.EnrollmentID);

        public Enrollment()
            : base(Schema)
        {
        }

        /// <summary>
        /// Stores the values exactly as given, with no encryption or checks; the record stays new,
        /// so Save inserts it and takes the enrollmentID the database generates.
        /// </summary>
        public Enrollment(int userId, string prompt, string response, string regex, string validationMessage, int responseType, int enrollmentSource)
            : this()
        {
            SetColumnValue(Columns.UserID, userId);
            SetColumnValue(Columns.Prompt, prompt);
            SetColumnValue(Columns.Response, response);
            SetColumnValue(Columns.Regex, regex);
            SetColumnValue(Columns.ValidationMessage, validationMessage);
            SetColumnValue(Columns.ResponseType, responseType);
            SetColumnValue(Columns.EnrollmentSource, enrollmentSource);
        }

        public string Response
        {
            get { return GetColumnValue<string>(Columns.Response); }
            // Setting Response on a loaded record marks it dirty, so Save updates just that
            // column, found by enrollmentID.
            set { SetColumnValue(Columns.Response, value); }
        }

        public struct Columns
        {
            public static string EnrollmentID = @"enrollmentID";
            public static string UserID = @"userID";
            public static string Prompt = @"prompt";
            public static string Response = @"response";
            public static string Regex = @"regex";
            public static string ValidationMessage = @"validationMessage";
            public static string ResponseType = @"responseType";
            public static string EnrollmentSource = @"enrollmentSource";
        }
    }
}
