/*
 * Maps one row of the Challenge table for reading through SubSonic's ActiveRecord: Schema names
 * the table and its key, and each property looks its value up under a name from Columns. There are
 * no setters, so a Challenge is only ever loaded.
 */
using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "Challenge" table: a required question. Its prompt is a LocalizableAttribute.
    /// </summary>
    public class Challenge : ActiveRecord<Challenge>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Challenge", Columns.ChallengeID);

        public Challenge()
            : base(Schema)
        {
        }

        public int ChallengeID
        {
            get { return GetColumnValue<int>(Columns.ChallengeID); }
        }

        public string ValidationRegex
        {
            get { return GetColumnValue<string>(Columns.ValidationRegex); }
        }

        public string ValidationMessage
        {
            get { return GetColumnValue<string>(Columns.ValidationMessage); }
        }

        public int ResponseType
        {
            get { return GetColumnValue<int>(Columns.ResponseType); }
        }

        public struct Columns
        {
            /// <summary>
            /// These names must match the column names the database reader returns, since Load
            /// stores values under those names and a name it lacks reads as 0 or null.
            /// </summary>
            public static string ChallengeID = @"challengeID";
            public static string ValidationRegex = @"validationRegex";
            public static string ValidationMessage = @"validationMessage";
            public static string ResponseType = @"responseType";
        }
    }
}
