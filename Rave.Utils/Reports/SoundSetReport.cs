/*
 * Writes one self-contained HTML page about the given sound set instances: inline styles first,
 * then for each set a heading and a two-column table built from the set's XML node. Every piece of
 * text taken from the objects is HTML-encoded before it is written. Nothing touches the disk until
 * SaveReport is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Utils.Reports
{
    /// <summary>
    /// An HTML report of sound sets: for each set its name and bank, and a table of the names it
    /// gives the game and the sounds they name (its Sounds entries).
    /// </summary>
    public class SoundSetReport
    {
        private readonly string m_path;
        private readonly IList<IObjectInstance> m_soundSets;

        public SoundSetReport(string path, IList<IObjectInstance> soundSets)
        {
            m_path = path;
            m_soundSets = soundSets;
        }

        /// <summary>
        /// Writes the report to the path, replacing any file there.
        /// </summary>
        public void SaveReport()
        {
            // Passing false opens the file for overwrite, so an existing report is replaced rather
            // than appended to. The using block closes the file even if writing throws.
            using (var writer = new StreamWriter(m_path, false))
            {
                writer.WriteLine("<html><head><style type=\"text/css\">");
                writer.WriteLine("body, table { font: 11px/24px Verdana, Arial, Helvetica, sans-serif; }");
                writer.WriteLine("table { border-collapse: collapse; border: 1px solid #CCC; margin: 8px 0px; }");
                writer.WriteLine("table th { background: #FFC; font-weight: bold; padding: 2px 15px; }");
                writer.WriteLine("table td { border: 1px solid #CCC; padding: 0 0.5em; }");
                writer.WriteLine("</style><title>Sound Set Report</title></head><body>");
                // An empty list still gives a complete page holding a single message line.
                if (m_soundSets.Count == 0)
                {
                    writer.WriteLine("No sound sets found");
                }
                foreach (IObjectInstance soundSet in m_soundSets)
                {
                    // A bank that is not an IXmlBank only drops the bracketed bank name. For
                    // example, set Foo in bank Bar gives the heading "Foo (Bar)", and otherwise
                    // just "Foo".
                    var bank = soundSet.Bank as IXmlBank;
                    writer.WriteLine("<h3>{0}</h3>", Encode(soundSet.Name + (bank == null ? string.Empty : " (" + bank.Name + ")")));
                    writer.WriteLine("<table><tr><th>Name</th><th>Sound</th></tr>");
                    // SelectNodes("Sounds") takes only direct child elements named Sounds, one row
                    // each. A set with none gets a table holding only its header row.
                    foreach (XmlNode entry in soundSet.Node.SelectNodes("Sounds"))
                    {
                        writer.WriteLine("<tr><td>{0}</td><td>{1}</td></tr>", Encode(Text(entry, "Name")), Encode(Text(entry, "Sound")));
                    }
                    writer.WriteLine("</table>");
                }
                writer.WriteLine("</body></html>");
            }
        }

        private static string Text(XmlNode entry, string field)
        {
            XmlNode node = entry.SelectSingleNode(field);
            return node == null ? string.Empty : node.InnerText;
        }

        private static string Encode(string text)
        {
            // Encoding turns characters such as < and & into entities, so names cannot break the
            // page's markup.
            return WebUtility.HtmlEncode(text);
        }
    }
}
