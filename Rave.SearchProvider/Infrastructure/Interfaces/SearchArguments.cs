using System.Collections.Generic;
using System.Linq;

namespace Rave.SearchProvider.Infrastructure.Interfaces
{
    /// <summary>
    /// How a search matches: by the options the search box offers ("Search Names", "Search Name
    /// Hash", "Exact Name Match", "Case Sensitive", "Multi Term Search", "Use Regular
    /// Expressions"), or set one by one.
    /// </summary>
    public class SearchArguments
    {
        public SearchArguments()
        {
        }

        public SearchArguments(IEnumerable<string> selectedOptions)
        {
            List<string> options = selectedOptions.ToList();
            ShouldOnlySearchNames = options.Contains("Search Names");
            SearchNameHash = options.Contains("Search Name Hash");
            ExactNameMatch = options.Contains("Exact Name Match");
            IsCaseSensitive = options.Contains("Case Sensitive");
            MultiTermSearch = options.Contains("Multi Term Search");
            RegexMode = options.Contains("Use Regular Expressions");
        }

        /// <summary>
        /// Matches names only; else an object's whole XML is searched.
        /// </summary>
        public bool ShouldOnlySearchNames { get; set; }

        /// <summary>
        /// The text is a name hash, decimal or hex.
        /// </summary>
        public bool SearchNameHash { get; set; }

        public bool ExactNameMatch { get; set; }
        public bool IsCaseSensitive { get; set; }

        /// <summary>
        /// Every space-separated word must match.
        /// </summary>
        public bool MultiTermSearch { get; set; }

        /// <summary>
        /// The text is a regular expression.
        /// </summary>
        public bool RegexMode { get; set; }
    }
}
