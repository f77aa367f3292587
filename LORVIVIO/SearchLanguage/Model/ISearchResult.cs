namespace LORVIVIO.SearchLanguage.Model
{
    /// <summary>
    /// One hit of a search, shown to the user as Text.
    /// </summary>
    public interface ISearchResult
    {
        string Text { get; }
    }

    /// <summary>
    /// A model that search terms can be evaluated against.
    /// </summary>
    public interface IBooleanTermEvaluator
    {
    }
}
