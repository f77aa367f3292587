/*
 * Represents one wave slot in the tree, holding its name, its load type and, for buffer slots, a
 * byte size. Child nodes hold what the slot loads and its tags. Serialise builds a Slot element,
 * asks each LoadableNode or WaveSlotTagNode child to write itself into it in tree order, then
 * attaches the slot to the parent. The size stays zero until SetSize is called, and SetSize also
 * rewrites the displayed text.
 */
using System.Windows.Forms;
using System.Xml;

namespace Rave.WaveBrowser.Infrastructure.Nodes.WaveSlot
{
    /// <summary>
    /// Holds the slot name and bank/wave based load type
    /// </summary>
    public class WaveSlotNode : TreeNode
    {
        #region SlotLoadType enum

        public enum SlotLoadType
        {
            BANK,
            WAVE,
            STREAM,
            BUFFER,
        }

        #endregion

        private readonly string m_Name;
        private readonly SlotLoadType m_Type;
        /// <summary>
        /// This is not readonly because SetSize can change it after construction, and it is only
        /// written out for BUFFER slots.
        /// </summary>
        private int m_Size;

        public WaveSlotNode(string name, SlotLoadType type)
        {
            m_Name = Text = name;
            m_Type = type;

            // The indices come from the same image list that LoadableNode uses, and they do not
            // overlap with its positions 2 to 4.
            switch (type)
            {
                case SlotLoadType.BANK:
                    SelectedImageIndex = ImageIndex = 0;
                    break;
                case SlotLoadType.WAVE:
                    SelectedImageIndex = ImageIndex = 1;
                    break;
                case SlotLoadType.STREAM:
                    SelectedImageIndex = ImageIndex = 5;
                    break;
                case SlotLoadType.BUFFER:
                    SelectedImageIndex = ImageIndex = 6;
                    break;
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public SlotLoadType Type
        {
            get { return m_Type; }
        }

        public int Size
        {
            get { return m_Size; }
        }

        /// <summary>
        /// Text is rebuilt from the stored name rather than the current text, so repeated calls
        /// never stack suffixes: SetSize(2048) on a slot named Main shows Main (2048 bytes).
        /// </summary>
        public void SetSize(int size)
        {
            m_Size = size;
            Text = m_Name + " (" + size + " bytes)";
        }

        public void Serialise(XmlNode parentNode)
        {
            XmlNode slot = parentNode.OwnerDocument.CreateElement("Slot");
            slot.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("name"));
            slot.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("loadType"));
            slot.Attributes["name"].Value = Name;
            slot.Attributes["loadType"].Value = Type.ToString();

            // Children of any other node type are skipped, so only loadables and tags end up in
            // the XML.
            foreach(var childNode in Nodes)
            {
                var loadableNode = childNode as LoadableNode;
                var tagNode = childNode as WaveSlotTagNode;

                if (null != loadableNode)
                {
                    loadableNode.Serialise(slot);
                }
                else if(null != tagNode)
                {
                    tagNode.Serialise(slot);
                }
            }

            // Size is written only for BUFFER slots, and other load types leave the attribute out
            // even after SetSize.
            if (Type == SlotLoadType.BUFFER)
            {
                slot.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("size"));
                slot.Attributes["size"].Value = Size.ToString();
            }

            parentNode.AppendChild(slot);
        }
    }
}
