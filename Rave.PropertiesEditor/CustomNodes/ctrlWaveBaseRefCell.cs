/*
 * Base for grid link cells that edit a wave or bank reference stored in an object's XML. Init
 * binds the cell to the object, parent node and field, looks the field node up by alias, and calls
 * the subclass's SetValue to show it. Drop takes a dragged WaveNode, rewrites the field node, and
 * moves the object from its old key to the new one in the shared WaveManager.WaveRefs map. It then
 * marks the object dirty and raises OnDrop. The Remove menu item empties the node and takes the
 * object out of that map. Keys are the bank path alone, or the bank path, a backslash and the wave
 * name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.PropertiesEditor.PropertiesTree.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Waves;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.PropertiesEditor.CustomNodes
{
	abstract class ctrlWaveBaseRefCell : DataGridViewLinkCell, IWaveRef
	{
		#region Protected Fields
		protected string m_alias;
		protected string m_bankPath;
		protected IFieldDefinitionInstance m_fieldInstance;
		protected XmlNode m_fieldNode;
		protected string m_waveName;
		protected IObjectInstance m_object;
		protected XmlNode m_parentNode;
		#endregion

		#region Public Methods
		public abstract void SetValue();

		public bool IsDefaultValue
		{
			// True when the field node is absent or its whole text equals the field's default.
			get { return m_fieldNode == null || m_fieldInstance.DefaultValue == m_fieldNode.InnerText; }
		}
		#endregion

		#region IWaveRef Members

		public event Action OnDrop;
		public void Drop(WaveNode wn)
		{
			// Read-only objects and null drops change nothing.
			if (m_object.IsReadOnly || wn == null) return;
			string oldWaveRefKey = m_waveName != null ? m_bankPath + "\\" + m_waveName : m_bankPath;
			if (WaveManager.WaveRefs.ContainsKey(oldWaveRefKey))
			{
				List<IObjectInstance> objs = WaveManager.WaveRefs[oldWaveRefKey];
				// Entries are matched by object name, so every entry with that name is removed.
				objs.RemoveAll(x => x.Name == m_object.Name);
			}
			m_bankPath = wn.GetBankPath();
			// The node is looked up again under the parent, as it may have been created or removed
			// since Init.
			m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
			if (m_fieldNode == null)
			{
				// A missing field gets a new element named by the alias, made in the bank's
				// document and appended to the object's node.
				var newFieldNode = m_object.Bank.Document.CreateElement(m_alias);
				m_object.Node.AppendChild(newFieldNode);
				m_fieldNode = newFieldNode;
			}
			// A node named BankName stores no wave, so m_waveName keeps its previous value, which
			// may be null.
			if (m_fieldNode.Name != "BankName")
			{
				m_waveName = wn.GetWaveName();
			}
			// An empty node gets WaveName then BankName, in that order, which is the layout
			// SetValue's WaveName branch expects.
			if (!m_fieldNode.HasChildNodes && m_waveName != null)
			{
				var element = m_fieldNode.OwnerDocument.CreateElement("WaveName");
				element.InnerText = m_waveName;
				m_fieldNode.AppendChild(element);
				element = m_fieldNode.OwnerDocument.CreateElement("BankName");
				element.InnerText = m_bankPath;
				m_fieldNode.AppendChild(element);
			}
			else
			{
				// An existing node is updated in place, following the same three layouts SetValue
				// reads.
				if (m_fieldInstance.Units == "BankRef")
				{
					m_fieldNode.InnerText = m_bankPath;
				}
				else if (m_fieldNode.ChildNodes[0].Name == "WaveName")
				{
					m_fieldNode.ChildNodes[0].InnerText = m_waveName;
					m_fieldNode.ChildNodes[1].InnerText = m_bankPath;
				}
				else if (m_fieldNode.ChildNodes[0].Name == "BankName")
				{
					m_fieldNode.ChildNodes[1].InnerText = m_waveName;
					m_fieldNode.ChildNodes[0].InnerText = m_bankPath;
				}
			}
			
			// Same key form as the removal above, e.g. bank "A\B" and wave "W" give "A\B\W".
			string path = m_bankPath;
			// BankRef- one of the children is null
			if (m_waveName != null)
			{
				path += "\\" + m_waveName;
			}
			SetValue();
			if (!WaveManager.WaveRefs.ContainsKey(path))
			{
				WaveManager.WaveRefs.Add(path, new List<IObjectInstance>());
			}
			WaveManager.WaveRefs[path].Add(m_object);
			m_object.MarkAsDirty();

			OnDrop();
		}

		public event Action<string, string> OnWaveRefAudition;
		#endregion

		public virtual void Init(IObjectInstance obj, XmlNode parent, IFieldDefinitionInstance field, string fieldAlias)
		{
			m_object = obj;
			m_parentNode = parent;
			m_fieldInstance = field;
			// An empty alias falls back to the field's own name.
			m_alias = string.IsNullOrEmpty(fieldAlias) ? field.Name : fieldAlias;
			m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, parent);
			
			SetValue();

			ContextMenuStrip cm = new System.Windows.Forms.ContextMenuStrip();
			// Audition is always offered; Remove only for editable objects.
			cm.Items.Add("Audition Wave", null, On_Audition);
			{
				if (!obj.IsReadOnly)
				{
					cm.Items.Add("Remove", null, On_Remove);
				}	
			}
			ContextMenuStrip = cm;
		}

		#region Overrides
		/// <summary>
		/// References to the object and its XML are dropped before the base cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			m_object = null;
			m_parentNode = null;
			m_fieldNode = null;
			m_fieldInstance = null;
			base.Dispose(disposing);
		}
		#endregion

		#region Handlers
		private void On_Audition(object sender, System.EventArgs e)
		{
			// Audition fires only when both a bank and a wave are known.
			if (OnWaveRefAudition != null && !string.IsNullOrEmpty(m_bankPath) && !string.IsNullOrEmpty(m_waveName))
			{
				OnWaveRefAudition(m_bankPath, m_waveName);
			}
		}

		private void On_Remove(object sender, System.EventArgs e)
		{
			if (m_fieldNode == null || !m_fieldNode.HasChildNodes) return;
			// Clears the node's children and attributes but keeps the element itself.
			m_fieldNode.RemoveAll();
			Value = "not set";
			ToolTipText = string.Empty;
			//remove from global waverefs list
			string path = m_waveName != null ? m_bankPath + "\\" + m_waveName : m_bankPath;
			if (WaveManager.WaveRefs.ContainsKey(path))
			{
				List<IObjectInstance> objs = WaveManager.WaveRefs[path];
				objs.RemoveAll(x => x.Name == m_object.Name);
			}
			m_object.MarkAsDirty();
			// Both are cleared, so audition stays disabled until the next drop.
			m_bankPath = null;
			m_waveName = null;
		}
		#endregion
	}
}
