using System;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Provides properties for a Bind Path.
    /// </summary>
    /// <remarks>
    /// An LDAP Bind Path can be as little as "GC:" all the way to "LDAP://{ServerDNSName}.{DomainName}/{ObjectDistinguishedName. "GC:" parameter tells the command that it should find a bind
    /// to the first global catalog domain controller it can find.  The "LDAP://{ServerDNSName}.{DomainName}/{ObjectDistinguishedName} parameter
    /// tells the command to get the object specified in the {ObjectDistinguishedName} from the specified server found via the {ServerDNSName}.{DomainName}.
    /// </remarks>
    internal class WadBindPath
    {
        /// <summary>
        /// Used when a parsed path has no "://" and as the fallback provider when building a full
        /// path. RootDSE paths always use it.
        /// </summary>
        private const string DEFAULT_PROVIDER = "LDAP";
        private const string ROOT_DSE_DN = "RootDSE";

        #region Private Members

        private string _provider;
        private string _server;
        private string _objectName;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the AD Provider.
        /// </summary>
        /// <value>
        /// The provider.
        /// </value>
        public string Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        /// <summary>
        /// Gets or sets the AD Server.
        /// </summary>
        /// <value>
        /// The server.
        /// </value>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Gets or sets the AD Object Name.
        /// </summary>
        /// <value>
        /// The name of the object.
        /// </value>
        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        /// <summary>
        /// Gets the LDAP Bind Path.
        /// </summary>
        /// <value>
        /// The LDAP bind path.
        /// </value>
        /// <remarks>
        /// An LDAP Bind Path can be as little as "GC:" all the way to "LDAP://{ServerDNSName}.{DomainName}/{ObjectDistinguishedName. "GC:" parameter tells the command that it should find a bind
        /// to the first global catalog domain controller it can find.  The "LDAP://{ServerDNSName}.{DomainName}/{ObjectDistinguishedName} parameter
        /// tells the command to get the object specified in the {ObjectDistinguishedName} from the specified server found via the {ServerDNSName}.{DomainName}.
        /// </remarks>
        public string BindPath
        {
            get { return BuildFullBindPath(); }
        }

        public string RootDseBindPathWithServer
        {
            get { return BuildRootDseBindPath(true); }
        }

        public string RootDseBindPathWithoutServer
        {
            get { return BuildRootDseBindPath(false); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="WadBindPath"/> class.
        /// </summary>
        public WadBindPath()
            : this(string.Empty)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WadBindPath"/> class.
        /// </summary>
        /// <param name="bindPath">The bind path.</param>
        public WadBindPath(string bindPath)
        {
            LoggingHelper.WriteMessage("WadBindPath(string): start", LoggingLevel.Verbose);

            if (bindPath.Length == 0)
                bindPath = BuildRootDseBindPath(false);

            ParseBindPath(bindPath, out _provider, out _server, out _objectName);

            LoggingHelper.WriteMessage("WadBindPath(string): end", LoggingLevel.Verbose);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WadBindPath"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="server">The server.</param>
        /// <param name="objectName">The object name.</param>
        public WadBindPath(string provider, string server, string objectName)
        {
            // Values are stored unparsed. The builders read Length on all three, so pass empty
            // strings rather than null.
            _provider = provider;
            _server = server;
            _objectName = objectName;
        }

        private void ParseBindPath(string bindPath, out string provider, out string server, out string objectName)
        {
            LoggingHelper.WriteMessage("WadBindPath.ParseBindPath(string, string, string): start", LoggingLevel.Verbose);

            const string PROVIDER_SEPARATOR = "://";
            const string SERVER_SEPARATOR = "/";

            // A bare "GC:" or "LDAP:", matched case-insensitively, keeps the text before the colon
            // as typed, so "gc:" gives provider "gc".
            if (bindPath.Equals("GC:", StringComparison.CurrentCultureIgnoreCase) || bindPath.Equals("LDAP:", StringComparison.CurrentCultureIgnoreCase))
            {
                provider = bindPath.Substring(0, bindPath.IndexOf(":"));
                server = string.Empty;
                objectName = string.Empty;
            }
            else
            {
                string srvObjNm;
                int ndxProviderSeparator = bindPath.IndexOf(PROVIDER_SEPARATOR);
                if (ndxProviderSeparator > -1)
                {
                    provider = bindPath.Substring(0, ndxProviderSeparator);
                    srvObjNm = bindPath.Substring(ndxProviderSeparator + PROVIDER_SEPARATOR.Length);
                }
                else
                {
                    // Without "://" the whole string is treated as server and/or object, and the
                    // provider defaults to LDAP.
                    provider = DEFAULT_PROVIDER;
                    srvObjNm = bindPath;
                }

                // Only the first "/" splits. "dc1/CN=Users,DC=a" gives server "dc1" and object
                // "CN=Users,DC=a"; any later slashes stay in the object name.
                int ndxServerSeparator = srvObjNm.IndexOf(SERVER_SEPARATOR);
                if (ndxServerSeparator > -1)
                {
                    server = srvObjNm.Substring(0, ndxServerSeparator);
                    objectName = srvObjNm.Substring(ndxServerSeparator + SERVER_SEPARATOR.Length);
                }
                else
                {
                    // With no slash, a comma, an angle bracket or "rootdse" in any case marks an
                    // object name, such as "DC=a,DC=b". Anything else, such as "dc1", is taken as
                    // a server.
                    if (srvObjNm.IndexOf(",") == -1 && srvObjNm.IndexOf("<") == -1 && srvObjNm.IndexOf(">") == -1 && srvObjNm.ToLower().IndexOf("rootdse") == -1)
                    {
                        server = srvObjNm;
                        objectName = string.Empty;
                    }
                    else
                    {
                        server = string.Empty;
                        objectName = srvObjNm;
                    }
                }
            }

            LoggingHelper.WriteMessage("WadBindPath.ParseBindPath(string, string, string): end", LoggingLevel.Verbose);
        }

        private string BuildFullBindPath()
        {
            if (_server.Length > 0 || _objectName.Length > 0)
                return string.Format("{0}://{1}{2}{3}", _provider.Length > 0 ? _provider : DEFAULT_PROVIDER,
                    _server.Length > 0 ? _server : string.Empty,
                    _server.Length > 0 && _objectName.Length > 0 ? "/" : string.Empty,
                    _objectName);
            else
                return string.Format("{0}:", _provider);
        }

        private string BuildRootDseBindPath(bool includeServer)
        {
            if (includeServer)
            {
                return string.Format("{0}://{1}{2}{3}",
                    DEFAULT_PROVIDER,
                    _server.Length > 0 ? _server : string.Empty,
                    _server.Length > 0 && ROOT_DSE_DN.Length > 0 ? "/" : string.Empty,
                    ROOT_DSE_DN);
            }
            else
            {
                return string.Format("{0}://{1}", DEFAULT_PROVIDER, ROOT_DSE_DN);
            }
        }
    }
}
