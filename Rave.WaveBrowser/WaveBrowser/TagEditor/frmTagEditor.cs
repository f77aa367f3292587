/*
 * A dialog for editing one tag's per-platform values across one or more tree nodes. Each public
 * constructor chains to the private one, fills the tags list with TagData records (one per parent
 * node, or one built from an existing TagNode), then calls InitControls to build one row per
 * platform: a label, an include checkbox and a value textbox. Typing copies the text into every
 * record's CurrentValues, and checkboxes enable the textbox in their row. On Ok, the checked
 * platforms are compared with each record's original platforms and values to build add, modify and
 * delete actions, which are logged one by one for a single tag or wrapped into one bulk action for
 * several.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Enums;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using Rave.WaveBrowser.UserActions;

namespace Rave.WaveBrowser.WaveBrowser.TagEditor
{
	public class frmTagEditor : Form
	{
		// Private data members
		private readonly IActionLog m_actionLog = null;

		/// <summary>
		/// One entry per edited node; records made for new tags start with no original platforms or
		/// values.
		/// </summary>
		private readonly IList<TagData> tags = null;
		private readonly TagEditorMode tagEditorMode = TagEditorMode.SingleTag;
		private readonly TagType tagTypeMode = TagType.Unknown;
		/// <summary>
		/// Starting text for the name combo: "voice" for voice-type editors, the existing tag's
		/// name when editing a TagNode, otherwise null.
		/// </summary>
		private readonly String originalName = null;
		private readonly IWaveBrowser m_waveBrowser = null;

		private Button btnCancel;
		private Button btnOk;
		private ComboBox cbTagName;
		private System.ComponentModel.IContainer components = null;
		private Label label2;
		private Panel m_PlatformPanel;
		private ToolTip m_ToolTip;


		// Public data structures
		public enum TagEditorMode
		{
			SingleTag,		// Editing occurance of one tag
			MultipleTags	// Editintg occurance of more than one tag
		}


		// Constructors
		public frmTagEditor(EditorTreeNode parentNode, Infrastructure.Interfaces.IActionLog actionLog, TagType tagTypeMode, Infrastructure.Interfaces.IWaveBrowser waveBrowser)
			: this(actionLog, waveBrowser, tagTypeMode)
		{
			// Creating a new tag under one node: the record has no TagNode, so the name combo
			// stays editable.
			tagEditorMode = TagEditorMode.SingleTag;
			InitTagData(parentNode);
			InitControls();
		}

		public frmTagEditor(IList<EditorTreeNode> parentNodes, Infrastructure.Interfaces.IActionLog actionLog, TagType tagTypeMode, Infrastructure.Interfaces.IWaveBrowser waveBrowser)
			: this(actionLog, waveBrowser, tagTypeMode)
		{
			// A list holding a single node is treated exactly like the single-node constructor.
			tagEditorMode = parentNodes.Count() > 1 ? TagEditorMode.MultipleTags : TagEditorMode.SingleTag;
			foreach (var parentNode in parentNodes)
			{
				InitTagData(parentNode);
			}
			InitControls();
		}

		public frmTagEditor(TagNode node, Infrastructure.Interfaces.IActionLog actionLog, Infrastructure.Interfaces.IWaveBrowser waveBrowser)
			: this(actionLog, waveBrowser, TagType.Unknown)
		{
			tagEditorMode = TagEditorMode.SingleTag;

			// The chained constructor ran with TagType.Unknown, so originalName is still null here
			// and is taken from the tag itself.
			originalName = node.GetTagName();
			var tagData = new TagData
							  {
								  CurrentValues = new Dictionary<string, string>(),
								  OriginalPlatforms = node.GetPlatforms(),
								  OriginalValues = new Dictionary<string, string>(),
								  ParentNode = node.Parent as EditorTreeNode,
								  TagNode = node
							  };
			// Both dictionaries start with the same value for each platform, so on Ok a platform
			// counts as modified only if its textbox text was changed.
			foreach (var platform in tagData.OriginalPlatforms)
			{
				tagData.CurrentValues.Add(platform, node.GetCurrentValue(platform));
				tagData.OriginalValues.Add(platform, node.GetCurrentValue(platform));
			}
			tags.Add(tagData);
			InitControls();
		}

		private frmTagEditor(Infrastructure.Interfaces.IActionLog actionLog, Infrastructure.Interfaces.IWaveBrowser waveBrowser, TagType tagTypeMode)
		{
			m_actionLog = actionLog;
			m_waveBrowser = waveBrowser;
			this.tagTypeMode = tagTypeMode;

			// Created before any public constructor body runs, because those bodies add records to
			// it.
			tags = new List<TagData>();
			originalName = tagTypeMode == TagType.Voice ? "voice" : null;

			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		
		// Class methods
		// PURPOSE: Adds information of the tag which we are about to edit
		// PARAM: [in] parentNode; parent node of the siblings objects
		private void InitTagData(EditorTreeNode parentNode)
		{
			// With no original platforms, every platform checked on Ok becomes an add for this
			// node.
			var tagData = new TagData
							  {
								  CurrentValues = new Dictionary<string, string>(),
								  OriginalPlatforms = new List<String>(),
								  OriginalValues = new Dictionary<string, string>(),
								  ParentNode = parentNode
							  };
			tags.Add(tagData);
		}

		// PURPOSE: initializes all components in this window
		private void InitControls()
		{
			// On right click on the Tag or the Attribute this window is invoked
			if ((tagEditorMode == TagEditorMode.SingleTag) && (tags[0].TagNode != null))
			{
				// An existing tag keeps its name; only its platform values can change.
				cbTagName.Enabled = false;
			}

			// Sets merge platforms from all nodes, so a platform shared by several nodes gets a
			// single row.
			var allPlatforms = new HashSet<string>();
			var originalPlatforms = new HashSet<string>();

			// We need to know which platforms are available in total
			foreach (var tagData in tags)
			{
				foreach (string platform in tagData.ParentNode.GetPlatforms())
				{
					allPlatforms.Add(platform);
				}
				foreach (string platform in tagData.OriginalPlatforms)
				{
					originalPlatforms.Add(platform);
				}
			}


			// Vertical offset of the current row; rows are 25 px apart from 5, so the third row
			// sits at 55.
			int i = 5;
			foreach (string platformToAdd in allPlatforms)
			{
				string p = platformToAdd;
				m_PlatformPanel.Controls.Add(new Label { Text = p, Top = i, Height = 20, Left = 0, Width = 100 });
				// Checkbox and textbox both get the same string instance p as Tag, which is how
				// cbIncluded_CheckedChanged pairs them.
				var cb = new CheckBox { Top = i, Height = 20, Left = 105, Width = 20, Tag = p };
				cb.CheckedChanged += cbIncluded_CheckedChanged;

				// For multiple tags, tags[0].TagNode is always null
				if (((tagEditorMode == TagEditorMode.SingleTag) && (tags[0].TagNode == null)) || 
					 (originalPlatforms.Count() == 0))
				{
					// For new tags, or when nothing was stored before, the default is the
					// browser's active platform; "All" checks every row.
					if ((ctrlWaveBrowser.ActivePlatform == "All") || 
						 (ctrlWaveBrowser.ActivePlatform == p))
					{
						cb.Checked = true;
					}
				}
				else
				{
					// For an existing tag, the checkboxes mirror the platforms it already has.
					if (originalPlatforms.Contains(p))
					{
						cb.Checked = true;
					}
				}
				
				
				m_PlatformPanel.Controls.Add(cb);

				var textbox = new TextBox { Top = i, Height = 20, Left = 130, Width = 200, Tag = p };
				textbox.TextChanged += txtValue_TextChanged;
				// In multiple-tag mode every textbox starts disabled and is only enabled by
				// toggling its checkbox.
				if (cb.Checked && (tagEditorMode == TagEditorMode.SingleTag))
				{
					textbox.Enabled = true;
					// If this is editing existing tag, values will not be null
					if (tags[0].TagNode != null)
					{
						// Setting Text raises txtValue_TextChanged, which writes the same value
						// into CurrentValues, so an untouched value produces no modify.
						textbox.Text = tags[0].OriginalValues[p];
					}
					// Support for creating new tags
					else
					{
						if (tagTypeMode == TagType.Voice)
						{
							// A new voice tag defaults to the parent object's name, which also
							// reaches CurrentValues through TextChanged and becomes the added
							// value.
							textbox.Text = tags[0].ParentNode.GetObjectName();
						}
					}
				}
				else
				{
					textbox.Enabled = false;
				}
				
				
				m_PlatformPanel.Controls.Add(textbox);

				i += 25;
			}

			foreach (string waveAttribute in Configuration.WaveAttributes)
			{
				cbTagName.Items.Add(waveAttribute);
			}
			// With no starting name, the first configured wave attribute is preselected.
			cbTagName.Text = String.IsNullOrEmpty(originalName) ? cbTagName.Items[0].ToString() : originalName;
		}


		// Standard Dotnet window stuff
		// ReSharper disable InconsistentNaming
		private void InitializeComponent()
		// ReSharper restore InconsistentNaming
		{
			components = new System.ComponentModel.Container();
			btnOk = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			label2 = new System.Windows.Forms.Label();
			cbTagName = new System.Windows.Forms.ComboBox();
			m_PlatformPanel = new System.Windows.Forms.Panel();
			m_ToolTip = new System.Windows.Forms.ToolTip(components);
			SuspendLayout();
			// 
			// btnOk
			// 
			btnOk.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnOk.Location = new System.Drawing.Point(112, 160);
			btnOk.Name = "btnOk";
			btnOk.TabIndex = 4;
			btnOk.Text = "Ok";
			btnOk.Click += btnOk_Click;
			// 
			// btnCancel
			// 
			btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(192, 160);
			btnCancel.Name = "btnCancel";
			btnCancel.TabIndex = 5;
			btnCancel.Text = "Cancel";
			btnCancel.Click += btnCancel_Click;
			// 
			// label2
			// 
			label2.Location = new System.Drawing.Point(8, 18);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(40, 16);
			label2.TabIndex = 8;
			label2.Text = "Name:";
			// 
			// cbTagName
			// 
			cbTagName.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			cbTagName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			cbTagName.Location = new System.Drawing.Point(64, 16);
			cbTagName.Name = "cbTagName";
			cbTagName.Size = new System.Drawing.Size(256, 21);
			cbTagName.TabIndex = 1;
			// 
			// m_PlatformPanel
			// 
			m_PlatformPanel.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			m_PlatformPanel.AutoScroll = true;
			m_PlatformPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			m_PlatformPanel.Location = new System.Drawing.Point(8, 48);
			m_PlatformPanel.Name = "m_PlatformPanel";
			m_PlatformPanel.Size = new System.Drawing.Size(344, 104);
			m_PlatformPanel.TabIndex = 9;
			m_ToolTip.SetToolTip(m_PlatformPanel, "Platform specific settings");
			// 
			// frmTagEditor
			// 
			AcceptButton = btnOk;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			BackColor = System.Drawing.SystemColors.Control;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(360, 190);
			ControlBox = false;
			Controls.Add(m_PlatformPanel);
			Controls.Add(cbTagName);
			Controls.Add(label2);
			Controls.Add(btnCancel);
			Controls.Add(btnOk);
			Name = "frmTagEditor";
			ShowInTaskbar = false;
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			Text = "Tag Editor";
			ResumeLayout(false);
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			// Closes without building any action, so nothing is logged.
			Close();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// The names of the checked platforms, read from the checkbox Tags.
			List<string> platforms = new List<string>();
			foreach (Control c in m_PlatformPanel.Controls)
			{
				// The panel also holds labels and textboxes, which are skipped.
				if (c.GetType() != typeof(CheckBox)) continue;

				if (((CheckBox)c).Checked)
				{
					platforms.Add(c.Tag.ToString());
				}
			}

			List<IUserAction> actions = new List<IUserAction>();

			foreach (var tagData in tags)
			{
				Dictionary<String, String> platformsAdd;
				Dictionary<String, String> platformsModify;


				platformsAdd = new Dictionary<string, string>();
				platformsModify = new Dictionary<string, string>();

				foreach (var platform in platforms)
				{
					if (!tagData.OriginalPlatforms.Contains(platform))
					{
						// A newly included platform with no typed value is added with an empty
						// string.
						platformsAdd.Add(platform, tagData.CurrentValues.ContainsKey(platform) ? tagData.CurrentValues[platform] : string.Empty);
					}
					else
					{
						// Modify only on a real change: original "a" and current "a" give nothing,
						// current "b" gives a modify to "b".
						if (tagData.OriginalValues[platform] != tagData.CurrentValues[platform])
						{
							platformsModify.Add(platform, tagData.CurrentValues[platform]);
						}
					}
				}

				// Platforms the node had before but that are now unchecked.
				var platformsDelete = tagData.OriginalPlatforms.Where(platform => !platforms.Contains(platform)).ToList();

				if (platformsAdd.Count > 0)
				{
					var addTag = new AddTagAction(new ActionParams(m_waveBrowser, tagData.ParentNode, null, null, null, m_actionLog, cbTagName.Text, new List<String>(platformsAdd.Keys), platformsAdd, null, null));
					// An action reaches the log or the bulk list only if its Action call returned
					// true.
					if (addTag.Action())
					{
						if (tagEditorMode == TagEditorMode.SingleTag)
						{
							m_actionLog.AddAction(addTag);
						}
						else
						{
							actions.Add(addTag);
						}
					}
				}
				if (platformsModify.Count > 0)
				{
					var modifyTag = new ModifyTagAction(new ActionParams(m_waveBrowser, tagData.ParentNode, tagData.TagNode, null, null, m_actionLog, cbTagName.Text, new List<String>(platformsModify.Keys), platformsModify, null, null));
					if (modifyTag.Action())
					{
						if (tagEditorMode == TagEditorMode.SingleTag)
						{
							m_actionLog.AddAction(modifyTag);
						}
						else
						{
							actions.Add(modifyTag);
						}
					}
				}
				// Records without a TagNode never delete, since there is no existing tag to remove
				// from.
				if (tagData.TagNode != null && platformsDelete.Count > 0)
				{
					var deleteTag = new DeleteTagAction(new ActionParams(m_waveBrowser, tagData.ParentNode, tagData.TagNode, null, null, null, tagData.TagNode.GetObjectName(), platformsDelete, null, null, null));
					if (deleteTag.Action())
					{
						if (tagEditorMode == TagEditorMode.SingleTag)
						{
							m_actionLog.AddAction(deleteTag);
						}
						else
						{
							actions.Add(deleteTag);
						}
					}
				}
			}
			// Make mutiple actions useable
			if (actions.Any())
			{
				// Actions from several nodes are wrapped into one bulk action so the whole edit is
				// logged as a single entry.
				IUserAction combined = m_waveBrowser.CreateAction(ActionType.Bulk, new ActionParams(null, null, null, null, null, m_actionLog, null, null, null, new ArrayList(actions), null));
				if (combined.Action())
				{
					m_actionLog.AddAction(combined);
				}
			}
		}

		private void cbIncluded_CheckedChanged(object sender, EventArgs e)
		{
			// Enables or disables the textbox whose Tag is the same object as this checkbox's Tag.
			var checkBoxControl = (CheckBox)sender;
			foreach (Control c in m_PlatformPanel.Controls)
			{
				if ((c.GetType() == typeof(TextBox)) && (c.Tag == checkBoxControl.Tag))
				{
					c.Enabled = checkBoxControl.Checked;
				}
			}
		}

		void txtValue_TextChanged(object sender, EventArgs e)
		{
			var textbox = (TextBox)sender;
			
			// replace all spaces with underscores
			textbox.Text = textbox.Text.Replace(' ', '_');
			// The replacement above runs before the value is stored, so stored values never
			// contain spaces.
			String platform = textbox.Tag.ToString();

			foreach (var tagData in tags)
			{
				// One textbox per platform serves all nodes, so in multiple-tag mode every node
				// gets the same value.
				tagData.CurrentValues[platform] = textbox.Text;
			}
			// Replacing Text moves the caret to the start, so it is put back at the end for
			// continued typing.
			textbox.SelectionStart = textbox.Text.Length;
		}
	}
}
