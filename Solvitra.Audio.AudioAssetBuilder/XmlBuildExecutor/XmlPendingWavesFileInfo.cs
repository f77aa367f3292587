using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor
{
    /// <summary>
    /// A pack's pending waves file, as the wave browser writes it:
    /// <code>
    /// &lt;PendingWaves&gt;
    ///   &lt;Pack name="SFX_TEST" [operation="add|remove"]&gt;
    ///     &lt;Bank name="WEAPONS" operation="add"&gt;
    ///       &lt;Tag name="samplerate" value="32000" operation="add" /&gt;
    ///       &lt;Wave name="SHOT.WAV" operation="add|modify|remove" sourceSize="..." sourceSampleRate="..." /&gt;
    ///     &lt;/Bank&gt;
    ///   &lt;/Pack&gt;
    /// &lt;/PendingWaves&gt;
    /// </code>
    /// Elements without an operation only lead the way to changed ones. A missing file reads as
    /// empty.
    /// </summary>
    public class XmlPendingWavesFileInfo
    {
        public enum Operation
        {
            modify,
            add,
            remove
        }

        private readonly string path;
        private readonly XDocument document;

        public XmlPendingWavesFileInfo(string path)
        {
            this.path = path;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("PendingWaves"));
        }

        /// <summary>
        /// True when no pack element is left to build.
        /// </summary>
        public bool isEmpty()
        {
            return getPackElement() == null;
        }

        public XElement getPackElement()
        {
            return document.Root.DescendantsAndSelf("Pack").FirstOrDefault();
        }

        public string getPackName()
        {
            XElement pack = getPackElement();
            return pack == null ? null : (string)pack.Attribute("name");
        }

        /// <summary>
        /// The pack's own operation; a pack without one is being modified.
        /// </summary>
        public Operation GetPackOperation()
        {
            XAttribute operation = getPackElement().Attribute("operation");
            return operation == null ? Operation.modify : (Operation)Enum.Parse(typeof(Operation), operation.Value, true);
        }

        public void Save()
        {
            document.Save(path);
        }
    }
}
