using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Edits the XML of the object on the object clipboard (TypeUtils.ObjectClipboard), which a
    /// paste copies into other objects; Apply writes the fields back into the object, its bank
    /// checked out.
    /// </summary>
    public class frmClipboardEditor : Form
    {
        private readonly TextBox m_xml;
        private IObjectInstance m_objectInstance;

        public frmClipboardEditor()
        {
            Text = "Clipboard";
            ClientSize = new Size(500, 400);
            m_xml = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9) };
            var apply = new Button { Text = "Apply", Dock = DockStyle.Bottom };
            apply.Click += (sender, e) => Apply();
            Controls.Add(m_xml);
            Controls.Add(apply);
        }

        /// <summary>
        /// Shows the object; false when it has no XML to edit.
        /// </summary>
        public bool Init(IObjectInstance objectInstance)
        {
            if (objectInstance.Node == null)
            {
                return false;
            }
            m_objectInstance = objectInstance;
            Text = "Clipboard - " + objectInstance.Name + " (" + objectInstance.TypeName + ")";
            var writer = new StringWriter();
            using (var xmlWriter = new XmlTextWriter(writer) { Formatting = Formatting.Indented })
            {
                objectInstance.Node.WriteTo(xmlWriter);
            }
            m_xml.Text = writer.ToString();
            return true;
        }

        private void Apply()
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(m_xml.Text);
            }
            catch (XmlException e)
            {
                ErrorManager.HandleError(e);
                return;
            }
            if (document.DocumentElement.Name != m_objectInstance.Node.Name)
            {
                ErrorManager.HandleError("The clipboard holds a " + m_objectInstance.Node.Name + ", not a " + document.DocumentElement.Name);
                return;
            }
            if (!m_objectInstance.Bank.TryToCheckout())
            {
                return;
            }
            // Checking out may reload the bank: its object of that name is the one written.
            IObjectInstance objectInstance = m_objectInstance.Bank.FindObjectInstance(m_objectInstance.Name);
            objectInstance.Node.InnerXml = document.DocumentElement.InnerXml;
            objectInstance.ComputeReferences();
            objectInstance.MarkAsDirty();
            TypeUtils.ObjectClipboard = objectInstance;
            Close();
        }
    }
}
