using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using static Solvitra.Audio.Pipeline.BankBuilder;

namespace Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor
{
    /// <summary>
    /// The wave-slot settings file, as the wave-slot editor writes it:
    /// <code>
    /// &lt;WaveSlots&gt;
    ///   &lt;Slot name="MUSIC" loadType="BANK|WAVE|STREAM|BUFFER"&gt;
    ///     &lt;Loadable type="BANK|PACK|BANKFOLDER" name="PACK\FOLDER\BANK" /&gt;
    ///     &lt;Tag key="..." value="..." platform="..." /&gt;
    ///   &lt;/Slot&gt;
    /// &lt;/WaveSlots&gt;
    /// </code>
    /// </summary>
    public class XmlWaveSlotSettingsInfo
    {
        private readonly XDocument document;

        public XmlWaveSlotSettingsInfo(string path)
        {
            document = XDocument.Load(path);
        }

        /// <summary>
        /// The packing of the slot that loads the bank: the slot naming the bank itself wins over
        /// one naming a bank folder holding it, which wins over one naming its pack. A bank-loaded
        /// slot packs the whole bank, a wave or buffer slot packs waves to load one at a time, a
        /// stream slot streams it. A bank no slot loads is packed whole.
        /// </summary>
        public PackingTypes GetBankPackingType(XElement bankNode)
        {
            string bankPath = GetPath(bankNode);
            string packName = bankPath.Split('\\')[0];
            XElement slot = FindSlot("BANK", name => name.Equals(bankPath, StringComparison.OrdinalIgnoreCase))
                ?? FindSlot("BANKFOLDER", name => bankPath.StartsWith(name.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase))
                ?? FindSlot("PACK", name => name.Equals(packName, StringComparison.OrdinalIgnoreCase));
            if (slot == null)
                return PackingTypes.BankLoaded;

            switch (((string)slot.Attribute("loadType") ?? "").ToUpper())
            {
                case "STREAM": return PackingTypes.Stream;
                case "WAVE":
                case "BUFFER": return PackingTypes.WaveLoaded;
                default: return PackingTypes.BankLoaded;
            }
        }

        private XElement FindSlot(string loadableType, Func<string, bool> matches)
        {
            return document.Descendants("Slot").FirstOrDefault(slot => slot.Elements("Loadable").Any(loadable =>
                string.Equals((string)loadable.Attribute("type"), loadableType, StringComparison.OrdinalIgnoreCase) &&
                matches((string)loadable.Attribute("name") ?? "")));
        }

        private static string GetPath(XElement element)
        {
            StringBuilder path = new StringBuilder();
            foreach (XElement ancestor in element.AncestorsAndSelf().Reverse().Where(e => e.Attribute("name") != null))
            {
                if (path.Length > 0)
                    path.Append('\\');
                path.Append(ancestor.Attribute("name").Value);
            }
            return path.ToString();
        }
    }
}
