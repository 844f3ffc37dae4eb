using System.Data;
using Wad.Elbert.Data;
using SubSonic;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    /// <summary>
    /// Contains methods for querying the LdapConfiguration table in the Elbert database.
    /// </summary>
    public class LdapConfigurationRepository
    {
        #region Public Methods

        /// <summary>
        /// Finds a LdapConfigurationCollection based on a specific resource.
        /// </summary>
        /// <param name="resourceId">The ID of the resource.</param>
        /// <returns></returns>
        public LdapConfigurationCollection FindByResourceId(int resourceId)
        {
            // Returns an empty collection, never null, when the resource has no linked
            // configurations. One entry is added per link row, so a configuration linked twice
            // appears twice.
            LoggingHelper.WriteMessage("LdapConfigurationRepository.FindByResourceId(int): start", LoggingLevel.Verbose);

            LdapConfigurationCollection collection = new LdapConfigurationCollection();

            LdapConfigurationResourceRepository repo = new LdapConfigurationResourceRepository();
            LdapConfigurationResourceCollection configurationResources = repo.FindAllByResource(resourceId);

            // FindAllByResource returns null when the query yields no reader, so both null and
            // empty results are skipped here.
            if (configurationResources != null && configurationResources.Count > 0)
            {
                foreach (Wad.Elbert.Data.LdapConfigurationResource configurationResource in configurationResources)
                {
                    collection.Add(configurationResource.LdapConfiguration);
                }
            }

            LoggingHelper.WriteMessage("LdapConfigurationRepository.FindByResourceId(int): end", LoggingLevel.Verbose);

            return collection;
        }

        #endregion
    }

    /// <summary>
    /// Contains methods for querying the LdapConfigurationResource table in the Elbert database.
    /// </summary>
    public class LdapConfigurationResourceRepository
    {
        #region Public Methods

        /// <summary>
        /// Finds all LdapConfigurationResources for a specific resource.
        /// </summary>
        /// <param name="resourceId">The ID of the resource.</param>
        /// <returns></returns>
        public LdapConfigurationResourceCollection FindAllByResource(int resourceId)
        {
            LoggingHelper.WriteMessage("LdapConfigurationResourceRepository.FindAllByResource(int): start", LoggingLevel.Verbose);

            // Stays null only if the reader is null; otherwise the result is a collection,
            // possibly empty. Callers must handle both cases.
            LdapConfigurationResourceCollection collection = null;

            using (IDataReader reader = new Query(Wad.Elbert.Data.LdapConfigurationResource.Schema)
                .AddWhere(Wad.Elbert.Data.LdapConfigurationResource.Columns.ResourceId, resourceId)
                .ExecuteReader())
            {
                if (reader != null)
                {
                    collection = new LdapConfigurationResourceCollection();
                    // LoadAndCloseReader closes the reader itself; the using block still releases
                    // it if loading throws.
                    collection.LoadAndCloseReader(reader);
                }
            }

            LoggingHelper.WriteMessage("LdapConfigurationResourceRepository.FindAllByResource(int): end", LoggingLevel.Verbose);

            return collection;
        }

        #endregion
    }
}
