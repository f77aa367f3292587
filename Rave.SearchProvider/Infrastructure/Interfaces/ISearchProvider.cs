using rage.ToolLib;

namespace Rave.SearchProvider.Infrastructure.Interfaces
{
    /// <summary>
    /// Searches one kind of thing (objects of a type, built waves, wave folders, banks) for a
    /// text; the results are kept in SearchResults.
    /// </summary>
    public interface ISearchProvider<T>
    {
        /// <summary>
        /// What is searched; the find-object request names it as the type of a result.
        /// </summary>
        string ObjectType { get; }

        /// <summary>
        /// False while a search runs.
        /// </summary>
        bool IsReady { get; }

        ObservableSortedSet<T> SearchResults { get; }

        /// <summary>
        /// Null when the text is no hash in a name-hash search.
        /// </summary>
        ObservableSortedSet<T> Search(string searchString, SearchArguments args);
    }
}
