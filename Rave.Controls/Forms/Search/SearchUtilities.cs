namespace Rave.Controls.Forms.Search
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    /// <summary>
    /// The search utilities.
    /// </summary>
    public class SearchUtilities
    {
        /// <summary>
        /// The built waves path.
        /// </summary>
        private const string BuiltWavesPath = @"x:\gta5\audio\dev\build\ps3\builtwaves\";

        /// <summary>
        /// The hashed waves name mask.
        /// </summary>
        private const int
            NameMask = 0x1FFFFFFF;

        /// <summary>
        /// Searches for a hash string in the list of built waves.
        /// </summary>
        /// <param name="hash">The hash string to search.</param>
        /// <param name="results">The interated list of results.</param>
        /// <returns>Returns a value indicating whether a wave containing the hash exists.</returns>
        public static bool WaveSearchHashedName(string hash, out IList<string> results)
        {
            // Assigned before any return so the out parameter is always set, empty when parsing
            // fails.
            results = new List<string>();

            // Convert from string to unsigned 32-bit to see if valid
            uint hashConvert;
            if (!UInt32.TryParse(hash, out hashConvert))
            {
                return false;
            }

            // Only the low 29 bits are compared, so 0xFFFFFFFF and 0x1FFFFFFF match the same
            // waves.
            hashConvert &= NameMask;
            
            // Only search XMLs
            IEnumerable<string> files = Directory.EnumerateFiles(BuiltWavesPath);

            foreach (string file in files.Where(file => file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
            {
                WaveSearchHashedNameHelper(hashConvert, file, results);
            }

            // True means the hash parsed, not that anything matched; results may be empty.
            return true;
        }

        private static void WaveSearchHashedNameHelper(uint hash, string filePath, IList<string> results)
        {
            XDocument doc = XDocument.Load(filePath);
            IEnumerable<XElement> waveXmls = doc.Descendants("Wave");

            foreach (XElement waveXml in waveXmls)
            {
                // Masking clears the sign bit, so a negative nameHash such as -1 becomes 536870911
                // and compares by value with the uint.
                int maskedHex = Int32.Parse(waveXml.Attribute("nameHash").Value) & NameMask;
                if (maskedHex == hash)
                {
                    results.Add(GetPath(waveXml));
                }
            }
        }

        /// <summary>
        /// Gets the string representation of the path to the element from its root.
        /// </summary>
        /// <param name="element">The XML element we wish to search.</param>
        /// <returns>The path from the root to the element.</returns>
        private static string GetPath(XElement element)
        {
            var path = new StringBuilder();

            // Ancestors are ordered root first, so the path reads from root down to the wave.
            foreach (XElement e in element.AncestorsAndSelf().InDocumentOrder())
            {
                // Elements without a name add no segment, so the path has no empty parts.
                if (e.Attribute("name") == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(path.ToString()))
                {
                    path.Append("\\");
                }

                path.Append(e.Attribute("name").Value);
            }

            return path.ToString();
        }
    }
}
