// Stand-in for System.DirectoryServices (Windows only) over System.DirectoryServices.Protocols:
// a subtree search below an entry, paged when PageSize is set, whose results hold strings,
// except objectGUID, which comes back as its bytes.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Subtree
    }

    public class DirectorySearcher : IDisposable
    {
        private DirectoryEntry _searchRoot;
        private string _filter;
        private StringCollection _propertiesToLoad = new StringCollection();
        private int _sizeLimit;
        private int _pageSize;

        public DirectorySearcher(DirectoryEntry searchRoot)
            : this(searchRoot, null)
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            _searchRoot = searchRoot;
            _filter = filter;
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// Subtree, the only scope here, is the one every search takes.
        /// </summary>
        public SearchScope SearchScope
        {
            set { }
        }

        public StringCollection PropertiesToLoad
        {
            get { return _propertiesToLoad; }
        }

        public int SizeLimit
        {
            get { return _sizeLimit; }
            set { _sizeLimit = value; }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public SearchResultCollection FindAll()
        {
            string[] attributes = new string[_propertiesToLoad.Count];
            _propertiesToLoad.CopyTo(attributes, 0);
            SearchRequest request = new SearchRequest(_searchRoot.DistinguishedName, string.IsNullOrEmpty(_filter) ? "(objectClass=*)" : _filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attributes);
            request.SizeLimit = _sizeLimit;
            PageResultRequestControl paging = new PageResultRequestControl(_pageSize);
            if (_pageSize > 0)
            {
                request.Controls.Add(paging);
            }

            List<SearchResult> results = new List<SearchResult>();
            while (true)
            {
                SearchResponse response = (SearchResponse)_searchRoot.Connection.SendRequest(request);
                foreach (SearchResultEntry entry in response.Entries)
                {
                    results.Add(new SearchResult(string.Format("LDAP://{0}/{1}", _searchRoot.Server, entry.DistinguishedName), new ResultPropertyCollection(entry.Attributes)));
                }
                byte[] cookie = null;
                foreach (DirectoryControl control in response.Controls)
                {
                    if (control is PageResultResponseControl)
                    {
                        cookie = ((PageResultResponseControl)control).Cookie;
                    }
                }
                if (_pageSize == 0 || cookie == null || cookie.Length == 0)
                {
                    return new SearchResultCollection(results);
                }
                paging.Cookie = cookie;
            }
        }

        public SearchResult FindOne()
        {
            SearchResultCollection results = FindAll();
            return results.Count > 0 ? results[0] : null;
        }

        public void Dispose()
        {
        }
    }

    public class SearchResultCollection : ReadOnlyCollection<SearchResult>, IDisposable
    {
        internal SearchResultCollection(IList<SearchResult> results)
            : base(results)
        {
        }

        /// <summary>
        /// The results are read whole by FindAll, so there is nothing left to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SearchResult
    {
        private string _path;
        private ResultPropertyCollection _properties;

        internal SearchResult(string path, ResultPropertyCollection properties)
        {
            _path = path;
            _properties = properties;
        }

        public string Path
        {
            get { return _path; }
        }

        public ResultPropertyCollection Properties
        {
            get { return _properties; }
        }
    }

    /// <summary>
    /// An entry's attributes by name, the names compared case-insensitively.
    /// </summary>
    public class ResultPropertyCollection : Dictionary<string, ResultPropertyValueCollection>
    {
        internal ResultPropertyCollection(SearchResultAttributeCollection attributes)
            : base(StringComparer.OrdinalIgnoreCase)
        {
            foreach (DirectoryAttribute attribute in attributes.Values)
            {
                // Only objectGUID comes back as bytes here; .NET types each value by the schema,
                // giving byte arrays for objectSid and long integers for large-integer attributes
                // such as lastLogon, which here arrive as strings.
                Type valueType = attribute.Name.Equals("objectGUID", StringComparison.OrdinalIgnoreCase) ? typeof(byte[]) : typeof(string);
                Add(attribute.Name, new ResultPropertyValueCollection(attribute.GetValues(valueType)));
            }
        }

        public bool Contains(string propertyName)
        {
            return ContainsKey(propertyName);
        }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollection<object>
    {
        internal ResultPropertyValueCollection(object[] values)
            : base(values)
        {
        }

        /// <summary>
        /// Gives the first value and throws on an empty collection; .NET's
        /// ResultPropertyValueCollection has no Value, and its PropertyValueCollection.Value gives
        /// null for no values and an array for several.
        /// </summary>
        public object Value
        {
            get { return this[0]; }
        }
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Empty here, while .NET's DomainMode and ForestMode list functional levels such as
    /// Windows2003Domain and Windows2003Forest.
    /// </summary>
    public enum DomainMode
    {
    }

    public enum ForestMode
    {
    }
}
