/*
 * Represents a custom key/value tag on a wave slot, scoped to a platform, and shows all three in
 * its node text. Serialise writes them as a Tag element under the slot's XML node.
 */
using System.Windows.Forms;
using System.Xml;

namespace Rave.WaveBrowser.Infrastructure.Nodes.WaveSlot
{
    /// <summary>
    /// Holds the name of a custom tag and its value
    /// </summary>
    public class WaveSlotTagNode : TreeNode
    {
        private string value;

        private string key;
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        private string platform;
        public string Platform
        {
            get { return platform; }
            set { platform = value; }
        }

        /// <summary>
        /// Value is assigned last because its setter builds the text from Key and Platform, which
        /// must already be set.
        /// </summary>
        public WaveSlotTagNode(string key, string value, string platform)
        {
            Key = key;
            Platform = platform;
            Value = value;
        }
        
        /// <summary>
        /// Only this setter refreshes Text, so changing Key or Platform afterwards leaves the
        /// displayed text unchanged until Value is set again.
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set 
            { 
                this.value = value;
                UpdateDisplayText();
            }
        }

        /// <summary>
        /// All three attributes are written every time, in key, value, platform order, and the Tag
        /// becomes the last child of parentNode.
        /// </summary>
        public void Serialise(XmlNode parentNode)
        {
            XmlNode node = parentNode.OwnerDocument.CreateElement("Tag");
            node.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("key"));
            node.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("value"));
            node.Attributes.Append(parentNode.OwnerDocument.CreateAttribute("platform"));
            node.Attributes["key"].Value = this.Key;
            node.Attributes["value"].Value = this.Value;
            node.Attributes["platform"].Value = this.Platform;

            parentNode.AppendChild(node);
        }

        /// <summary>
        /// The text shows the key, then the platform in brackets, then the value: key Priority,
        /// platform Any and value 5 show as Priority (Any) - 5.
        /// </summary>
        private void UpdateDisplayText()
        {
            Text = string.Format("{0} ({1}) - {2}", this.Key, this.Platform, this.Value);
        }
    }
}
