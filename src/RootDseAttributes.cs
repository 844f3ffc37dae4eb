using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Provides properties for the RootDSE parameters.
    /// </summary>
    public class RootDseAttributes
    {
        /// <summary>
        /// Provider prefixes without slashes. The bind-path getters add "//" only when a path is
        /// stored, so an empty path yields the bare prefix.
        /// </summary>
        private const string LDAP_ROOT = "LDAP:";
        private const string GLOBAL_CATALOG_ROOT = "GC:";

        #region Private Members

        /// <summary>
        /// Every field is set once in the constructor and there are no setters, so an instance does
        /// not change after construction.
        /// </summary>
        private string _defaultNamingContext;
        private string _configurationNamingContext;
        private string _schemaNamingContext;
        private string _rootDomainNamingContext;
        private string _dnsHostName;
        private string _domainRootBindPath;
        private string _forestRootBindPath;
        private DomainMode _domainMode;
        private ForestMode _forestMode;
        private string _ldapServiceName;
        private string _serverName;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the LDAP Default Naming Context.
        /// </summary>
        public string DefaultNamingContext
        {
            get { return _defaultNamingContext; }
        }

        /// <summary>
        /// Gets the LDAP Configuration Naming Context.
        /// </summary>
        public string ConfigurationNamingContext
        {
            get { return _configurationNamingContext; }
        }

        /// <summary>
        /// Gets the LDAP Schema Naming Context.
        /// </summary>
        public string SchemaNamingContext
        {
            get { return _schemaNamingContext; }
        }

        /// <summary>
        /// Gets the LDAP Root Domain Naming Context.
        /// </summary>
        public string RootDomainNamingContext
        {
            get { return _rootDomainNamingContext; }
        }

        /// <summary>
        /// Gets the value of the DNS Host Name.
        /// </summary>
        public string DnsHostName
        {
            get { return _dnsHostName; }
        }

        /// <summary>
        /// Gets the value of the LDAP Domain Root Bind Path.
        /// </summary>
        public string DomainRootBindPath
        {
            get { return _domainRootBindPath.Length > 0 ? string.Format("{0}//{1}", LDAP_ROOT, _domainRootBindPath) : LDAP_ROOT; }
        }

        /// <summary>
        /// Gets the value of the LDAP Forest Root Bind Path.
        /// </summary>
        public string ForestRootBindPath
        {
            get { return _forestRootBindPath.Length > 0 ? string.Format("{0}//{1}", GLOBAL_CATALOG_ROOT, _forestRootBindPath) : GLOBAL_CATALOG_ROOT; }
        }

        /// <summary>
        /// Gets the Domain Mode for the Domain.
        /// </summary>
        public DomainMode DomainMode
        {
            get { return _domainMode; }
        }

        /// <summary>
        /// Gets the Forest Mode for the Forest.
        /// </summary>
        public ForestMode ForestMode
        {
            get { return _forestMode; }
        }

        /// <summary>
        /// Gets the Domain Used by the LDAP Service.
        /// </summary>
        public string LdapServiceName
        {
            get { return _ldapServiceName; }
        }

        /// <summary>
        /// Gets the Name of the Server on which the directory resides.
        /// </summary>
        public string ServerName
        {
            get { return _serverName; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RootDseAttributes"/> class.
        /// </summary>
        public RootDseAttributes(string defaultNamingContext,
            string configurationNamingContext,
            string schemaNamingContext,
            string rootDomainNamingContext,
            string domainRootBindPath,
            string forestRootBindPath,
            string dnsHostName,
            DomainMode domainMode,
            ForestMode forestMode,
            string ldapServiceName,
            string serverName)
        {
            // No argument is checked; null naming contexts or names pass straight through to the
            // getters.
            _defaultNamingContext = defaultNamingContext;
            _configurationNamingContext = configurationNamingContext;
            _schemaNamingContext = schemaNamingContext;
            _rootDomainNamingContext = rootDomainNamingContext;
            // Bind paths are stored without a provider prefix; DomainRootBindPath and
            // ForestRootBindPath add it on read.
            _domainRootBindPath = domainRootBindPath;
            _forestRootBindPath = forestRootBindPath;
            _dnsHostName = dnsHostName;
            _domainMode = domainMode;
            _forestMode = forestMode;
            _ldapServiceName = ldapServiceName;
            _serverName = serverName;
        }
    }
}
