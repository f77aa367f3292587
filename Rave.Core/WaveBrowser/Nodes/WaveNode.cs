/*
 * Tree node for one wave or MIDI file inside a bank hierarchy. Its paths come from its parents:
 * GetObjectPath joins the parent bank or bank-folder path with the file name, and GetBuiltPath
 * joins the parent's built path with the name minus its extension. An XML element per platform is
 * stored by platform key. Locking goes to the enclosing bank node, since the wave itself is not
 * lockable and Unlock does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Rave.Core.WaveBrowser;

namespace Rave.Core.WaveBrowser.Nodes {
    public class WaveNode : EditorTreeNode {
        private const int BASE_IMAGE_INDEX = 16;

        private readonly Dictionary<string, XElement> m_xmlNodes;

        public bool IsMidi { get; private set; }

        public WaveNode(IActionLog actionLog, string strDisplayName, IWaveBrowser waveBrowser)
            : base(actionLog, strDisplayName, waveBrowser) {
            m_xmlNodes = new Dictionary<string, XElement>();
            // The check ignores case, so "Hit.mid" gives ".MID" and is treated as MIDI.
            IsMidi = Path.GetExtension(GetObjectName().ToUpper()) == ".MID";
        }

        public string GetBankPath() {
            BankNode parentBankNode = FindParentBankNode(this);
            if (parentBankNode == null)
                throw new Exception("Failed to find parent bank node for wave node: " + Name);

            return parentBankNode.GetBankPath();
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser) {
            return BASE_IMAGE_INDEX;
        }

        /// <summary>
        /// With a parent built path "Banks\Foo" and object name "Hit.wav" the result is
        /// "Banks\Foo\Hit"; with no editor parent, or an empty parent path, it is just "Hit".
        /// </summary>
        public override string GetBuiltPath() {
            EditorTreeNode parent = Parent as EditorTreeNode;
            if (parent != null) {
                string parentPath = parent.GetBuiltPath();
                if (!string.IsNullOrEmpty(parentPath))
                    return parentPath + "\\" + Path.GetFileNameWithoutExtension(GetObjectName());
            }

            return Path.GetFileNameWithoutExtension(GetObjectName());
        }

        /// <summary>
        /// Only a bank or bank-folder parent is accepted; any other parent throws.
        /// </summary>
        public override string GetObjectPath() {
            var bank = Parent as BankNode;
            if (bank != null)
                return Path.Combine(bank.GetObjectPath(), GetObjectName());

            var folder = Parent as BankFolderNode;
            if (folder != null)
                return Path.Combine(folder.GetObjectPath(), GetObjectName());

            throw new Exception("Unknown parent node type");
        }

        public override string GetTypeDescription() {
			return "Wave";
		}

		public string GetWaveName()
		{
			// The extension is dropped and spaces become underscores, so "My Hit.wav" gives
			// "My_Hit".
			return Utilities.FormatGameString(Path.GetFileNameWithoutExtension(GetObjectName()));
		}

		public XElement GetXmlNode(string platform)
		{
			if (m_xmlNodes.ContainsKey(platform))
				return m_xmlNodes[platform];
			return null;
		}

        public override bool IsNodeTypeLockable() {
            return false;
        }

		public override bool LockForEditing()
		{
			var parentBank = FindParentBankNode(this);
			return parentBank != null && parentBank.LockForEditing();
		}

		/// <summary>
		/// An existing entry for the platform is replaced, so each platform holds one element.
		/// </summary>
		public void SetPlatformXmlNode(string platform, XElement node)
		{
			if (m_xmlNodes.ContainsKey(platform))
				m_xmlNodes[platform] = node;
			else
				m_xmlNodes.Add(platform, node);
		}

		public override string ToString()
		{
			return GetObjectPath();
		}

		/// <summary>
		/// Locking goes to the enclosing bank node, as LockForEditing does.
		/// </summary>
		public override bool TryToLock() {
			BankNode parentBank = FindParentBankNode(this);
			return parentBank.TryToLock();
		}

		public override void Unlock()
		{
		}
	}
}
