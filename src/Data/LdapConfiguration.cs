/*
 * Maps a row of the LdapConfiguration table for reading only, each property looking its value up
 * by a Columns name. LdapConfigurationCollection holds many such rows, which
 * ActiveList.LoadAndCloseReader fills from a reader.
 */
using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "LdapConfiguration" table: where and how to search a directory. Password holds
    /// the password as EncryptionHelper.EncryptUTF32 gives it, or is empty.
    /// </summary>
    public class LdapConfiguration : ActiveRecord<LdapConfiguration>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("LdapConfiguration", Columns.LdapConfigurationId);

        public LdapConfiguration()
            : base(Schema)
        {
        }

        public int LdapConfigurationId
        {
            // A record not loaded from the database holds no key, so this reads 0.
            get { return GetColumnValue<int>(Columns.LdapConfigurationId); }
        }

        public string BindPath
        {
            get { return GetColumnValue<string>(Columns.BindPath); }
        }

        public string Filter
        {
            get { return GetColumnValue<string>(Columns.Filter); }
        }

        public string Username
        {
            get { return GetColumnValue<string>(Columns.Username); }
        }

        public string Password
        {
            // Returns the stored text as is, with no decryption; a NULL or absent column reads as
            // null.
            get { return GetColumnValue<string>(Columns.Password); }
        }

        public struct Columns
        {
            public static string LdapConfigurationId = @"ldapConfigurationId";
            public static string BindPath = @"bindPath";
            public static string Filter = @"filter";
            public static string Username = @"username";
            public static string Password = @"password";
        }
    }

    public class LdapConfigurationCollection : ActiveList<LdapConfiguration, LdapConfigurationCollection>
    {
    }
}
