/*
 * Looks up directory user accounts and stored user records for a data import. Static helpers bind
 * a DirectoryEntry from an LdapConfiguration, merge that configuration's filter with a per-call
 * filter into one LDAP filter, and build a DirectorySearcher over it. FindUserByEmailAddress and
 * FindUserByUpn take the configurations the repository returns for a resource id and run one
 * search per configuration through GetAdUsers. They return each nonempty SearchResultCollection
 * paired with the configuration that found it, still open, so the caller disposes it.
 * FindUserBySamAccountName instead resolves a NetBIOS domain name to its naming context through
 * the Partitions container and searches there.
 */
using System.Data;
using System.DirectoryServices;
using System.Security.Principal;

using Wad.Elbert.Data;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Holds no instance state: each call creates its own repository, entries and searchers, so the
    /// static helpers can be used without an instance.
    /// </summary>
    public class AdHelper
    {
        #region Static Functions
        /// <summary>
        /// Passes a page size of 1000 and no size limit, so the search pages through every match.
        /// </summary>
        internal static DirectorySearcher GetDirectorySearcher(DirectoryEntry directoryEntry, LdapConfiguration ldapConfiguration, string filter)
        {
            return GetDirectorySearcher(directoryEntry, ldapConfiguration, filter, 1000, 0);
        }

        /// <summary>
        /// A positive maxSearchResults sets SizeLimit and leaves paging off, so the server stops
        /// after that many entries. Zero or less sets PageSize instead, so all matches come back in
        /// pages. For example, (1000, 10) returns at most 10 entries, while (500, 0) returns
        /// everything in blocks of 500.
        /// </summary>
        internal static DirectorySearcher GetDirectorySearcher(DirectoryEntry directoryEntry, LdapConfiguration ldapConfiguration, string filter, int activeDirectoryPageSize, int maxSearchResults)
        {
            // CreateLdapFilter rewrites this temporary array in place, and an empty or null
            // configuration filter drops out. Filter "objectClass=user" with filter "mail=x" gives
            // "(&(objectClass=user)(mail=x))", while an empty Filter leaves just "(mail=x)".
            string filterValue = CreateLdapFilter(new string[] { ldapConfiguration.Filter, filter }, LdapLogicalOperator.AND);

            LoggingHelper.WriteMessage(string.Format("Wad.Elbert.Bus.Repositories.AdHelper.GetDirectorySearcher(DirectoryEntry, LdapConfiguration, string): combinedSearchFilter: {0}", filterValue), LoggingLevel.Verbose);

            DirectorySearcher searcher = new DirectorySearcher(directoryEntry, filterValue);
            if (maxSearchResults > 0)
            {
                searcher.SizeLimit = maxSearchResults;
            }
            else
            {
                searcher.PageSize = activeDirectoryPageSize;
            }

            return searcher;
        }

        /// <summary>
        /// Gets a <strong>DirectoryEntry</strong> configured for one of the following conditions (in this order):
        /// <ul>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and there is no specific credential for access;</li>
        /// <li>the <strong>LdapConfiguration</strong> has no specific <strong>BindPath</strong> and there is forest information available;</li>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and specific credentials for access.</li>
        /// </ul>
        /// </summary>
        /// <param name="configuration">The configuration for the target directory access.</param>
        /// <returns>The configured directory access object.</returns>
        internal static DirectoryEntry GetDirectoryEntry(LdapConfiguration configuration)
        {
            // No RootDseAttributes are passed, so when the configuration's BindPath is empty there
            // is no forest fallback and a DirectoryEntry with no path results.
            return GetDirectoryEntry(configuration, null);
        }

        /// <summary>
        /// Gets a <strong>DirectoryEntry</strong> configured for one of the following conditions (in this order):
        /// <ul>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and there is no specific credential for access;</li>
        /// <li>the <strong>LdapConfiguration</strong> has no specific <strong>BindPath</strong> and there is forest information available;</li>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and specific credentials for access.</li>
        /// </ul>
        /// </summary>
        /// <param name="configuration">The configuration for the target directory access.</param>
        /// <param name="rootDseAttributes"><strong>RootDseAttributes</strong> that are used when there is no <strong>BindPath</strong> in the <strong>LdapConfiguration</strong> instance.</param>
        /// <returns>The configured directory access object.</returns>
        internal static DirectoryEntry GetDirectoryEntry(LdapConfiguration configuration, RootDseAttributes rootDseAttributes)
        {
            // An empty bindPath makes the three-argument overload take the path from the
            // configuration.
            return GetDirectoryEntry(string.Empty, configuration, rootDseAttributes);
        }

        /// <summary>
        /// Gets a <strong>DirectoryEntry</strong> configured for one of the following conditions (in this order):
        /// <ul>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and there is no specific credential for access;</li>
        /// <li>the <strong>LdapConfiguration</strong> has no specific <strong>BindPath</strong> and there is forest information available;</li>
        /// <li>the <strong>LdapConfiguration</strong> has a specific <strong>BindPath</strong> and specific credentials for access.</li>
        /// </ul>
        /// </summary>
        /// <param name="bindPath">The path to bind to, if any.</param>
        /// <param name="configuration">The configuration for the target directory access.</param>
        /// <param name="rootDseAttributes"><strong>RootDseAttributes</strong> that are used when there is no <strong>BindPath</strong> in the <strong>LdapConfiguration</strong> instance.</param>
        /// <returns>The configured directory access object.</returns>
        internal static DirectoryEntry GetDirectoryEntry(string bindPath, LdapConfiguration configuration, RootDseAttributes rootDseAttributes)
        {
            // Configure the authentication used to access the target directory.
            string ldapUser = string.Empty;
            string ldapPassword = string.Empty;
            // Null is turned into an empty string so the length checks below need no null test.
            if (bindPath == null)
            {
                bindPath = string.Empty;
            }
            if (configuration != null)
            {
                LoggingHelper.WriteMessage(string.Format("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): LdapConfigurationId={0}", configuration.LdapConfigurationId), LoggingLevel.Verbose);

                // An explicit bindPath argument takes priority; configuration.BindPath is used
                // only when the argument is empty.
                if (bindPath == string.Empty)
                {
                    bindPath = configuration.BindPath;
                }
                // Credentials are used only when a stored password exists and DecryptUTF32
                // succeeds. On any decryption failure, user and password stay empty and the bind
                // below goes out without explicit credentials.
                if (configuration.Password.Length > 0)
                {
                    try
                    {
                        EncryptionHelper encryptor = new EncryptionHelper();
                        ldapPassword = encryptor.DecryptUTF32(configuration.Password);
                        ldapUser = configuration.Username;
                    }
                    catch
                    {
                        LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Unable to decrypt password", LoggingLevel.Verbose);

                        ldapPassword = string.Empty;
                        ldapUser = string.Empty;
                    }
                }
            }
            else
            {
                LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): null configuration", LoggingLevel.Verbose);
            }

            // The forest root from rootDseAttributes is the third source for the path, tried only
            // when neither the argument nor the configuration gave one. When rootDseAttributes is
            // null the path stays empty.
            if (bindPath.Length == 0)
            {
                LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Empty bindPath in configuration. Looking for forest path.", LoggingLevel.Verbose);

                if (rootDseAttributes != null)
                {
                    LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Using forest bindPath.", LoggingLevel.Verbose);

                    bindPath = rootDseAttributes.ForestRootBindPath;
                }
            }

            // Get a reference to the target directory.
            DirectoryEntry rootDirectoryEntry;
            if (bindPath.Length > 0)
            {
                LoggingHelper.WriteMessage(string.Format("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): bindPath={0}", bindPath), LoggingLevel.Verbose);

                // An explicit credential bind needs both a user name and a decrypted password.
                // With either missing, null credentials make the bind run under the process's own
                // identity. Both branches request secure authentication with signing and sealing.
                if (ldapUser.Length > 0 && ldapPassword.Length > 0)
                {
                    LoggingHelper.WriteMessage(string.Format("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Binding as user={0}", ldapUser), LoggingLevel.Verbose);

                    rootDirectoryEntry = new DirectoryEntry(bindPath, ldapUser, ldapPassword, AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing);
                }
                else
                {
                    LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Binding as null user", LoggingLevel.Verbose);

                    rootDirectoryEntry = new DirectoryEntry(bindPath, null, null, AuthenticationTypes.Secure | AuthenticationTypes.Signing | AuthenticationTypes.Sealing);
                }
            }
            else
            {
                LoggingHelper.WriteMessage("Wad.Elbert.Bus.Repositories.AdHelperGetRootDirectoryEntry(Wad.Elbert.Data.LdapConfiguration): Binding a default DirectoryEntry", LoggingLevel.Verbose);

                // No path came from any source, so an entry with no path or credentials is
                // returned. The caller owns every returned entry and disposes it, as the using
                // blocks in this class do.
                rootDirectoryEntry = new DirectoryEntry();
            }

            return rootDirectoryEntry;

        }

        /// <summary>
        /// Writes each byte as a backslash and two uppercase hex digits, the octet-string form LDAP
        /// filters use to match binary attributes such as objectGUID. For example, {0x0A, 0xFF}
        /// gives "\0A\FF", and a 16-byte GUID gives 48 characters. An empty array gives an empty
        /// string; bytes must not be null.
        /// </summary>
        internal static string BuildFilterOctetString(byte[] bytes)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            for (int i = 0; i < bytes.Length; i++)
            {
                builder.AppendFormat("\\{0}", bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the full Value of the NTAccount the SID translates to, in DOMAIN\name form, or
        /// an empty string for a null SID. Translate throws when the SID cannot be mapped, and that
        /// exception is not caught here.
        /// </summary>
        internal static string ExtractNetBiosName(SecurityIdentifier securityIdentifier)
        {
            string domainName = string.Empty;

            if (securityIdentifier != null)
            {
                NTAccount account = securityIdentifier.Translate(typeof(NTAccount)) as NTAccount;
                if (account != null)
                {
                    domainName = account.Value;
                }
            }

            return domainName;
        }

        /// <summary>
        /// Normalizes each nonempty element in the caller's array in place, then concatenates the
        /// nonempty ones. A null array, or one whose elements are all null or empty, gives an empty
        /// string.
        /// </summary>
        internal static string CreateLdapFilter(string[] filters, LdapLogicalOperator ldapLogicalOperator)
        {
            if (filters != null)
            {
                for (int i = 0; i < filters.GetLength(0); i++)
                {
                    if (filters[i] != null && filters[i].Length > 0)
                    {
                        filters[i] = CreateValidLdapFilter(filters[i], ldapLogicalOperator);
                    }
                }

                // concatenate non-empty filters
                string combinedFilterValue = string.Empty;
                foreach (string currentFilter in filters)
                {
                    if (currentFilter != null && currentFilter.Length > 0)
                    {
                        combinedFilterValue += currentFilter;
                    }
                }

                // The number of array slots, not the number of nonempty filters, decides whether
                // to group. A single surviving filter still stays ungrouped because
                // CheckLdapLogicalOperator finds only one '(' in it.
                if (filters.GetLength(0) > 1)
                {
                    combinedFilterValue = CheckLdapLogicalOperator(combinedFilterValue, ldapLogicalOperator);
                }
                return combinedFilterValue;
        }

            return string.Empty;
        }

        /// <summary>
        /// Splitting on '(' gives more than two parts only when the text holds at least two '('
        /// characters. Only then is the operator added inside a new outer pair. With AND, "(a=1)"
        /// is returned unchanged and "(a=1)(b=2)" becomes "(&amp;(a=1)(b=2))". Because the test
        /// counts characters rather than groups, an existing group such as "(|(a=1)(b=2))" is
        /// wrapped again as "(&amp;(|(a=1)(b=2)))", which is still a valid filter.
        /// </summary>
        private static string CheckLdapLogicalOperator(string filter, LdapLogicalOperator ldapLogicalOperator)
        {
            if (filter != null)
            {
                if (filter.Split('(').GetLength(0) > 2)
                {
                    string logicalOperatorValue;

                    // Any value other than the three named members falls back to AND.
                    switch (ldapLogicalOperator)
                    {
                        case LdapLogicalOperator.AND:
                            logicalOperatorValue = "&";
                            break;
                        case LdapLogicalOperator.NOT:
                            logicalOperatorValue = "!";
                            break;
                        case LdapLogicalOperator.OR:
                            logicalOperatorValue = "|";
                            break;
                        default:
                            logicalOperatorValue = "&";
                            break;
                    }

                    filter = string.Format("({0}{1})", logicalOperatorValue, filter);
                }

                return filter;
            }

            return string.Empty;
        }

        /// <summary>
        /// Creates an ldap filter from a filter segment based on the specifified seperator.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>An ldap filter.</returns>
        private static string CreateValidLdapFilter(string filter, LdapLogicalOperator ldapLogicalOperator)
        {
            if (filter != null)
            {
                if (filter.Length > 0)
                {
                    // make sure it is wrapped in parentheses, e.g. "(attribute=valueToMatch)"
                    if (!filter.StartsWith("(") || !filter.EndsWith(")"))
                    {
                        filter = string.Format("({0})", filter);
                    }

                    // make sure it is properly delimited by logical operator, e.g. "(&(attribute=valueToMatch))"
                    if (!filter.StartsWith("(&") && !filter.StartsWith("(|") && !filter.StartsWith("(!"))
                    {
                        filter = CheckLdapLogicalOperator(filter, ldapLogicalOperator);
                    }
                }

                return filter;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and two hex
        /// digits, so input such as "a*" matches literally rather than as a wildcard. Since '('
        /// becomes "\28", an escaped value adds nothing to the parenthesis count
        /// CheckLdapLogicalOperator uses. Null passes through, and the callers' string.Format then
        /// inserts it as an empty value.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return value;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (char character in value)
            {
                switch (character)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }
            return builder.ToString();
        }
        #endregion
        /// <summary>
        /// Matches the Guid column against the GUID's byte-array form and returns null when no row
        /// matches. Nullable dates map DBNull to null, while the two id columns are cast straight
        /// to int. IsNew is set to false because the object mirrors a row that already exists.
        /// </summary>
        public User FindUserData(System.Guid guid)
        {
            using (IDataReader reader = User.FetchByParameter(User.Columns.Guid, SubSonic.Comparison.Equals, guid.ToByteArray()))
            {
                // The body returns on the first row, so at most one user is read even if several
                // rows share the GUID.
                while (reader.Read())
                {
                    User userData = new User();
                    userData.EnrollmentDate = reader[User.Columns.EnrollmentDate] == System.DBNull.Value ? default(System.DateTime?) : (System.DateTime?)reader[User.Columns.EnrollmentDate];
                    userData.Guid = reader[User.Columns.Guid] as System.Byte[];
                    userData.LockoutDate = reader[User.Columns.LockoutDate] == System.DBNull.Value ? default(System.DateTime?) : (System.DateTime?)reader[User.Columns.LockoutDate];
                    userData.LdapConfigurationId = (int)reader[User.Columns.LdapConfigurationId];
                    userData.UserID = (int)reader[User.Columns.UserID];
                    userData.IsNew = false;

                    return userData;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps one entry for each configuration whose search found at least one match on the mail
        /// attribute. An empty list comes back when the resource has no configurations or nothing
        /// matched.
        /// </summary>
        public System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> FindUserByEmailAddress(string emailAddress, int ldapConfigurationResourceId)
        {
            System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> ldapUserResults = new System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>>();

            LdapConfigurationRepository ldapRepository = new LdapConfigurationRepository();
            LdapConfigurationCollection resourceLdapConfigurations = ldapRepository.FindByResourceId(ldapConfigurationResourceId);

            LoggingHelper.WriteMessage(string.Format("AdHelper.FindUserByEmailAddress(): configurations is {0}null; configurations.Count: {1}", resourceLdapConfigurations != null ? "not " : string.Empty, resourceLdapConfigurations != null ? resourceLdapConfigurations.Count.ToString() : "Undefined"), LoggingLevel.Verbose);

            if (resourceLdapConfigurations != null && resourceLdapConfigurations.Count > 0)
            {
                foreach (LdapConfiguration currentLdapConfiguration in resourceLdapConfigurations)
                {
                    // A size limit of 0 makes GetAdUsers page through all matches. GetAdUsers
                    // returns null when nothing matches, and the test below drops those results.
                    UserLdapConfiguration<System.DirectoryServices.SearchResultCollection> ldapUserResult = GetAdUsers(string.Format("mail={0}", EscapeLdapFilterValue(emailAddress)), 0, currentLdapConfiguration);
                    LoggingHelper.WriteMessage(string.Format("AdHelper.FindUserByEmailAddress(): result is {0}null", ldapUserResult != null ? "not " : string.Empty), LoggingLevel.Verbose);

                    if (ldapUserResult != null)
                    {
                        LoggingHelper.WriteMessage("AdHelper.FindUserByEmailAddress(): Adding result to collection", LoggingLevel.Verbose);
                        ldapUserResults.Add(ldapUserResult);
                    }
                }
            }
            return ldapUserResults;
        }

        /// <summary>
        /// Follows the same flow as FindUserByEmailAddress, matching userPrincipalName instead of
        /// mail.
        /// </summary>
        public System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> FindUserByUpn(string userPrincipalName, int ldapConfigurationResourceId)
        {
            System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> ldapUserResults = new System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>>();

            LdapConfigurationRepository ldapRepository = new LdapConfigurationRepository();
            LdapConfigurationCollection resourceLdapConfigurations = ldapRepository.FindByResourceId(ldapConfigurationResourceId);

            LoggingHelper.WriteMessage(string.Format("AdHelper.FindUserByUpn(): configurations is {0}null; configurations.Count: {1}", resourceLdapConfigurations != null ? "not " : string.Empty, resourceLdapConfigurations != null ? resourceLdapConfigurations.Count.ToString() : "Undefined"), LoggingLevel.Verbose);

            if (resourceLdapConfigurations != null && resourceLdapConfigurations.Count > 0)
            {
                foreach (LdapConfiguration currentLdapConfiguration in resourceLdapConfigurations)
                {
                    UserLdapConfiguration<System.DirectoryServices.SearchResultCollection> ldapUserResult = GetAdUsers(string.Format("userPrincipalName={0}", EscapeLdapFilterValue(userPrincipalName)), 0, currentLdapConfiguration);
                    LoggingHelper.WriteMessage(string.Format("AdHelper.FindUserByUpn(): result is {0}null", ldapUserResult != null ? "not " : string.Empty), LoggingLevel.Verbose);

                    if (ldapUserResult != null)
                    {
                        LoggingHelper.WriteMessage("AdHelper.FindUserByUpn(): Adding result to collection", LoggingLevel.Verbose);
                        ldapUserResults.Add(ldapUserResult);
                    }
                }
            }
            return ldapUserResults;
        }

        /// <summary>
        /// The configurations' bind paths, credentials and filters play no part in this search.
        /// They only gate it, since having none gives an empty list, and the first configuration is
        /// paired with the result. The list holds at most one entry. It is empty when RootDSE lacks
        /// configurationNamingContext, no crossRef matches the domain, or no person matches.
        /// </summary>
        public System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> FindUserBySamAccountName(string domain, string sAMAccountName, int ldapConfigurationResourceId)
        {
            System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> ldapUserResults = new System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>>();

            LdapConfigurationRepository ldapRepository = new LdapConfigurationRepository();
            LdapConfigurationCollection resourceLdapConfigurations = ldapRepository.FindByResourceId(ldapConfigurationResourceId);

            if (resourceLdapConfigurations != null && resourceLdapConfigurations.Count > 0)
            {
                // The serverless RootDSE path reads the process's own domain under its own
                // identity. Its configurationNamingContext locates the Partitions container, whose
                // crossRef objects map NetBIOS names to naming contexts.
                using (System.DirectoryServices.DirectoryEntry rootDirectoryEntry = new System.DirectoryServices.DirectoryEntry("LDAP://RootDSE"))
                {
                    if (rootDirectoryEntry.Properties.Contains("configurationNamingContext"))
                    {
                        using (System.DirectoryServices.DirectoryEntry partitionsDirectoryEntry = new System.DirectoryServices.DirectoryEntry(string.Format("LDAP://cn=Partitions,{0}", rootDirectoryEntry.Properties["configurationNamingContext"].Value)))
                        {
                            using (System.DirectoryServices.DirectorySearcher partitionSearcher = new System.DirectoryServices.DirectorySearcher(partitionsDirectoryEntry)
                            {
                                Filter = string.Format("(&(objectCategory=crossRef)(nETBIOSName={0}))", EscapeLdapFilterValue(domain)),
                                SearchScope = System.DirectoryServices.SearchScope.Subtree,
                                PropertiesToLoad = { "ncName" }
                            })
                            using (System.DirectoryServices.SearchResultCollection partitionSearchResults = partitionSearcher.FindAll())
                            {
                                // Only the first crossRef is used, and these checks keep a missing
                                // or empty ncName away from the indexer and ToString.
                                if (partitionSearchResults.Count > 0 && partitionSearchResults[0].Properties.Contains("ncName") && partitionSearchResults[0].Properties["ncName"].Count > 0 && partitionSearchResults[0].Properties["ncName"][0] != null)
                                {
                                    string ncName = partitionSearchResults[0].Properties["ncName"][0].ToString();

                                    // ncName is the domain's distinguished name, so the searcher's
                                    // default subtree scope covers that whole domain.
                                    using (System.DirectoryServices.DirectoryEntry directoryEntry = new System.DirectoryServices.DirectoryEntry(string.Format("LDAP://{0}", ncName)))
                                    using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(directoryEntry)
                                    {
                                        Filter = string.Format("(&(objectCategory=person)(sAMAccountName={0}))", EscapeLdapFilterValue(sAMAccountName))
                                    })
                                    {
                                        // This collection is not in a using block: when it has
                                        // entries it goes into the returned list for the caller to
                                        // dispose, and when empty it is disposed right here.
                                        System.DirectoryServices.SearchResultCollection searchResults = searcher.FindAll();

                                        if (searchResults.Count > 0)
                                        {
                                            ldapUserResults.Add(new UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>(searchResults, resourceLdapConfigurations[0]));
                                        }
                                        else
                                        {
                                            searchResults.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return ldapUserResults;
        }

        /// <summary>
        /// Persists through the User's own Save and returns the same instance.
        /// </summary>
        public User Save(User user)
        {
            user.Save();

            return user;
        }

        /// <summary>
        /// Runs one paged search per configuration and loads only the named properties. Unlike
        /// GetAdUsers, it keeps an entry even when a search found nothing, so each configuration
        /// yields one item and every collection is left for the caller to dispose. A null
        /// propertiesToLoad throws in the loop.
        /// </summary>
        private System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> ProcessDirectorySearch(LdapConfigurationCollection resourceLdapConfigurations, string ldapSearchFilter, string[] propertiesToLoad, int activeDirectorySearchPageSize)
        {
            System.Collections.Generic.List<UserLdapConfiguration<System.DirectoryServices.SearchResultCollection>> localLdapUserResults = new System.Collections.Generic.List<UserLdapConfiguration<SearchResultCollection>>();

            if (resourceLdapConfigurations != null)
            {
                foreach (LdapConfiguration currentLdapConfiguration in resourceLdapConfigurations)
                {
                    using (DirectoryEntry directory = GetDirectoryEntry(currentLdapConfiguration))
                    {
                        using (DirectorySearcher searcher = GetDirectorySearcher(directory, currentLdapConfiguration, ldapSearchFilter, activeDirectorySearchPageSize, 0))
                        {
                            foreach (string property in propertiesToLoad)
                            {
                                searcher.PropertiesToLoad.Add(property);
                            }

                            localLdapUserResults.Add(new UserLdapConfiguration<SearchResultCollection>(searcher.FindAll(), currentLdapConfiguration));
                        }
                    }
                }
            }
            return localLdapUserResults;
        }

        /// <summary>
        /// Builds one OR filter matching any of the users by objectGUID. Two users give
        /// "(|(objectGUID=&lt;octets1&gt;)(objectGUID=&lt;octets2&gt;))", and one user gives a
        /// single ungrouped term. A null or empty collection gives an empty string.
        /// </summary>
        private string BuildLdapUserSearchFilter(UserCollection users)
        {
            if (users != null && users.Count > 0)
            {
                string[] userSearchFilterElements = new string[users.Count];
                int userIndex = 0;
                foreach (Wad.Elbert.Data.User user in users)
                {
                    // Keeps writes inside the array sized from Count.
                    if (userIndex < userSearchFilterElements.GetLength(0))
                    {
                        userSearchFilterElements[userIndex] = string.Format("objectGUID={0}", BuildFilterOctetString(user.Guid));
                    }

                    userIndex++;
                }
                return CreateLdapFilter(userSearchFilterElements, LdapLogicalOperator.OR);
            }

            return string.Empty;
        }

        /// <summary>
        /// FindOne returns null when nothing matches, and the wrapper is still created, so its
        /// result may be null.
        /// </summary>
        private UserLdapConfiguration<SearchResult> GetAdUser(string filter, LdapConfiguration ldapConfiguration)
        {
            using (DirectoryEntry directory = GetDirectoryEntry(ldapConfiguration))
            {
                using (DirectorySearcher searcher = GetDirectorySearcher(directory, ldapConfiguration, filter))
                {
                    return new UserLdapConfiguration<SearchResult>(searcher.FindOne(), ldapConfiguration);
                }
            }
        }

        /// <summary>
        /// Caps the search at iSizeLimit entries when it is positive, and otherwise pages at 1000.
        /// Only a collection with at least one entry is returned. An empty one is disposed here and
        /// null is returned, so callers detect "no match" by null alone.
        /// </summary>
        private UserLdapConfiguration<SearchResultCollection> GetAdUsers(string filter, int iSizeLimit, LdapConfiguration ldapConfiguration)
        {
            LoggingHelper.WriteMessage("AdHelper.GetAdUsers(string, int, LdapConfiguration): start", LoggingLevel.Verbose);
            LoggingHelper.WriteMessage(string.Format("AdHelper.GetAdUsers(string, int, LdapConfiguration): filter: {0}; iSizeLimit: {1}", filter, iSizeLimit), LoggingLevel.Verbose);
            LoggingHelper.WriteMessage(string.Format("AdHelper.GetAdUsers(string, int, LdapConfiguration): ldapConfiguration ID: {0}; ldapConfiguration BindPath: {1}; ldapConfiguration Filter: {2}; ldapConfiguration Username: {3}", ldapConfiguration.LdapConfigurationId, ldapConfiguration.BindPath, ldapConfiguration.Filter, ldapConfiguration.Username), LoggingLevel.Verbose);
            using (DirectoryEntry directory = GetDirectoryEntry(ldapConfiguration))
            {
                LoggingHelper.WriteMessage(string.Format("AdHelper.GetAdUsers(string, int, LdapConfiguration): DirectoryEntry is {0}null", directory != null ? "not " : string.Empty), LoggingLevel.Verbose);
                using (DirectorySearcher searcher = GetDirectorySearcher(directory, ldapConfiguration, filter, 1000, iSizeLimit))
                {
                    LoggingHelper.WriteMessage(string.Format("AdHelper.GetAdUsers(string, int, LdapConfiguration): DirectorySearcher is {0}null", searcher != null ? "not " : string.Empty), LoggingLevel.Verbose);

                    UserLdapConfiguration<SearchResultCollection> results = new UserLdapConfiguration<SearchResultCollection>(searcher.FindAll(), ldapConfiguration);
                    LoggingHelper.WriteMessage(string.Format("AdHelper.GetAdUsers(string, int, LdapConfiguration): userLdapConfig.User is {0}null; userLdapConfig.User.Count: {1}", results.User != null ? "not " : string.Empty, results.User != null ? results.User.Count.ToString() : "Undefined"), LoggingLevel.Verbose);
                    if (results.User != null && results.User.Count > 0)
                    {
                        return results;
                    }
                    if (results.User != null)
                    {
                        results.User.Dispose();
                    }
                }
            }
            return null;
        }
    }
}
