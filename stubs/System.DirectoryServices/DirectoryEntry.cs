// Stand-in for System.DirectoryServices (Windows only) over System.DirectoryServices.Protocols:
// an entry of the directory named by its path, read over LDAP. Paths: LDAP://server[:port]/DN,
// LDAP://DN and LDAP://RootDSE (no server: localhost, port 389, as a domain member finds its
// domain controller), GC://... (read as LDAP on the same server), and the empty path of
// new DirectoryEntry(), the default naming context that the root DSE names.
using System.Net;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes
    {
        Secure = 1,
        Signing = 2,
        Sealing = 4
    }

    public class DirectoryEntry : IDisposable
    {
        private string _server = "localhost";
        private string _distinguishedName;
        private NetworkCredential _credential;
        private LdapConnection _connection;
        private ResultPropertyCollection _properties;

        public DirectoryEntry()
            : this(string.Empty)
        {
        }

        public DirectoryEntry(string path)
            : this(path, null, null, AuthenticationTypes.Secure)
        {
        }

        /// <summary>
        /// A user name gives a simple bind with that name and password; none gives an anonymous bind.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            int separator = path.IndexOf("://");
            if (separator >= 0)
            {
                string rest = path.Substring(separator + 3);
                int slash = rest.IndexOf('/');
                if (slash >= 0 && rest.Substring(0, slash).IndexOf('=') < 0)
                {
                    _server = rest.Substring(0, slash);
                    rest = rest.Substring(slash + 1);
                }
                _distinguishedName = rest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase) ? string.Empty : rest;
            }
            if (!string.IsNullOrEmpty(username))
            {
                _credential = new NetworkCredential(username, password);
            }
        }

        internal string Server
        {
            get { return _server; }
        }

        internal string DistinguishedName
        {
            get
            {
                if (_distinguishedName == null)
                {
                    _distinguishedName = (string)ReadEntry(string.Empty)["defaultNamingContext"][0];
                }
                return _distinguishedName;
            }
        }

        internal LdapConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    string[] hostAndPort = _server.Split(':');
                    _connection = new LdapConnection(new LdapDirectoryIdentifier(hostAndPort[0], hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : 389));
                    _connection.SessionOptions.ProtocolVersion = 3;
                    _connection.AuthType = _credential == null ? AuthType.Anonymous : AuthType.Basic;
                    _connection.Bind(_credential);
                }
                return _connection;
            }
        }

        /// <summary>
        /// The entry's attributes; Value is an attribute's first value.
        /// </summary>
        public ResultPropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = ReadEntry(DistinguishedName);
                }
                return _properties;
            }
        }

        private ResultPropertyCollection ReadEntry(string distinguishedName)
        {
            SearchRequest request = new SearchRequest(distinguishedName, "(objectClass=*)", System.DirectoryServices.Protocols.SearchScope.Base, "*", "+");
            return new ResultPropertyCollection(((SearchResponse)Connection.SendRequest(request)).Entries[0].Attributes);
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
            }
        }
    }
}
