namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Search hit for a whole dialogue. It keeps nothing but the dialogue's path.
    /// </summary>
    public class SearchResultDialogueItem : LORVIVIO.SearchLanguage.Model.ISearchResult
    {

        #region Fields

        private string _path;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor taking the dialogue path. Private so it can only be created
        /// via the static Create() method.
        /// </summary>
        private SearchResultDialogueItem(string path)
        {
            _path = path;
        }

        #endregion

        #region Properties

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Property for requesting an human readable representation of this specific
        /// search result.
        /// </summary>
        public string Text
        {
            // The readable text is the path itself, with nothing added.
            get { return _path; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the dialogue's BaseURI is kept, so the hit does not hold the dialogue object.
        /// </summary>
        internal static SearchResultDialogueItem Create(Dialogue dialogue)
        {
            return new SearchResultDialogueItem(dialogue.BaseURI);
        }
        #endregion

    }

} // LORVIVIO.Text.Model namespace
