/*
 * Walks a tree of browser nodes and collects every reference of a sound object whose target
 * instance is unresolved. It writes these as an HTML table to a file in the temp folder, then
 * opens that file in a report window. ShowReport(TreeNode) is the entry point. It replaces the
 * dictionary on every run, so results from an earlier run on the same instance are not carried
 * over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Rave.Controls.Forms.Popups;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.ObjectBrowser.Infrastructure;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;

namespace Rave.Utils.Reports
{
    public class InvalidRefsReport
    {
        /// <summary>
        /// Maps each object instance to its unresolved references in the order found; an instance
        /// is added only once it has at least one such reference.
        /// </summary>
        private IDictionary<IObjectInstance, IList<ObjectRef>> invalidRefs;

        public void ShowReport(TreeNode treeNode)
        {
            invalidRefs = new Dictionary<IObjectInstance, IList<ObjectRef>>();

            FindInvalidRefs(treeNode);

            ShowReport();
        }

        /// <summary>
        /// Recurses into every child, whether or not it is a SoundNode, so all descendants are
        /// searched; the starting node itself is never checked.
        /// </summary>
        private void FindInvalidRefs(TreeNode treeNode)
        {
            foreach (TreeNode child in treeNode.Nodes)
            {
                var soundNode = child as SoundNode;
                if (null != soundNode)
                {
                    var soundInstance = soundNode.ObjectInstance;

                    foreach (var objRef in soundInstance.References)
                    {
                        // A reference whose ObjectInstance is set is resolved and skipped; only
                        // references with a null ObjectInstance are recorded.
                        if (null != objRef.ObjectInstance)
                            continue;

                        if (!invalidRefs.ContainsKey(soundInstance))
                        {
                            invalidRefs.Add(soundInstance, new List<ObjectRef>());
                        }
                        invalidRefs[soundInstance].Add(objRef);
                    }
                }
                FindInvalidRefs(child);
            }
        }

        private void ShowReport()
        {
            // The file name is fixed, and FileMode.Create overwrites the previous report on each
            // run.
            string fileName = Path.Combine(Path.GetTempPath(), "invalid_refs_report.html");
            FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            StreamWriter streamWriter = new StreamWriter(fileStream);

            streamWriter.WriteLine("<html><head>");

            streamWriter.WriteLine("<style type=\"text/css\">");
            streamWriter.WriteLine("<!--");

            streamWriter.WriteLine("body, table");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("font: 11px/24px Verdana, Arial, Helvetica, sans-serif;");
            streamWriter.WriteLine("}");

            streamWriter.WriteLine("table");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("border-collapse: collapse;");
            streamWriter.WriteLine("border: 1px solid #CCC;");
            streamWriter.WriteLine("margin: 8px 0px;");
            streamWriter.WriteLine("}");

            streamWriter.WriteLine("table td, table th");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("padding: 2px 15px;");
            streamWriter.WriteLine("}");

            streamWriter.WriteLine("table th");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("background: #FFC;");
            streamWriter.WriteLine("font-weight: bold;");
            streamWriter.WriteLine("}");

            streamWriter.WriteLine("table td");
            streamWriter.WriteLine("{");
            streamWriter.WriteLine("border: 1px solid #CCC;");
            streamWriter.WriteLine("padding: 0 0.5em;");
            streamWriter.WriteLine("}");

            streamWriter.WriteLine("-->");
            streamWriter.WriteLine("</style>");

            streamWriter.WriteLine("<title>Invalid References Report</title></head><body>");

            // With no invalid references, a plain message replaces the table.
            if (invalidRefs.Count == 0)
            {
                streamWriter.WriteLine("No invalid references found");
            }
            else
            {
                streamWriter.WriteLine("<table>");
                streamWriter.WriteLine("<tr>");
                streamWriter.WriteLine("<th>Object Name</th>");
                streamWriter.WriteLine("<th>Object Bank</th>");
                streamWriter.WriteLine("<th>Field</th>");
                streamWriter.WriteLine("<th>Invalid Reference</th>");

                streamWriter.WriteLine("</tr>");
                foreach (var pair in invalidRefs)
                {
                    var soundInstance = pair.Key;
                    var objRefs = pair.Value;

                    foreach (var objRef in objRefs)
                    {
                        streamWriter.WriteLine("<tr>");

                        streamWriter.WriteLine("<td>" + soundInstance.Name + "</td>");
                        // Assumes every bank of a listed instance is an IXmlBank; the cast throws
                        // otherwise.
                        streamWriter.WriteLine("<td>" + ((IXmlBank)soundInstance.Bank).Name + "</td>");
                        // The Field column shows the referring XML element's name, and the Invalid
                        // Reference column shows its text, which is the reference that did not
                        // resolve.
                        streamWriter.WriteLine("<td>" + objRef.Node.Name + "</td>");
                        streamWriter.WriteLine("<td>" + objRef.Node.InnerText + "</td>");

                        streamWriter.WriteLine("</tr>");
                    }
                }
                streamWriter.WriteLine("</table>");
            }

            streamWriter.WriteLine("</body></html>");

            // The writer is closed before the form loads the file, so all buffered output is
            // flushed to disk first.
            streamWriter.Close();
            fileStream.Close();

            // Show is non-modal, so this method returns while the report window stays open.
            frmReport reportForm = new frmReport("Invalid References Report");
            reportForm.SetURL(fileName);
            reportForm.Show();
        }
    }
}
