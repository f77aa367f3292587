/*
 * Wraps the ctrlExpose control so a DataGridView can host it as its editing control. Init stores
 * the object and passes the object, field and parent node to the inherited Setup; the grid reads
 * the control's Value as the formatted value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Rave.PropertiesEditor.Infrastructure;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
	[DesignerCategory("code")]
	class ExposeEditingControl : ctrlExpose, IDataGridViewEditingControl
	{
		private IObjectInstance m_objectInstance=null;

		/// <summary>
		/// The setter discards the grid's value; the content comes from Setup in Init.
		/// </summary>
		public object EditingControlFormattedValue
		{
			get
			{
				return Value;
			}
			set
			{
			
			}
		}
		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			return EditingControlFormattedValue;
		}
		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
		}
	    public int EditingControlRowIndex { get; set; }
	    /// <summary>
	    /// Returning true for every key keeps keyboard input inside the hosted control.
	    /// </summary>
	    public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
		{
			return (true);
		}
		public void PrepareEditingControlForEdit(bool selectAll)
		{
		}
		public bool RepositionEditingControlOnValueChange
		{
			get
			{
				return (false);
			}
		}
		public DataGridView EditingControlDataGridView { get; set; }
	    public bool EditingControlValueChanged { get; set; }
	    /// <summary>
	    /// Reports the current system cursor, not this control's own Cursor property.
	    /// </summary>
	    public Cursor EditingPanelCursor
		{
			get
			{
				return(System.Windows.Forms.Cursor.Current);
			}
		}
		public void Init(IObjectInstance objectInstance, XmlNode parentNode,IFieldDefinitionInstance fieldInstance)
		{
			m_objectInstance = objectInstance;
			Setup(m_objectInstance, fieldInstance, parentNode);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) 
		{
			// Ctrl+C copies Value and marks the key handled only when Value is non-empty;
			// otherwise the base handling runs.
			if (keyData == (Keys.Control | Keys.C))
			{
				if (!String.IsNullOrEmpty(Value))
				{
					System.Windows.Forms.Clipboard.SetText(Value);
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}
