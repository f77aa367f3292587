using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for an object bank, holding a node for each of its objects (inside a
    /// virtual folder node for objects that name one). A checked-out bank is shown red, a locally
    /// checked-out one blue. The node goes when its bank is deleted.
    /// </summary>
    public class SoundBankNode : BaseNode
    {
        public SoundBankNode(IObjectBank bank, Hashtable iconMap)
            : base(bank.Name, bank.Episode, bank.Type, iconMap)
        {
            ObjectBank = bank;
            bank.BankStatusChanged += OnBankStatusChanged;
            bank.BankDeleted += OnBankDeleted;
            UpdateStatus();
            RecreateSoundNodes();
        }

        /// <summary>
        /// Raised when the bank was checked out, reverted or reloaded.
        /// </summary>
        public event Action<SoundBankNode> BankStatusChanged;

        public IObjectBank ObjectBank { get; private set; }

        /// <summary>
        /// Makes the object nodes again from the bank's objects (which a reload replaces).
        /// </summary>
        public void RecreateSoundNodes()
        {
            TreeView treeView = TreeView;
            if (treeView != null)
            {
                treeView.BeginUpdate();
            }
            Nodes.Clear();
            foreach (IObjectInstance objectInstance in ObjectBank.ObjectInstances.OrderBy(o => o.Name))
            {
                TreeNodeCollection nodes = Nodes;
                string folder = objectInstance.VirtualFolderName;
                if (!string.IsNullOrEmpty(folder))
                {
                    VirtualFolderNode folderNode = Nodes.OfType<VirtualFolderNode>().FirstOrDefault(n => n.ObjectName == folder);
                    if (folderNode == null)
                    {
                        folderNode = new VirtualFolderNode(folder, Episode, Type, IconMap);
                        Nodes.Add(folderNode);
                    }
                    nodes = folderNode.Nodes;
                }
                nodes.Add(new SoundNode(objectInstance, IconMap));
            }
            if (treeView != null)
            {
                treeView.EndUpdate();
            }
        }

        public override int GetBaseIconIndex()
        {
            return GetIconIndexForTypeName(ObjectBank.IsCheckedOut ? "SoundStoreGreyRed" : "SoundStoreGrey");
        }

        public override string GetTypeDescription()
        {
            return "Object Bank";
        }

        private void UpdateStatus()
        {
            SelectedImageIndex = ImageIndex = GetBaseIconIndex();
            ForeColor = ObjectBank.IsCheckedOut ? Color.Red : (ObjectBank.IsLocalCheckout ? Color.Blue : Color.Empty);
        }

        private void OnBankStatusChanged()
        {
            UpdateStatus();
            Action<SoundBankNode> handler = BankStatusChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void OnBankDeleted(IXmlBank bank)
        {
            bank.BankStatusChanged -= OnBankStatusChanged;
            bank.BankDeleted -= OnBankDeleted;
            Remove();
        }
    }
}
