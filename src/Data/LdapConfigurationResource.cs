using SubSonic;

namespace Wad.Elbert.Data
{
    /// <summary>
    /// A row of the "LdapConfigurationResource" table: links an LdapConfiguration to a resource
    /// (the program's LdapConfigurationResource enum) that searches through it.
    /// </summary>
    public class LdapConfigurationResource : ActiveRecord<LdapConfigurationResource>
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("LdapConfigurationResource", Columns.LdapConfigurationResourceId);

        public LdapConfigurationResource()
            : base(Schema)
        {
        }

        public LdapConfiguration LdapConfiguration
        {
            get { return LdapConfiguration.FetchByID(GetColumnValue<int>(Columns.LdapConfigurationId)); }
        }

        public struct Columns
        {
            public static string LdapConfigurationResourceId = @"ldapConfigurationResourceId";
            public static string LdapConfigurationId = @"ldapConfigurationId";
            public static string ResourceId = @"resourceId";
        }
    }

    public class LdapConfigurationResourceCollection : ActiveList<LdapConfigurationResource, LdapConfigurationResourceCollection>
    {
    }
}
