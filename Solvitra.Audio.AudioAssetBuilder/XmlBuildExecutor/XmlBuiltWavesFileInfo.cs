using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor
{
    /// <summary>
    /// A pack's built waves file (BuiltWaves\PACK_PACK_FILE.XML). Its root is the Pack element; in
    /// memory it is held under a BuiltWaves root, as the wave browser holds it. A missing file or
    /// one with a bare BuiltWaves root holds no pack yet.
    /// </summary>
    public class XmlBuiltWavesFileInfo : XmlBuiltWavesInfo
    {
        private readonly string path;

        public XmlBuiltWavesFileInfo(string path) : base(Load(path))
        {
            this.path = path;
        }

        /// <summary>
        /// Writes the pack as the root, or an empty BuiltWaves root when there is no pack.
        /// </summary>
        public void save()
        {
            XElement[] packs = Document.Root.Elements("Pack").ToArray();
            XDocument output = packs.Length == 1 ? new XDocument(new XElement(packs[0])) : new XDocument(new XElement(Document.Root));
            FileInfo file = new FileInfo(path);
            if (file.Exists && file.IsReadOnly)
                file.IsReadOnly = false;
            output.Save(path);
        }

        private static XDocument Load(string path)
        {
            if (!File.Exists(path))
                return new XDocument(new XElement("BuiltWaves"));
            XDocument document = XDocument.Load(path);
            return document.Root.Name == "BuiltWaves" ? document : new XDocument(new XElement("BuiltWaves", document.Root));
        }
    }
}
