/*
 * Shows the text of a field's XML element as a read-only string cell, falling back to the field
 * default when the element is missing. Init reads the value once, so later changes to the XML are
 * not picked up by this cell.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using Rave.ObjectBrowser;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure;
using System.ComponentModel;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;
using Rave.Instance;
using Rave.WaveBrowser.Infrastructure;

namespace Rave.PropertiesEditor.CustomNodes
{
    [System.ComponentModel.DesignerCategory("code")]
    public class ctrlParentValueCell : DataGridViewTextBoxCell, IFieldCell
    {
        private string m_alias = null;

        private IFieldDefinitionInstance m_fieldInstance = null;

        private XmlNode m_fieldNode = null;

        private IObjectInstance m_objectInstance = null;

        private XmlNode m_parent = null;

        /// <summary>
        /// New rows start with an empty string, which matches the string ValueType.
        /// </summary>
        public override Object DefaultNewRowValue
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// With a null EditType the grid hosts no editing control, so the value is shown but cannot
        /// be edited in place.
        /// </summary>
        public override Type EditType
        {
            get { return null; }
        }

        /// <summary>
        /// Always true, whatever text the element holds.
        /// </summary>
        public Boolean IsDefaultValue
        {
            get { return true; }
        }

        public CellType Type
        {
            get { return CellType.PARENTVALUE; }
        }

        public override Type ValueType
        {
            get { return typeof(string); }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            m_objectInstance = objectInstance;
            m_parent = parent;
            m_fieldInstance = fieldInstance;
            // A null or empty alias falls back to the field name.
            m_alias = string.IsNullOrEmpty(fieldAlias) ? fieldInstance.Name : fieldAlias;
            // The lookup uses the field name, not the alias.
            m_fieldNode = PropertyEditorUtil.FindXmlNode(fieldInstance.Name, parent);
          
            // An existing element wins even when its text is empty. Only a missing element uses
            // the default.
            string parentValue = m_fieldNode != null ? m_fieldNode.InnerText : fieldInstance.DefaultValue;
            // A null default becomes an empty string, so Value is always a string.
            if (parentValue == null)
            {
                parentValue = string.Empty;
            }
            Value = parentValue;

            UpdateParentValue();
        }

        public void UpdateParentValue()
        {
        }

     
        #region IDisposable Members

        /// <summary>
        /// Drops the cached object, field and node references before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_objectInstance = null;
            m_fieldInstance = null;
            m_fieldNode = null;

            base.Dispose(disposing);
        }

        #endregion //endof IDisposable Members
    }

}
