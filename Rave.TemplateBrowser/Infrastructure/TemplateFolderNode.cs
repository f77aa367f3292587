using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Rave.TemplateBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A folder of the template tree; a folder that directly holds banks can take new banks and
    /// folders.
    /// </summary>
    public class TemplateFolderNode : TemplateBaseNode
    {
        private readonly bool m_canAddBank;

        public TemplateFolderNode(string name, bool canAddBank)
            : base(name)
        {
            m_canAddBank = canAddBank;
            SelectedImageIndex = ImageIndex = 0;
        }

        /// <summary>
        /// The folder's path below the object XML path (the tree path, '\' separated).
        /// </summary>
        public string Path
        {
            get { return FullPath; }
        }

        public bool CanAddBank()
        {
            return m_canAddBank;
        }

        /// <summary>
        /// The bank nodes in this folder and the folders below it.
        /// </summary>
        public List<TemplateBankNode> GetBankNodes()
        {
            var banks = Nodes.OfType<TemplateBankNode>().ToList();
            foreach (TemplateFolderNode folder in Nodes.OfType<TemplateFolderNode>())
            {
                banks.AddRange(folder.GetBankNodes());
            }
            return banks;
        }
    }
}
