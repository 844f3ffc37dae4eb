/*
 * Maps a row of the User table with read-write properties, and UserCollection gathers loaded
 * Users. Each setter marks its column dirty, so Save writes only what changed. LdapConfigurationId
 * holds the key of an LdapConfiguration row.
 */
using System;
using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "User" table: a directory user, found again by the objectGUID in Guid.
    /// </summary>
    public class User : ActiveRecord<User>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("User", Columns.UserID);

        public User()
            : base(Schema)
        {
        }

        public int UserID
        {
            get { return GetColumnValue<int>(Columns.UserID); }
            // Save leaves the primary key out of its column list, so a value set here only picks
            // the row an update touches; an insert still takes the key the database generates.
            set { SetColumnValue(Columns.UserID, value); }
        }

        public byte[] Guid
        {
            get { return GetColumnValue<byte[]>(Columns.Guid); }
            set { SetColumnValue(Columns.Guid, value); }
        }

        public DateTime? EnrollmentDate
        {
            // Reads null both for a NULL column and for one never loaded or set, so null does not
            // tell the two apart.
            get { return GetColumnValue<DateTime?>(Columns.EnrollmentDate); }
            set { SetColumnValue(Columns.EnrollmentDate, value); }
        }

        public DateTime? LockoutDate
        {
            get { return GetColumnValue<DateTime?>(Columns.LockoutDate); }
            set { SetColumnValue(Columns.LockoutDate, value); }
        }

        public int LdapConfigurationId
        {
            get { return GetColumnValue<int>(Columns.LdapConfigurationId); }
            set { SetColumnValue(Columns.LdapConfigurationId, value); }
        }

        public string AlternateEmail
        {
            get { return GetColumnValue<string>(Columns.AlternateEmail); }
            set { SetColumnValue(Columns.AlternateEmail, value); }
        }

        public struct Columns
        {
            public static string UserID = @"userID";
            public static string Guid = @"guid";
            public static string EnrollmentDate = @"enrollmentDate";
            public static string LockoutDate = @"lockoutDate";
            public static string LdapConfigurationId = @"ldapConfigurationId";
            public static string AlternateEmail = @"alternateEmail";
        }
    }

    public class UserCollection : ActiveList<User, UserCollection>
    {
    }
}
