using System.IO;
using System.Xml.Linq;
using rage.ToolLib.Logging;

namespace rage.ToolLib.WavesFiles
{
    /// <summary>
    /// Joins the per-pack built-waves files named by a pack list into one document.
    /// </summary>
    public class WavesFileCombiner
    {
        public const string COMBINED_FILE_NAME = "BuiltWaves_Combined.xml";

        /// <summary>
        /// Reads each &lt;PackFile&gt; of the pack list (a path relative to the list's folder) and
        /// copies the children of its root into one &lt;BuiltWaves&gt; root, saved in outputDir.
        /// A pack file that is missing is reported to log (when given) and skipped. Returns the
        /// combined file's path.
        /// </summary>
        public string Run(string packListFile, string outputDir, ILog log)
        {
            string packDir = Path.GetDirectoryName(packListFile);
            var combined = new XElement("BuiltWaves");
            foreach (XElement packFile in XDocument.Load(packListFile).Descendants("PackFile"))
            {
                string path = Path.Combine(packDir, packFile.Value);
                if (!File.Exists(path))
                {
                    if (log != null)
                    {
                        log.Warning("Missing pack file " + path);
                    }
                    continue;
                }
                combined.Add(XDocument.Load(path).Root.Elements());
            }
            string outputFile = Path.Combine(outputDir, COMBINED_FILE_NAME);
            new XDocument(combined).Save(outputFile);
            return outputFile;
        }
    }
}
