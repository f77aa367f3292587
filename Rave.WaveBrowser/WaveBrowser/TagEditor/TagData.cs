using System.Collections.Generic;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.WaveBrowser.TagEditor
{
	/// <summary>
	/// Plain holder with no validation: every property may be null until set, and setters store the
	/// given reference as is, so a dictionary or list passed in stays shared with the caller.
	/// </summary>
	public class TagData
	{
		private TagNode _tagNode;
		private EditorTreeNode _parentNode;
		/// <summary>
		/// Kept separate from _currentValues so an edit can be compared against or reverted to the
		/// values from before editing.
		/// </summary>
		private IDictionary<string, string> _originalValues;
		private IDictionary<string, string> _currentValues;
		private IList<string> _originalPlatforms;

		/// <summary>
		/// Populated with the instance of the Tag that we are going to be editing
		/// </summary>
		public TagNode TagNode
		{
			get { return _tagNode; }
			set { _tagNode = value; }
		}

		/// <summary>
		/// The parent node of the Tag in the tree
		/// </summary>
		public EditorTreeNode ParentNode
		{
			get { return _parentNode; }
			set { _parentNode = value; }
		}

		/// <summary>
		/// The original set of values that the Tag contains
		/// </summary>
		public IDictionary<string, string> OriginalValues
		{
			get { return _originalValues; }
			set { _originalValues = value; }
		}

		/// <summary>
		/// The current set of values that the Tag contains
		/// </summary>
		public IDictionary<string, string> CurrentValues
		{
			get { return _currentValues; } 
			set { _currentValues = value; }
		}

		/// <summary>
		/// The original set of platforms of this tag
		/// </summary>
		public IList<string> OriginalPlatforms
		{
			get { return _originalPlatforms; }
			set { _originalPlatforms = value; }
		}
	}
}
