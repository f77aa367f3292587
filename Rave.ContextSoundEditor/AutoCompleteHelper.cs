namespace Rave.ContextSoundEditor
{
    #region Dependencies 

    using System.Linq;
    using System;
    using System.Collections.Generic;

    using Rave.Instance;
    using Rave.Types.Infrastructure.Interfaces.Objects;

    #endregion

    /// <summary>
    /// This class provides the functionality to search for object names in 
    /// the current RaveInstance.ObjectLookupTables
    /// </summary>
    public class AutoCompleteHelper
    {
        #region Methods

        #region Public Methods

        /// <summary>
        /// This method returns the names of the objects in the current RaveInstance.ObjectLookupTables
        /// that belong to the given episode, optionally restricted to the allowed type names.
        /// </summary>
        /// <param name="allowedTypes">The allowed type names, or null for all types</param>
        /// <param name="episode">The current episode</param>
        /// <returns>Names of the matching objects</returns>
        public static IEnumerable<string> GetObjectNames(IList<string> allowedTypes, string episode)
        {
            // The core episode is looked up under the name "BASE"; this must run before either
            // branch so both filter on the mapped name. A null episode throws here.
            if (episode.Equals("CORE", StringComparison.InvariantCultureIgnoreCase))
            {
                episode = "BASE";
            }

            if (allowedTypes != null)
            {
                // The table's episode key is compared against the episode with underscores removed
                // and surrounding spaces trimmed, so "BASE" and names written with underscores
                // still match; the unfiltered branch below compares each object's own episode
                // unchanged instead.
                return RaveInstance.ObjectLookupTables
                    .Where(
                        table => table.Key.Episode.Equals(episode.Replace("_", String.Empty).Trim(),
                            StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(table => table.Value, (table, kvp) => new { table, kvp })
                    .Where(e => allowedTypes.Contains(e.kvp.Value.TypeName))
                    .Select(e => e.kvp.Value.Name);
            }

            // Every object is cast to IEpisodable, so an object not implementing it throws when
            // the sequence is enumerated, not when this method returns.
            return
                RaveInstance.ObjectLookupTables.SelectMany(
                    table => table.Value, (table, kvp) => new { table, kvp })
                    .Where(e => ((IEpisodable)e.kvp.Value).Episode.Equals(
                        episode, StringComparison.InvariantCultureIgnoreCase))
                    .Select(e => e.kvp.Value.Name);
        }

        /// <summary>
        /// Same as the overload above, but narrowed to one object type; a null type returns all
        /// objects in the episode.
        /// </summary>
        public static IEnumerable<string> GetObjectNames(string type, string episode)
        {
            if (episode.Equals("CORE", StringComparison.InvariantCultureIgnoreCase))
            {
                episode = "BASE";
            }

            if (type != null)
            {
                return RaveInstance.ObjectLookupTables
                    .Where(
                        table => table.Key.Episode.Equals(episode.Replace("_", String.Empty).Trim(),
                            StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(table => table.Value, (table, kvp) => new { table, kvp })
                    .Where(e => type.Equals(e.kvp.Value.Type, StringComparison.InvariantCultureIgnoreCase))
                    .Select(e => e.kvp.Value.Name);
            }

            return RaveInstance.ObjectLookupTables.SelectMany(table => table.Value, (table, kvp) => new { table, kvp })
                .Where(e => ((IEpisodable)e.kvp.Value).Episode.Equals(
                    episode, StringComparison.InvariantCultureIgnoreCase))
                .Select(e => e.kvp.Value.Name);
        }
        #endregion
        #endregion
    }
}
