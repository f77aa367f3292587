namespace LORVIVIO.SearchLanguage.Model
{
    /// <summary>
    /// One hit of a search.
    /// </summary>
    public interface ISearchResult
    {
    }

    /// <summary>
    /// A model that search terms can be evaluated against.
    /// </summary>
    public interface IBooleanTermEvaluator
    {
    }
}
