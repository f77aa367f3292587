/*
 * Builds an HTML report of modular synth objects that are referenced by modular synth sound
 * objects but whose export-for-game flag is not "yes". Init must run first, because it supplies
 * the report name. DisplayResults then scans every "sounds" lookup table, gathers the offending
 * objects, writes a temp HTML file and opens it in a report form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Solvitra.Rave.Reports.ModSynthInvalidRefs
{
    public class ModSynthInvalidRefs : IRAVEReportPlugin
    {
        /// <summary>
        /// Set only by Init. If the settings have no Name element it stays null, which concatenates
        /// as an empty string in the file name and the title.
        /// </summary>
        private string name;

        public string GetName()
        {
            return name;
        }

        public bool Init(XmlNode settings)
        {
            // Only direct children are read. If several are named "Name", the last one wins.
            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    default:
                        break;
                }
            }

            return true;
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // A set, so a modular synth referenced by several sounds is listed once.
            HashSet<IObjectInstance> invalidRefs = new HashSet<IObjectInstance>();
            // Type comparisons here and below ignore case by lowering the text first.
            var dicts = RaveInstance.ObjectLookupTables.Where(lookupTable => lookupTable.Key.Type.ToLower().Equals("sounds"));
            foreach (var dict in dicts)
            {
                var modsyns = from obj in dict.Value.Values
                              where obj.TypeName.ToLower().Equals("modularsynthsound")
                              select obj;

                foreach (var objParent in modsyns)
                {
                    var modsynsound = objParent;
                    foreach (var obj in modsynsound.References)
                    {
                        var modsyn = obj.ObjectInstance;
                        // References that resolve to no instance are skipped.
                        if (modsyn != null && modsyn.TypeName.ToLower().Equals("modularsynth"))
                        {
                            var childNodes = from XmlNode node in modsyn.Node.ChildNodes where node.Name.ToLower().Equals("exportforgame") select node;
                            // FirstOrDefault gives false when there is no exportforgame child, so
                            // a missing flag counts as not exported. Only the first such child is
                            // checked.
                            bool isExportedForGame = childNodes.Select(node => node.InnerText.ToLower().Equals("yes")).FirstOrDefault();

                            if (!isExportedForGame)
                            {
                                invalidRefs.Add(modsyn);
                            }
                        }
                    }
                }
            }

            // FileMode.Create overwrites any earlier report with the same name.
            string path = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream file = new FileStream(path, FileMode.Create);
            StreamWriter write = new StreamWriter(file);
            write.WriteLine("<html><head><title>Invalid ModularSynth References</title></head><body>");
            write.WriteLine("<h2>Invalid ModularSynth Objects</h2>");
            write.WriteLine("<p>Description: ModularSynth objects that are referenced by ModularSynthSounds but do not have the ExportForGame flag set.");
            if (!invalidRefs.Any())
            {
                write.WriteLine("<p>None</p>");
            }else
            {
                write.WriteLine("<ul>");
                foreach (var modsynth in invalidRefs)
                {
                    var modsyn = modsynth;
                    // The cast assumes every listed object's bank is an IXmlBank.
                    write.WriteLine("<li>"+((IXmlBank)modsyn.Bank).FilePath+"/"+modsyn.Name+"</li>");
                }
                write.WriteLine("</ul>");
            }
            write.WriteLine("</body></html>");
            // Closing the writer flushes the HTML before the form loads the file.
            write.Close();
            file.Close();

            var form = new frmReport(name + " Report");
            form.SetURL(path);
            form.Show();
        }
    }
}
