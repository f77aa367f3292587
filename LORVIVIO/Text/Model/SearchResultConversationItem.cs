using System;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Search hit pointing at one conversation. It keeps only the conversation's index, root name
    /// and dialogue path, not the conversation itself.
    /// </summary>
    public class SearchResultConversationItem : LORVIVIO.SearchLanguage.Model.ISearchResult
    {

        #region Fields

        /// <summary>
        /// Private field containing the conversation index.
        /// </summary>
        private int _conversationIndex;

        /// <summary>
        /// Private field containing the parent conversation root name.
        /// </summary>
        private string _conversationRoot;

        /// <summary>
        /// Private field containing the absolute path to the dialogue the conversation belongs to.
        /// </summary>
        private string _path;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor taking a conversation. Private so it can only be created
        /// via the static Create() method.
        /// </summary>
        private SearchResultConversationItem(Conversation conversation)
        {
            // The index is taken once here, so it does not follow later reordering of the
            // dialogue's conversations.
            _conversationIndex = conversation.Dialogue.Conversations.IndexOf(conversation);
            _conversationRoot = conversation.Root;
            _path = conversation.Dialogue.BaseURI;
        }

        #endregion

        #region Properties

        public int ConversationIndex
        {
            get { return _conversationIndex; }
        }

        public string ConversationRoot
        {
            get { return _conversationRoot; }
        }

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
            // For example, path "a.dlg" and root "Intro" give "a.dlg [Intro]".
            get { return _path + " [" + _conversationRoot + "]"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only this assembly can create instances, and only from a conversation.
        /// </summary>
        internal static SearchResultConversationItem Create(Conversation conversation)
        {
            return new SearchResultConversationItem(conversation);
        }
        #endregion

    }

} // LORVIVIO.Text.Model namespace
