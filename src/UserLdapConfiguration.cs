using Wad.Elbert.Data;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Provides a mechanism to associate a user property to a ldap configuration.
    /// </summary>
    public class UserLdapConfiguration<T>
    {
        #region Private Members

        /// <summary>
        /// Pairs a user of any type with the configuration it belongs to; both may be replaced
        /// through the setters.
        /// </summary>
        private T _user;
        private LdapConfiguration _ldapConfiguration;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the user property.
        /// </summary>
        public T User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Gets or sets the ldap configuration.
        /// </summary>
        public LdapConfiguration LdapConfiguration
        {
            get { return _ldapConfiguration; }
            set { _ldapConfiguration = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UserLdapConfiguration{T}"/> class.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="ldapConfiguration">The ldap configuration.</param>
        public UserLdapConfiguration(T user, LdapConfiguration ldapConfiguration)
        {
            // Neither argument is checked, so either may be null or the default of T.
            _user = user;
            _ldapConfiguration = ldapConfiguration;
        }
    }
}
