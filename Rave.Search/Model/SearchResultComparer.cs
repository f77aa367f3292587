using System;
using System.Collections.Generic;

namespace Rave.Search.Model
{
    /// <summary>
    /// Orders results by name, then episode (case ignored), so a name found in two episodes is
    /// listed twice.
    /// </summary>
    public class SearchResultComparer : IComparer<SearchResult>
    {
        public int Compare(SearchResult x, SearchResult y)
        {
            int result = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : string.Compare(x.Episode, y.Episode, StringComparison.OrdinalIgnoreCase);
        }
    }
}
