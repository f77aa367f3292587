/*
 * Finds sound objects whose wave reference is missing, empty or unknown, and shows them as an HTML
 * report. Init reads the report name from the plugin settings, and that name becomes both the temp
 * file name and the report window title. Each DisplayResults call first rebuilds the invalidNodes
 * list by scanning every lookup table whose type is "sounds" in any letter case, then renders that
 * list. A sound is checked against the WaveManager.WaveRefs keys. The browser arguments are not
 * used.
 */
using Rave.Controls.Forms.Popups;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Waves;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.Instance;

#pragma warning disable 1591
namespace Solvitra.Rave.Reports.WaveRefs
{
    public class WaveRefs : IRAVEReportPlugin
    {
        /// <summary>
        /// Set only by Init from a "Name" child element. If that element is absent it stays null,
        /// and the report file becomes "_report.html" with the title " Report".
        /// </summary>
        private string name;

        /// <summary>
        /// Each entry pairs a sound instance with its WAVEREF field node. The node is null when the
        /// sound has no element for that field, and the renderer shows such entries as "Not Set".
        /// </summary>
        private IList<KeyValuePair<IObjectInstance, XmlNode>> invalidNodes;

        #region IRAVEReportPlugin implementation

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Only direct children of settings are scanned and only those named "Name" are read. If
        /// there are several, the last one wins, other children are ignored, and the method always
        /// returns true.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Both parameters are ignored, so the report depends only on RaveInstance and WaveManager
        /// state at call time.
        /// </summary>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            InitData();
            DisplayResults();
        }

        #endregion // IRAVEReportPlugin implementation

        #region Private API

        /// <summary>
        /// Check all of the sounds that have wave refs.
        /// </summary>
        private void InitData()
        {
            // A new list is built on each call, so running the report twice does not duplicate
            // rows.
            invalidNodes = new List<KeyValuePair<IObjectInstance, XmlNode>>();

            // Just look at object banks and for all the sounds.
            foreach (var lookupTable in RaveInstance.ObjectLookupTables.Where(lookupTable => lookupTable.Key.Type.ToLower().Equals("sounds")))
            {
                // Now go through the sounds.
                foreach (IObjectInstance soundInstance in lookupTable.Value.Values)
                {
                    // Find the definitions for the sound object.
                    ITypeDefinition typeDefinition = soundInstance.TypeDefinitions.FindTypeDefinition(soundInstance.TypeName);
                    // Instances whose type has no definition are skipped without being reported.
                    if (typeDefinition == null) continue;

                    // Look to see if this type has a wave ref.
                    foreach (IFieldDefinition field in typeDefinition.Fields)
                    {
                        // Is it a wave ref?
                        if (field.Units == null || field.Units.ToUpper() != "WAVEREF") continue;

                        // What does the node contain, if anything?
                        XmlNode fieldNode = soundInstance.Node.SelectSingleNode(field.Name);
                        
                        // A missing field element is recorded with a null node rather than the
                        // instance's own node, which is what makes the report print "Not Set".
                        if (fieldNode == null)
                        {
                            // Node not present.
                            invalidNodes.Add(new KeyValuePair<IObjectInstance, XmlNode>(soundInstance, null));
                            break;
                        }

                        // Does it have a valid reference?
                        XmlNode bankNameNode = fieldNode.SelectSingleNode("BankName");
                        XmlNode waveNameNode = fieldNode.SelectSingleNode("WaveName");
                        // Both BankName and WaveName must exist with non-empty text. Otherwise the
                        // field node is recorded as invalid. If they pass, the lookup key joins
                        // them with a backslash: BankName "A" and WaveName "B" give "A\B", which
                        // must be a key of WaveManager.WaveRefs.
                        if (bankNameNode == null || waveNameNode == null || string.IsNullOrEmpty(bankNameNode.InnerText) || string.IsNullOrEmpty(waveNameNode.InnerText))
                        {
                            // Empty node.
                            invalidNodes.Add(new KeyValuePair<IObjectInstance, XmlNode>(soundInstance, fieldNode));
                            break;
                        }

                        // Now check that it is valid.
                        string waveFullPath = bankNameNode.InnerText + "\\" + waveNameNode.InnerText;

                        // Is the wave not there?
                        if (!WaveManager.WaveRefs.ContainsKey(waveFullPath))
                        {
                            // If it is no there, then it is an invalid reference.
                            invalidNodes.Add(new KeyValuePair<IObjectInstance, XmlNode>(soundInstance, fieldNode));
                        }                        
                        // Every outcome for a WAVEREF field ends the field loop. So only the first
                        // such field of a type is checked, and each sound appears at most once.
                        break;
                    }
                }
            }
        }

        private void DisplayResults()
        {
            // Set up report filestream.
            string reportFilename = Path.Combine(Path.GetTempPath(), name + "_report.html");
            // FileMode.Create overwrites any earlier report with the same name in the temp folder.
            FileStream outputStream = new FileStream(reportFilename, FileMode.Create);
            StreamWriter outputWriter = new StreamWriter(outputStream);

            // Write header.
            outputWriter.WriteLine("<html><head><title>Missing/Invalid Wave References</title></head>");
            outputWriter.WriteLine("<style type=\"text/css\">");
            outputWriter.WriteLine("<!--");
            outputWriter.WriteLine("body, table");
            outputWriter.WriteLine("{");
            outputWriter.WriteLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
            outputWriter.WriteLine("}");
            outputWriter.WriteLine("table");
            outputWriter.WriteLine("{");
            outputWriter.WriteLine("border-collapse: collapse;");
            outputWriter.WriteLine("border: 1px solid #CCC;");
            outputWriter.WriteLine("margin: 8px 0px;");
            outputWriter.WriteLine("}");
            outputWriter.WriteLine("table td, table th");
            outputWriter.WriteLine("{");
            outputWriter.WriteLine("padding: 2px 15px;");
            outputWriter.WriteLine("}");
            outputWriter.WriteLine("table th");
            outputWriter.WriteLine("{");
            outputWriter.WriteLine("background: #FFC;");
            outputWriter.WriteLine("font-weight: bold;");
            outputWriter.WriteLine("}");
            outputWriter.WriteLine("table td");
            outputWriter.WriteLine("{");
            outputWriter.WriteLine("border: 1px solid #CCC;");
            outputWriter.WriteLine("padding: 0 0.5em;");
            outputWriter.WriteLine("}");
            outputWriter.WriteLine("-->");
            outputWriter.WriteLine("</style>");
            outputWriter.WriteLine("<body>");

            outputWriter.WriteLine("<h2>Missing/Invalid Wave References</h2>");
            outputWriter.WriteLine("<p>Description: Objects with missing or invalid wave references");
            // With nothing recorded, a "None" paragraph replaces the table.
            if (invalidNodes.Any() == false)
            {
                outputWriter.WriteLine("<p>None</p>");
            }
            else
            {
                outputWriter.WriteLine("<table>");
                outputWriter.WriteLine("<tr>");
                outputWriter.WriteLine("<th>Object Name</th>");
                outputWriter.WriteLine("<th>Bank Name</th>");
                outputWriter.WriteLine("<th>Wave Reference</th>");
                outputWriter.WriteLine("</tr>");

                // Write all the assets.
                foreach (KeyValuePair<IObjectInstance, XmlNode> invalidNode in invalidNodes)
                {
                    IObjectInstance soundinstance = invalidNode.Key;
                    XmlNode fieldNode = invalidNode.Value;

                    // Write an asset.
                    outputWriter.WriteLine("<tr>");
                    outputWriter.WriteLine("<td>" + soundinstance.Name + "</td>");
                    outputWriter.WriteLine("<td>" + soundinstance.Bank.Name + "</td>");
                    // A null node, or one with no text at all, prints "Not Set". A node with text
                    // but a missing or empty BankName or WaveName prints "---". Otherwise the
                    // reference is printed; this is the form that passed the checks but was not
                    // found among the known wave refs.
                    if (fieldNode != null && !String.IsNullOrEmpty(fieldNode.InnerText))
                    {
                        XmlNode bankNameNode = fieldNode.SelectSingleNode("BankName");
                        XmlNode waveNameNode = fieldNode.SelectSingleNode("WaveName");
                        if (bankNameNode != null && waveNameNode != null && !String.IsNullOrEmpty(bankNameNode.InnerText) && !String.IsNullOrEmpty(waveNameNode.InnerText))
                        {
                            // Path.Combine joins with the platform separator, which on Windows
                            // matches the backslash used for the lookup key.
                            outputWriter.WriteLine("<td>" + Path.Combine(bankNameNode.InnerText, waveNameNode.InnerText) + "</td>");
                        }
                        else
                        {
                            outputWriter.WriteLine("<td>---</td>");
                        }
                    }
                    else
                    {
                        outputWriter.WriteLine("<td>Not Set</td>");
                    }
                    outputWriter.WriteLine("</tr>");
                }

                outputWriter.WriteLine("</table>");
            }

            // Write footer.
            outputWriter.WriteLine("</body></html>");
            // Closing the writer flushes its buffer, so the file is complete before the form loads
            // it. This must stay ahead of SetURL.
            outputWriter.Close();
            outputStream.Close();

            // Now display Report
            frmReport report = new frmReport(name + " Report");
            report.SetURL(reportFilename);
            // Show opens the form without blocking, so this method returns while the report is
            // still on screen.
            report.Show();
        }

        #endregion // Private API
    }
}
#pragma warning restore 1591
