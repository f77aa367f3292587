using System.Collections.Generic;
using System.Linq;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A tag (name and a value per platform) on the node above it; it applies to everything
    /// below that node. Locked with the node above it.
    /// </summary>
    public class TagNode : EditorTreeNode
    {
        private const int BASE_IMAGE_INDEX = 24;

        public TagNode(IActionLog actionLog, string tagName, IWaveBrowser waveBrowser)
            : base(actionLog, tagName, waveBrowser)
        {
            Values = new Dictionary<string, string>();
        }

        /// <summary>
        /// The value on each platform.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        public string GetTagName()
        {
            return GetObjectName();
        }

        public string GetCurrentValue(string platform)
        {
            string value;
            return Values.TryGetValue(platform, out value) ? value : null;
        }

        public void SetValue(string platform, string value)
        {
            Values[platform] = value;
            UpdateDisplay();
        }

        public void RemoveValue(string platform)
        {
            Values.Remove(platform);
            UpdateDisplay();
        }

        /// <summary>
        /// Shows the tag as "name = value" (the different values, when the platforms differ).
        /// </summary>
        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            List<string> values = Values.Values.Where(value => !string.IsNullOrEmpty(value)).Distinct().ToList();
            Text = values.Count == 0 ? GetTagName() : GetTagName() + " = " + string.Join(", ", values);
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }

        public override string GetTypeDescription()
        {
            return "Tag";
        }
    }
}
