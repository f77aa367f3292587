using Rave.SearchProvider.Infrastructure.Interfaces;

namespace Rave.Search.Model
{
    /// <summary>
    /// A search: the text and how it matches.
    /// </summary>
    public class SearchModel
    {
        public SearchModel(string searchTerm, SearchArguments searchArguments)
        {
            SearchTerm = searchTerm;
            SearchArguments = searchArguments;
        }

        public string SearchTerm { get; private set; }

        public SearchArguments SearchArguments { get; private set; }
    }
}
