/*
 * Provides the check box a grid shows while an override-parent cell is edited, and writes its
 * state straight into the field's XML element as an overrideParent attribute of yes or no. The
 * owning cell calls Init with the object, parent node, field definition and alias. Init finds the
 * field element under the parent, loads the check state from it and decides whether a third,
 * indeterminate state is offered. Each later change of CheckState, by mouse or by Return or Space,
 * marks the grid cell dirty and calls UpdateNode. UpdateNode creates the element if needed and
 * marks the object dirty only when the stored attribute text changes.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure;
using Rave.Types.Infrastructure.Interfaces.Objects;
using System.ComponentModel;


namespace Rave.PropertiesEditor.CustomNodes
{
	[DesignerCategory("code")] 
	internal class OverrideParentEditor : CheckBox, IDataGridViewEditingControl
	{
        private string m_alias = null;
        private IFieldDefinitionInstance m_fieldInstance = null;
        /// <summary>
        /// Field element found under m_parentNode by alias; it stays null until UpdateNode creates
        /// and appends one.
        /// </summary>
        private XmlNode m_fieldNode = null;
        private IObjectInstance m_objectInstance = null;
        private XmlNode m_parentNode = null;
        /// <summary>
        /// Backs EditingControlValueChanged; it is set on every check state change and cleared only
        /// when someone assigns the property.
        /// </summary>
        private Boolean m_valueChanged = false;

		#region IDataGridViewEditingControl Members

		/// <summary>
		/// The grid reads the CheckState enum as the formatted value, matching the CheckState value
		/// type of the owning cell. Assigned values are ignored, so the state comes only from the
		/// XML and user input.
		/// </summary>
		public object EditingControlFormattedValue
		{
			get
			{
                return this.CheckState;
			}
			set
			{
				// Unused.
			}
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			return this.EditingControlFormattedValue;
		}

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			this.Font = dataGridViewCellStyle.Font;
		}

		public int EditingControlRowIndex { get; set; }

		/// <summary>
		/// The page, home, end and arrow keys stay inside the control; every other key is left for
		/// the grid to handle.
		/// </summary>
		public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
		{
			switch (key & Keys.KeyCode)
			{
				case Keys.Prior: case Keys.Next: case Keys.End:
				case Keys.Home: case Keys.Left: case Keys.Up:
				case Keys.Right: case Keys.Down:
					return true;
				default:
					return false;
			}
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
			// Unused.
		}

		public bool RepositionEditingControlOnValueChange => false;

		public DataGridView EditingControlDataGridView { get; set; }

		public bool EditingControlValueChanged
		{
			get
			{
				return this.m_valueChanged;
			}
			set
			{
				this.m_valueChanged = value;
			}
		}

		public Cursor EditingPanelCursor => this.Cursor;
		#endregion //endof IDataGridViewEditingControl Members


        public void Init(IObjectInstance objectInstance, XmlNode parentNode, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parentNode = parentNode;
            m_fieldInstance = fieldInstance;
            m_alias = fieldAlias;
            // This is assigned before SetCheckboxStateFromXml because a state change there runs
            // UpdateNode, which appends a new element while this is still null.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);

            SetCheckboxStateFromXml();

            // ThreeState is turned on only when the helper maps the field's default text to
            // Indeterminate, which lets ProcessCmdKey step through the indeterminate state.
            this.ThreeState = CheckBoxHelper.GetIndeterminateValue(m_fieldInstance.DefaultValue) == CheckState.Indeterminate;
        }

        /// <summary>
        /// Reads overrideParent afresh from the element under the parent. Only the exact text yes
        /// loads as Checked; for example no, Yes, empty text, a missing attribute or a missing
        /// element all load as Unchecked.
        /// </summary>
        private void SetCheckboxStateFromXml()
        {  
            XmlNode fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            if (fieldNode != null)
            {
                if (fieldNode.Attributes["overrideParent"] != null)
                {
                    this.CheckState = (fieldNode.Attributes["overrideParent"].Value == "yes" ? CheckState.Checked : CheckState.Unchecked);
                    return;
                }
                    
            }
            this.CheckState = System.Windows.Forms.CheckState.Unchecked;
            return;
        }


        public void UpdateNode()
        {
            if (m_fieldNode == null)
            {
                m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                // A new element carries the field's default text as its content, alongside the
                // attribute added below.
                m_fieldNode.InnerText = m_fieldInstance.DefaultValue;
                m_parentNode.AppendChild(m_fieldNode);
            }

            // add attribute
            XmlAttribute overrideAtt = m_fieldNode.Attributes["overrideParent"];
            if (overrideAtt == null)
            {
                // A freshly created attribute has empty text, which never equals yes or no, so the
                // comparison below always writes it and marks the object dirty.
                m_fieldNode.Attributes.Append(m_fieldNode.OwnerDocument.CreateAttribute("overrideParent"));
            }

            // Checked is true for both Checked and Indeterminate, so an indeterminate box is saved
            // as yes.
            string valueToSave = this.Checked ? "yes" : "no";
            if (m_fieldNode.Attributes["overrideParent"].Value != valueToSave)
            {
                m_fieldNode.Attributes["overrideParent"].Value = valueToSave;
                // Dirty marking is skipped when the attribute already holds the same text, e.g.
                // checking a box whose element already says yes.
                m_objectInstance.MarkAsDirty();
            }
            
        }

        /// <summary>
        /// Flags the change and tells the grid its current cell is dirty before base raises
        /// CheckStateChanged, then writes the new state to XML. This runs whenever the state
        /// actually changes, including a differing state set by SetCheckboxStateFromXml during
        /// Init.
        /// </summary>
        protected override void OnCheckStateChanged(EventArgs e)
		{
			m_valueChanged = true;
			EditingControlDataGridView.NotifyCurrentCellDirty(true);
			base.OnCheckStateChanged(e);
            UpdateNode();
		}

 

        /// <summary>
        /// Return and Space cycle the state: Checked goes to Unchecked, Unchecked goes to
        /// Indeterminate when ThreeState is on or to Checked otherwise, and Indeterminate goes to
        /// Checked. The key is still passed on to base processing afterwards.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return || keyData == Keys.Space)
            {
                switch (this.CheckState)
                {
                    case CheckState.Checked:
                        this.CheckState = CheckState.Unchecked;
                        break;

                    case CheckState.Unchecked:
                        if (this.ThreeState == true)
                        {
                            this.CheckState = CheckState.Indeterminate;
                        }
                        else
                        {
                            this.CheckState = CheckState.Checked;
                        }
                        break;

                    case CheckState.Indeterminate:
                        this.CheckState = CheckState.Checked;
                        break;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
      
	}
}
