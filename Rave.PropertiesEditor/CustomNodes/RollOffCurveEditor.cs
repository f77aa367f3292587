/*
 * Provides the combo box a grid shows while a roll-off curve cell is edited. It lists the names of
 * the objects in TypeUtils.RolloffCurves and keeps the field's XML text and curve references in
 * step with its text. Init loads the current text without writing anything and registers the
 * edited object as a referencer of the curve whose name matches. After that, every text change and
 * Return runs UpdateNode. UpdateNode moves the referencer from the previous curve to the newly
 * named one, stores the text in the field element, creating it if absent, and marks the object
 * dirty each time.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.ComponentModel;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure;
using System.Windows.Forms.Integration;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Instance;
using Rave.Types.Infrastructure.Structs;


namespace Rave.PropertiesEditor.CustomNodes
{
    [DesignerCategory("code")]
    internal class RollOffCurveEditor : ComboBox, IDataGridViewEditingControl
    {
        private string m_alias = null;

        private IFieldDefinitionInstance m_fieldInstance = null;

        private XmlNode m_fieldNode = null;

        private IObjectInstance m_object = null;

        private XmlNode m_parentNode = null;

        /// <summary>
        /// Key of the lookup table searched for curves by name; it is set in Init, so UpdateNode
        /// relies on Init having run first.
        /// </summary>
        private ObjectLookupId objectLookupId;

        /// <summary>
        /// Curve that m_object is currently registered with as a referencer, or null.
        /// </summary>
        private IObjectInstance currCurve;

        private bool m_initialising = false;

        #region IDataGridViewEditingControl Members

        public object EditingControlFormattedValue
        {
            get
            {
                return this.Text;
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
            this.Font = dataGridViewCellStyle.Font;
        }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlWantsInputKey(Keys key, bool dataGridViewWantsInputKey)
        {
            switch (key & Keys.KeyCode)
            {
                case Keys.Prior:
                case Keys.Next:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;

                default:
                    return false;
            }
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            // Nothing to prepare
        }

        public bool RepositionEditingControlOnValueChange => false;

        public DataGridView EditingControlDataGridView { get; set; }

        public bool EditingControlValueChanged { get; set; } = false;

        public Cursor EditingPanelCursor => this.Cursor;
        #endregion

        public void Init(IObjectInstance o, XmlNode parentNode,
            IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_object = o;
            m_parentNode = parentNode;
            m_fieldInstance = fieldInstance;
            m_alias = fieldAlias;
            m_fieldNode = PropertyEditorUtil.FindXmlNode(m_alias, m_parentNode);
            // Items are rebuilt on every Init; when TypeUtils.RolloffCurves is null the list stays
            // empty and typed text is still accepted.
            this.Items.Clear();

            if(TypeUtils.RolloffCurves != null)
                foreach(IObjectInstance curve in TypeUtils.RolloffCurves.ObjectInstances)
                    this.Items.Add(curve.Name);

            // Setting Text here does not run UpdateNode, so the XML and dirty state are left untouched.
            m_initialising = true;
            // Shows the stored element text, or the field's default when no element exists yet.
            this.Text = m_fieldNode != null ? m_fieldNode.InnerText : m_fieldInstance.DefaultValue;
            m_initialising = false;

            objectLookupId = new ObjectLookupId("Curves", "BASE");
            // TryGetValue leaves currCurve null when no curve has this name, so free text
            // registers nothing.
            if (RaveInstance.ObjectLookupTables[objectLookupId].TryGetValue(this.Text, out currCurve))
            {
                currCurve.AddReferencer(m_object);
            }
        }

        /// <summary>
        /// Text counts as a curve name only when an item is selected and the text is not empty.
        /// Then the old curve loses the referencer, the curve found by the text gains it, and the
        /// selected item's text is stored. Otherwise the referencer is dropped and the typed text
        /// is stored as it is, for example an empty string when the box is cleared. The object is
        /// marked dirty on every call, even if the text is unchanged.
        /// </summary>
        public void UpdateNode()
        {
            if (m_fieldNode == null)
            {
                // A created element starts empty; its text is set below in either branch.
                m_fieldNode = m_parentNode.OwnerDocument.CreateElement(m_alias);
                m_parentNode.AppendChild(m_fieldNode);
            }

            if (this.SelectedItem != null && this.Text != "")
            {
                if(null != currCurve)
                    currCurve.RemoveReferencer(m_object);

                IObjectInstance o;
                if (RaveInstance.ObjectLookupTables[objectLookupId].TryGetValue(this.Text, out o))
                {
                    o.AddReferencer(m_object);
                    currCurve = o;
                }

                m_fieldNode.InnerText = this.SelectedItem.ToString();
            }
            else
            {
                if (null != currCurve)
                {
                    currCurve.RemoveReferencer(m_object);
                    currCurve = null;
                }
                m_fieldNode.InnerText = this.Text;
            }
            m_object.MarkAsDirty();
        }

        /// <summary>
        /// Return commits the text and returns false, so the key is not consumed here. Control+C
        /// copies non-empty text to the clipboard and reports the key as handled; with empty text
        /// it falls through to base.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return)
            {
                UpdateNode();
                return false;
            }
            else if (keyData == (Keys.C | Keys.Control))
            {
                if (!string.IsNullOrEmpty(this.Text))
                {
                    Clipboard.SetText(this.Text);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Every text change after Init, including each typed character, is written to the XML.
            if (!m_initialising)
                UpdateNode();
            // Base runs after the XML write, so TextChanged handlers see the stored value already
            // updated.
            base.OnTextChanged(e);
        }
    }
}
