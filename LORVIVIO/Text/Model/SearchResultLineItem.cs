using System;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Search hit for a single line. It keeps the line's position and owners, not the line itself.
    /// </summary>
    public class SearchResultLineItem : LORVIVIO.SearchLanguage.Model.ISearchResult
    {

        #region Fields

        /// <summary>
        /// Private field containing the audio filepath.
        /// </summary>
        private string _audioFilepath;

        /// <summary>
        /// Private field containing the conversation index.
        /// </summary>
        private int _conversationIndex;

        /// <summary>
        /// Private field containing the parent conversation root name.
        /// </summary>
        private string _conversationRoot;

        /// <summary>
        /// Private field containing the line index.
        /// </summary>
        private int _lineIndex;

        /// <summary>
        /// Private field containing the absolute path to the dialogue the line belongs to.
        /// </summary>
        private string _path;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor taking a line item. Private so it can only be created
        /// via the static Create() method.
        /// </summary>
        private SearchResultLineItem(ILine line)
        {
            _audioFilepath = line.AudioFilepath;
            // Both indexes are taken once at creation and do not follow later reordering of
            // conversations or lines.
            _conversationIndex = line.Conversation.Dialogue.Conversations.IndexOf(line.Conversation);
            _conversationRoot = line.Conversation.Root;
            // This is the line's position within its own conversation's Lines, not within the
            // whole dialogue.
            _lineIndex = line.Conversation.Lines.IndexOf(line);
            _path = line.Conversation.Dialogue.BaseURI;
        }

        #endregion

        #region Properties

        public string AudioFilepath
        {
            get { return _audioFilepath; }
        }        

        public int ConversationIndex
        {
            get { return _conversationIndex; }
        }

        public string ConversationRoot
        {
            get { return _conversationRoot; }
        }

        public int LineIndex
        {
            get { return _lineIndex; }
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
            // For example, path "a.dlg", root "Intro" and audio "x.wav" give "a.dlg
            // [Intro].x.wav".
            get { return _path + " [" + ConversationRoot + "]." + AudioFilepath; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only this assembly can create instances, and only from a line.
        /// </summary>
        internal static SearchResultLineItem Create(ILine line)
        {
            return new SearchResultLineItem(line);
        }
        #endregion

    }

} // LORVIVIO.Text.Model namespace
